// Names the Logix code uses for types that exist here under another name.
global using DataKind = LogixTagDataType;
global using ByteArrayComparer = EqualityHelper;
