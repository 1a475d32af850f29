/*
 * Gathers internal enums, structs and interfaces shared by the drivers: protocol status and error
 * codes, tag data types for the device families, and small contracts for XML configuration,
 * checksum output and stream transforms. Many enums give one value several names, so converting a
 * number back to text returns just one of them, and a switch cannot hold two synonyms as separate
 * cases. LicenseSettings holds the only mutable state, a static field seen by the whole process.
 */
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using CipherDetails = System.Security.Cryptography.Xml.KeyInfo;

/// <summary>
/// Stored in one byte, and the numbering has gaps (8 to 10, 13, 14, 18, 19, 22 and 23 are unused),
/// so a raw byte outside the listed values casts without error yet matches no member.
/// </summary>
internal enum ValueKind : byte {
    Bool = 1,
    Byte = 2,
    Word = 3,
    DWord = 4,
    LWord = 5,
    SByte = 6,
    Short = 7,
    UShort = 11,
    Int = 12,
    UInt = 15,
    Long = 16,
    ULong = 17,
    Float = 20,
    Double = 21,
    Text = 24,
}

internal enum StatusCode : byte {
    Ok = 128,
    Pending = 147,
    Warning = 192,
    Fault = 215,
}

/// <summary>
/// Busy has the same byte, 147, as StatusCode.Pending, so which enum a raw 147 belongs to depends
/// on the field it came from.
/// </summary>
internal enum ResponseCode : byte {
    Accepted = 146,
    Busy = 147,
    Retry = 148,
    Rejected = 209,
    Timeout = 212,
}

internal enum ErrorCode : byte {
    NotFound = 125,
    Denied = 126,
    Corrupt = 107,
    Overflow = 111,
    Invalid = 110,
    Unsupported = 115,
}

/// <summary>
/// The Description text can be read at run time through reflection or TypeDescriptor.
/// </summary>
[Description("User-supplied hardware tag type for GE family of Devices")]
internal enum GeTagType : int {
    Auto = 0,
    Discrete = 1,
    Register = 2,
    Timer = 3,
    Counter = 4,
}

[Description("Internally-used hardware tag datatypes for A-B Logix family of Devices")]
internal enum LogixTagDataType : int {
    // Member names as the Logix item, channel and simulation code use them; synonyms share a value.
    SYSTEM_AUTO = 0,
    BOOL = 1,
    SYSTEM_BOOL = 1,
    SINT = 2,
    SYSTEM_INT8 = 2,
    INT = 3,
    SYSTEM_INT16 = 3,
    DINT = 4,
    SYSTEM_INT32 = 4,
    REAL = 5,
    SYSTEM_FLOAT = 5,
    // STRING with its 4-byte LEN (ControlLogix); STRINGASCII is the one-byte-length string.
    STRING = 6,
    SYSTEM_STRING = 6,
    STRING_2_BYTE_LEN = 6,
    // 6 and 7 are the kinds that record a structure id and a byte length.
    BINARY = 7,
    SYSTEM_STRUCT = 7,
    /// <summary>
    /// From LINT on, these numbers run one above the public Logix TagType (LINT is 8 here and 7
    /// there, DWORD is 14 here and 13 there), so converting between the two enums needs a mapping,
    /// not a cast.
    /// </summary>
    LINT = 8,
    SYSTEM_INT64 = 8,
    USINT = 9,
    SYSTEM_UINT8 = 9,
    UINT = 10,
    SYSTEM_UINT16 = 10,
    UDINT = 11,
    SYSTEM_UINT32 = 11,
    ULINT = 12,
    SYSTEM_UINT64 = 12,
    LREAL = 13,
    SYSTEM_DOUBLE = 13,
    // BOOL arrays, read as 32-bit words.
    DWORD = 14,
    BITS32 = 14,
    FOURBYTE = 14,
    STRINGASCII = 15,
    SYSTEM_DT = 15,
}

/// <summary>
/// Slow, Normal and Fast reuse 1 to 3, so Slow equals Single and Fast equals Paused.
/// </summary>
internal enum ScanMode : int {
    Off = 0,
    Single = 1,
    Continuous = 2,
    Paused = 3,
    Slow = 1,
    Normal = 2,
    Fast = 3,
}

internal enum LogLevel : int {
    None = 0,
    Error = 1,
    Warning = 2,
    Info = 3,
}

internal enum Polarity : int {
    Normal = 0,
    Inverted = 1,
}

/// <summary>
/// With the default sequential layout, the fields sit at offsets 0, 4, 8, 10, 12, 16 and 20, making
/// 24 bytes in all with no padding, since the two ushorts fill exactly four bytes.
/// </summary>
internal struct TableHeader {
    public uint BaseAddress;
    public uint Size;
    public ushort Flags;
    public ushort Reserved;
    public uint Offset;
    public uint Count;
    public uint Checksum;
}

// CIP segment type (the top three bits of a path's first byte).
internal enum FrameType : byte {
    NUDataSegment = 0,
    NULogicalSegment = 1,
    NUNetworkSegment = 2,
    NUSymbolicSegment = 3,
    NUDataTypeConstructed = 4,
    NUDataTypeElementary = 5,
    NUReserved = 6,
    NUReserved2 = 7,
    /// <summary>
    /// A path byte's segment type is that byte shifted right by five; e.g. 0x20 gives 1, Logical,
    /// and 0x91 gives 4, Data.
    /// </summary>
    Port = NUDataSegment,
    Logical = NULogicalSegment,
    Data = NUDataTypeConstructed,
}

internal enum Parity : byte {
    None = 0,
    Odd = 1,
    Even = 2,
    Mark = 3,
}

/// <summary>
/// The last three names reuse 0 to 2, so they equal Input, Output and Bidirectional.
/// </summary>
internal enum Direction : int {
    Input = 0,
    Output = 1,
    Bidirectional = 2,
    NUCodedWithASCIIContext_AnsiKTLModuleReference = 0,
    NUExtendedNUWithANSIExtendedSymbolSegment = 1,
    NUExtendedNUWithMSIdentifierNUMemberID = 2,
}

/// <summary>
/// Backed by ushort because three values exceed a byte: ExceptionFlag is 32768, or 0x8000, the top
/// bit alone, and ExceptionMask and ReadHoldingRegistersEx are 0x8001 and 0x8002.
/// </summary>
internal enum ModbusFunction : ushort {
    None = 0,
    ReadCoils = 161,
    ReadHoldingRegistersEx = 32770,
    ReadInputs = 133,
    WriteCoil = 177,
    WriteRegister = 178,
    ExceptionFlag = 32768,
    ExceptionMask = 32769,
    Diagnostics = 145,
}

[Description("Internally-used hardware tag datatypes for A-B Legacy family of Devices")]
internal enum LegacyTagDataType : int {
    Auto = 0,
    Bit = 1,
    Integer = 2,
    Timer = 3,
    Counter = 4,
    Control = 5,
    Status = 6,
    Float = 7,
    Ascii = 8,
    BcdWord = 9,
    Binary = 10,
    Long = 11,
    String = 12,
    File = 13,
    Structure = 14,
    // the names TagAddress2.cs and AB/Legacy/Item.cs use
    Unknown = Auto,
    Int16 = Integer,
    Int32 = Long,
    Bcd = BcdWord,
    INT_BD = BcdWord,
    INT_DC = Integer,
    BINARY = Binary,
    FLOATING_POINT = Float,
    STATUS = Status,
    LONG_BD = Long,
    STR_DA = String,
    TIMER = Timer,
    COUNTER = Counter,
    CONTROL = Control,
    FILE = File,
}

/// <summary>
/// Get shares 0 with Closed.
/// </summary>
internal enum ConnectionState : int {
    Closed = 0,
    Open = 1,
    Get = 0,
}

/// <summary>
/// TryParseNode takes the node by ref, so an implementation can replace the caller's reference as
/// well as report success.
/// </summary>
internal interface IXmlConfigItem {
    string GetXmlText();
    bool TryParseNode(ref XmlNode node);
}

internal enum SignalEdge : int {
    Rising = 0,
    Falling = 1,
}

/// <summary>
/// Five names share 2, so parsing any of them yields the same value, and ToString on 2 returns only
/// one name.
/// </summary>
internal enum SamplingRate : int {
    Slow = 1,
    Fast = 2,
    Normal = 2,
    High = 2,
    Extended = 2,
    Version2 = 2,
    lqb = 2,
}

/// <summary>
/// The second set of names reuses 0 to 7, so Windows equals Channel0 and Linux equals Channel7.
/// </summary>
internal enum Channel2 : int {
    Channel0 = 0,
    Channel1 = 1,
    Channel22 = 2,
    Channel3 = 3,
    Channel4 = 4,
    Channel5 = 5,
    Channel6 = 6,
    Channel7 = 7,
    Windows = 0,
    MacOsX = 1,
    Solaris = 2,
    Aix = 3,
    HpHpUx = 4,
    DecOsf1 = 5,
    FreeBsd = 6,
    Linux = 7,
}

internal enum Filter : int {
    None = 0,
    Low = 1,
    High = 2,
    Band = 3,
}

internal enum Priority : int {
    Lowest = 0,
    Low = 0,
    High = 1,
    Highest = 3,
    None = 0,
    Primary = 1,
    Secondary = 2,
    Both = 3,
}

internal enum Severity : int {
    Info = 0,
    Notice = 1,
    Warning = 2,
    Minor = 1,
    Major = 2,
    None = 0,
    Primary = 1,
    Secondary = 2,
    Low = 0,
    High = 1,
}

/// <summary>
/// BigEndian and Fallback both equal Big, so any comparison against Big also matches them.
/// </summary>
internal enum Endianness : int {
    Little = 0,
    Big = 1,
    BigEndian = 1,
    Fallback = 1,
}

internal enum Direction2 : int {
    Forward = 0,
    Reverse = 1,
}

internal enum DigestFormat : int {
    Raw = 0,
    Hex = 1,
    Base64 = 2,
}

// The C14N code's namespace context (internal in System.Security.Cryptography.Xml); nothing here calls a member of it.
internal abstract class DigestOptions {
}

internal interface IChecksumWriter {
    bool IsEnabled {
        get;
        set;
    }
    void AppendTo(StringBuilder builder, DigestFormat format, DigestOptions options);
    void HashInto(HashAlgorithm hash, DigestFormat format, DigestOptions options);
}

internal interface IStreamTransform {
    Stream Transform(EncryptionMethod method, CipherDetails details, Stream stream);
}

internal enum Compression : int {
    None = 0,
    Deflate = 1,
    Gzip = 2,
}

internal enum Precision : int {
    Low = 1,
    Medium = 2,
    High = 3,
}

/// <summary>
/// Every number from 0 to 41 has a member, so Enum.IsDefined is true across that whole range and
/// false from 42 on.
/// </summary>
internal enum ErrorCatalog : int {
    NoError = 0,
    IllegalFunction = 1,
    IllegalAddress = 2,
    IllegalValue = 3,
    DeviceFailure = 4,
    Acknowledge = 5,
    DeviceBusy = 6,
    NegativeAck = 7,
    MemoryParityError = 8,
    GatewayPathUnavailable = 9,
    GatewayTargetFailed = 10,
    Code11 = 11,
    Code12 = 12,
    Code13 = 13,
    Code14 = 14,
    Code15 = 15,
    Code16 = 16,
    Code17 = 17,
    Code18 = 18,
    Code19 = 19,
    Code20 = 20,
    Code21 = 21,
    Code22 = 22,
    Code23 = 23,
    Code24 = 24,
    Code25 = 25,
    Code26 = 26,
    Code27 = 27,
    Code28 = 28,
    Code29 = 29,
    Code30 = 30,
    Code31 = 31,
    Code32 = 32,
    Code33 = 33,
    Code34 = 34,
    Code35 = 35,
    Code36 = 36,
    Code37 = 37,
    Code38 = 38,
    Code39 = 39,
    Code40 = 40,
    Code41 = 41,
}

internal struct GridPosition {
    public int Row;
    public int Column;
}

internal enum KeyVersion : int {
    Version1 = 0,
    Version2 = 1,
}

internal enum SearchPathKind : int {
    Unknown = 0,
    Unix = 1,
}

/// <summary>
/// A mutable static int shared across the process; it reads 0 until some code assigns it.
/// </summary>
internal static class LicenseSettings {
    internal static int AppVersion;
}
