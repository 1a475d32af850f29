/*
 * Represents one S7 data area as an item. It keeps the hardware data type, the string and
 * structure lengths, the parsed tag address, the read-grouping state and the cached element values
 * for that area. UpdateValues and SetSimulatedValues take raw element arrays, compare them with
 * the cache to find the changed indices, and store them. LoadValues rebuilds the cache with zero
 * values whenever NeedsRefresh is set, as a HWDataType change does. For structure items,
 * CollectLayout walks a target object's public fields by reflection into a flat list of byte
 * offsets and bit indices; ReadValuesFromBytes and WriteValuesToBytes then walk the same fields in
 * the same order to copy bytes in or out, so both depend on a layout built from an object of the
 * same shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using JaltaTec.EvtaVel.SI.S7.Data;

namespace JaltaTec.EvtaVel.SI.S7
{
    /// <summary>
    /// Element values live in the base class's values array. This class adds S7 settings and the
    /// reflection-based mapping between structure fields and raw bytes.
    /// </summary>
    [Serializable]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    [Description("Item class for SI.S7 devices. The Item class is used to represent data areas in hardware devices (PLCs, instrumentation, etc.).")]
    public class Item : EvtaVel.Item
    {
        /// <summary>
        /// Lock taken by GetStructuredValues while it rebuilds valueLocations and
        /// lastStructureHash, so two callers cannot interleave a layout rebuild.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal object syncRoot = new Object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool m_optimizeReads = true;
        /// <summary>
        /// Defaults to Int16. Changing it through HWDataType sets NeedsRefresh, so the next
        /// LoadValues rebuilds the cache with zeros of the new type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DataType m_hwDataType = DataType.Int16;
        /// <summary>
        /// Zero means not set: GetStructuredValues throws STRUCTURE_LENGTH_PROPERTY_NOT_SET while
        /// this is below 1, and ZeroValue uses it as the size of each Structure buffer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int m_structLen;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int m_stringLen = 254;
        /// <summary>
        /// Starts true, so a new item reports TagChanged until a ReadGroup is first assigned. Each
        /// real change of HWTagName sets it again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool m_tagChanged = true;
        /// <summary>
        /// Combined with HWDataType in IsBatchable to decide whether the item can join a grouped
        /// read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ReadGroup m_readGroup = ReadGroup.Word;

        /// <summary>
        /// Not serialized, so after deserialization it is 0 and the first GetStructuredValues call
        /// rebuilds the layout, unless the passed object's hash happens to be 0.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int lastStructureHash;

        /// <summary>
        /// Parsed form of HWTagName. GetObjectData does not store it, so the constructors and the
        /// HWTagName setter rebuild it from the tag name string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TagAddress _Address;

        public Item() : base()
        {
            // The default tag name comes from the resource table, and the label starts out equal
            // to it.
            HWTagName = (string)ASComm.SI.S7.Resource.GetObject("Item.HWTagName.DefaultValue");
            Label = HWTagName;
            // When no description is set, the full type name is used with as many leading
            // characters removed as the resource string "Item.Description.StringToSubstring" has.
            // The other constructors apply the same rule.
            if (this.Description.Length == 0)
                Description = this.GetType().ToString().Substring(((string)ASComm.SI.S7.Resource.GetObject("Item.Description.StringToSubstring")).Length);
        }

        /// <summary>
        /// Flat, ordered list of field positions built by CollectLayout. ReadValuesFromBytes and
        /// WriteValuesToBytes index it by a running counter, so its order must match their field
        /// walk exactly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<ValueLocation> valueLocations = new List<ValueLocation>();
        /// <summary>
        /// Total byte size of the last layout collected by CollectLayout. It is not serialized and
        /// stays 0 until a layout is built.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int StructFieldSize;

        /// <summary>
        /// Deserialization constructor. The base restores the common fields, and this body restores
        /// the four settings that GetObjectData writes under the same names.
        /// </summary>
        protected Item(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Each setting is read in its own try block, so a missing or mistyped entry leaves
            // only that field at its default and the others are still restored.
            try
            {
                this.m_hwDataType = (DataType)info.GetValue("HWDataType", m_hwDataType.GetType());
            }
            catch { }
            try
            {
                this.m_optimizeReads = (bool)info.GetValue("OptimizeReads", m_optimizeReads.GetType());
            }
            catch { }
            try
            {
                this.m_stringLen = (int)info.GetValue("StringLength", m_stringLen.GetType());
            }
            catch { }
            try
            {
                this.m_structLen = (int)info.GetValue("StructureLength", m_structLen.GetType());
            }
            catch { }
            // The address is parsed again from the restored tag name because it is not part of the
            // stored data.
            _Address = new TagAddress(base.HWTagName);
            // Forces the next LoadValues to build a fresh cache that matches the restored
            // HWDataType and Elements.
            this.NeedsRefresh = true;
        }

        /// <summary>
        /// Copy constructor. The settings go through the public setters, so the StringLength and
        /// StructureLength range checks apply, and HWDataType flags a refresh only when the value
        /// differs from this item's current type.
        /// </summary>
        public Item(Item item) : base(item)
        {
            _Address = new TagAddress(item.HWTagName);
            this.HWDataType = item.HWDataType;
            this.StructureLength = item.StructureLength;
            this.StringLength = item.StringLength;
            this.OptimizeReads = item.OptimizeReads;

            if (this.Description.Length == 0)
                Description = this.GetType().ToString().Substring(((string)ASComm.SI.S7.Resource.GetObject("Item.Description.StringToSubstring")).Length);
        }

        public Item(string label, string hwTagName) : base(label, hwTagName)
        {
            if (this.Description.Length == 0)
                Description = this.GetType().ToString().Substring(((string)ASComm.SI.S7.Resource.GetObject("Item.Description.StringToSubstring")).Length);
        }

        /// <summary>
        /// Sets the data type field directly and bypasses the HWDataType setter, so NeedsRefresh is
        /// left as the base constructor set it.
        /// </summary>
        public Item(string label, string hwTagName, DataType hwDataType) : base(label, hwTagName)
        {
            this.m_hwDataType = hwDataType;
            if (this.Description.Length == 0)
                Description = this.GetType().ToString().Substring(((string)ASComm.SI.S7.Resource.GetObject("Item.Description.StringToSubstring")).Length);
        }

        /// <summary>
        /// The element count is passed to the base. The cache is sized from Elements on the next
        /// LoadValues that runs with NeedsRefresh set.
        /// </summary>
        public Item(string label, string hwTagName, int elements) : base(label, hwTagName, elements)
        {
            if (this.Description.Length == 0)
                Description = this.GetType().ToString().Substring(((string)ASComm.SI.S7.Resource.GetObject("Item.Description.StringToSubstring")).Length);
        }

        public Item(string label, string hwTagName, int elements, DataType hwDataType) : base(label, hwTagName, elements)
        {
            this.m_hwDataType = hwDataType;
            if (this.Description.Length == 0)
                Description = this.GetType().ToString().Substring(((string)ASComm.SI.S7.Resource.GetObject("Item.Description.StringToSubstring")).Length);
        }

        /// <summary>
        /// Byte size of one structure element as measured by the last CollectLayout run. Its value
        /// is 0 until a layout has been collected.
        /// </summary>
        internal int DataByteSize
        {
            get => StructFieldSize;
        }

        [DefaultValue(254)]
        [Category("JaltaTec")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets string length for items with HWDataType property = DataType.String. Applies to register data types only. Valid range is 1 to 16382. Default is 254.")]
        public int StringLength
        {
            get => m_stringLen;
            set
            {
                // Accepts 1 to 16382 inclusive. For example, 0 or 16383 throws
                // ArgumentOutOfRangeException and keeps the old length.
                if (value < 1 || value > 16382)
                    throw new ArgumentOutOfRangeException((string)ASComm.SI.S7.Resource.GetObject("Item.StringLength.argOutOfRangeExceptionArg"), value, (string)ASComm.SI.S7.Resource.GetObject("Item.StringLength.argOutOfRangeExceptionMessage"));
                else
                    m_stringLen = value;
            }
        }

        [DefaultValue(0)]
        [Category("JaltaTec")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the structure length for datablock structures. Applies only to items with HWDataType property = DataType.Structure. Applies to S7 datablocks only.")]
        public int StructureLength
        {
            get => m_structLen;
            set
            {
                // Only negative values are rejected. 0 is stored, but it still counts as unset for
                // GetStructuredValues.
                if (value < 0)
                    throw new ArgumentOutOfRangeException((string)ASComm.SI.S7.Resource.GetObject("Item.StructureLength.argOutOfRangeExceptionArg"), value, (string)ASComm.SI.S7.Resource.GetObject("Item.StructureLength.argOutOfRangeExceptionMessage"));
                else
                    m_structLen = value;
            }
        }

        [DefaultValue(DataType.Int16)]
        [Category("JaltaTec")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the register data type property. Applies to register types only, not discretes, timers, or counters. Indicates the register's data type on the hardware device.")]
        public DataType HWDataType
        {
            get => m_hwDataType;
            set
            {
                // Setting the same type returns early, so an unchanged type does not discard
                // cached values.
                if (value == m_hwDataType)
                    return;
                else
                {
                    m_hwDataType = value;
                    // Flags the cache for rebuild, because existing boxed values have the old type
                    // and would no longer compare equal in UpdateValues.
                    NeedsRefresh = true;
                }
            }
        }

        [DefaultValue("MW0")]
        [Category("JaltaTec")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the hardware tag name property, required. Indicates the hardware tag name to associate with this Item instance. This field should correspond to a valid tag/register in your hardware device.")]
        public sealed override string HWTagName
        {
            get => base.HWTagName;
            set
            {
                // Assigning the same name keeps the parsed address and leaves TagChanged as it is.
                if (value == base.HWTagName)
                    return;
                else
                {
                    // The address is parsed before the base stores the name. If parsing throws,
                    // the stored name and TagChanged stay unchanged.
                    _Address = new TagAddress(value);
                    // Marks the item for regrouping. The flag stays set until the ReadGroup setter
                    // assigns a group.
                    m_tagChanged = true;
                    base.HWTagName = value;
                }
            }
        }

        /// <summary>
        /// Parsed address that ZeroValue and GetValueType check to decide whether the item holds
        /// bits.
        /// </summary>
        internal TagAddress TagAddress
        {
            get => _Address;
        }

        [DefaultValue(true)]
        [Category("JaltaTec")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets flag indicating whether this item should be optimized along with other items to minimize number of read transactions.")]
        public bool OptimizeReads
        {
            get => m_optimizeReads;
            // Plain flag with no side effects. Changing it does not touch TagChanged or
            // NeedsRefresh.
            set => m_optimizeReads = value;
        }

        /// <summary>
        /// This decides whether the item can be grouped for reading in its current ReadGroup: each
        /// group accepts only the data types of its size. Bits accept every type.
        /// </summary>
        internal bool IsBatchable
        {
            get
            {
                // For example, an Int32 item in the Word group returns false, while the same item
                // in the DWord group returns true.
                switch (ReadGroup)
                {
                    case ReadGroup.Byte:
                        switch (HWDataType)
                        {
                            case DataType.SByte:
                            case DataType.Byte:
                            case DataType.BCD8:
                            case DataType.String:
                            case DataType.Structure:
                                return true;
                            default:
                                return false;
                        }
                    case ReadGroup.Word:
                        switch (HWDataType)
                        {
                            case DataType.Int16:
                            case DataType.UInt16:
                            case DataType.BCD16:
                            case DataType.WString:
                                return true;
                            default:
                                return false;
                        }
                    case ReadGroup.DWord:
                        switch (HWDataType)
                        {
                            case DataType.Int32:
                            case DataType.UInt32:
                            case DataType.BCD32:
                            case DataType.Single:
                                return true;
                            default:
                                return false;
                        }
                    // Any ReadGroup other than Byte, Word or DWord accepts every HWDataType.
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// True from construction or a real tag-name change until the next ReadGroup assignment.
        /// </summary>
        internal bool TagChanged
        {
            get => m_tagChanged;
        }

        /// <summary>
        /// Assigning a group, even the current one, clears TagChanged. The group is never derived
        /// here from HWDataType.
        /// </summary>
        internal ReadGroup ReadGroup
        {
            get => m_readGroup;
            set
            {
                m_readGroup = value;
                m_tagChanged = false;
            }
        }

        /// <summary>
        /// This resets the cache only when NeedsRefresh is set, for example after HWDataType
        /// changes. Each element gets the zero value of its type, the type simulation casts it to,
        /// and quality stays UNCERTAIN until the first update.
        /// </summary>
        internal override void LoadValues()
        {
            // Without NeedsRefresh the current cache, quality and timestamp are kept as they are.
            if (this.NeedsRefresh)
            {
                lock (SyncRoot)
                {
                    // Timestamp and quality are reset inside the lock, together with the values,
                    // so a reader holding SyncRoot never sees new values with the old quality.
                    Timestamp = DateTime.Now;
                    this.Quality = Quality.UNCERTAIN;
                    // The array is sized from Elements at this moment, and each slot gets its own
                    // ZeroValue result, so Structure items get separate buffers.
                    values = new object[Elements];
                    for (int i = 0; i < Elements; i++)
                        values[i] = ZeroValue();
                    NeedsRefresh = false;
                }
            }
        }

        /// <summary>
        /// Picks the initial cached value for one element. A boolean address wins over HWDataType,
        /// and a null address falls through to the data type.
        /// </summary>
        private object ZeroValue()
        {
            if (_Address != null && _Address.isBoolean)
                return false;
            switch (this.HWDataType)
            {
                case DataType.SByte:
                    return (sbyte)0;
                case DataType.Byte:
                case DataType.BCD8:
                    return (byte)0;
                case DataType.Int16:
                    return (short)0;
                case DataType.UInt16:
                case DataType.BCD16:
                    return (ushort)0;
                case DataType.Int32:
                    return 0;
                case DataType.UInt32:
                case DataType.BCD32:
                    return 0U;
                case DataType.Single:
                    return 0f;
                // Zero-filled buffer of StructureLength bytes. For example, a StructureLength of
                // 20 gives new byte[20], and 0 gives an empty array.
                case DataType.Structure:
                    return new byte[m_structLen];
                // String, WString and any other type start as an empty string.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Stores a complete set of element values and reports which indices changed. Each data
        /// entry must be non-null, because its type is checked by GetType.
        /// </summary>
        internal void UpdateValues(object[] data)
        {
            // A disposed item ignores updates silently and returns without checking the data.
            if (disposed)
                return;

            if (data == null)
                throw new ArgumentNullException((string)ASComm.SI.S7.Resource.GetObject("Item.Data.argNullExceptionArg"), (string)ASComm.SI.S7.Resource.GetObject("Item.Data.argNullExceptionMessage"));
            // The array must have exactly Elements entries. For example, 3 entries for a 4-element
            // item throws ItemException with DATA_BOUNDRY_EXCEEDED.
            if (data.Length != this.Elements)
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

            // building a list of indices corresponding to data fields that have been updated, for use when raising
            // data change events
            List<int> updatedIndexList = new List<int>();

            lock (SyncRoot)
            {
                // If the last update did not leave the quality GOOD, every index counts as
                // changed, so listeners get the full set again.
                if (this.Quality != Quality.GOOD)
                {
                    // previous update was not successful
                    for (int n = 0; n < this.Elements; n++)
                        updatedIndexList.Add(n);
                }
                else
                {
                    // prepare a list of only those fields that have changed
                    for (int i = 0; i < this.Elements; i++)
                    {
                        // Array elements are compared by content with ListsEqual. Scalars use
                        // Equals, which for boxed numbers also compares type: a boxed (short)5
                        // against a boxed int 5 counts as changed.
                        if (data[i].GetType().IsArray)
                        {
                            if (EqualityHelper.ListsEqual(Values[i] as System.Collections.IList, data[i] as System.Collections.IList) == false)
                                updatedIndexList.Add(i);
                        }
                        else
                        {
                            if (data[i].Equals(values[i]) == false)
                                updatedIndexList.Add(i);
                        }
                    }
                }

                // When the cache already has Elements slots it is overwritten in place, so
                // existing references to it see the new values. Otherwise the caller's array
                // itself becomes the cache.
                if (values.Length == Elements)
                    Array.Copy(data, values, Elements);
                else
                    values = data;

                // MarkGood receives only the changed indices. For example, an old GOOD cache
                // [1,2,3] and new data [1,5,3] pass the list {1}.
                MarkGood(updatedIndexList);
            }
        }

        /// <summary>
        /// Simulation counterpart of UpdateValues. It records changed indices in
        /// SimDataChangedIndexList and leaves Quality and the change notification to the caller.
        /// </summary>
        internal void SetSimulatedValues(object[] data)
        {
            if (disposed)
                return;

            if (data == null)
                throw new ArgumentNullException((string)ASComm.SI.S7.Resource.GetObject("Item.Data.argNullExceptionArg"), (string)ASComm.SI.S7.Resource.GetObject("Item.Data.argNullExceptionMessage"));
            if (data.Length != this.Elements)
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

            // The list is cleared first, so after this call it holds only the indices changed by
            // this call.
            this.SimDataChangedIndexList.Clear();

            // LoadValues runs first so the cache exists and has the current type before null
            // entries are filled from it.
            LoadValues();

            lock (SyncRoot)
            {
                for (int i = 0; i < this.Elements; i++)
                {
                    // A null entry means "keep the current value": it is replaced in the caller's
                    // array by the cached value, so with GOOD quality it never counts as changed.
                    if (data[i] == null)
                        data[i] = values[i];
                    if (this.Quality != Quality.GOOD)
                        this.SimDataChangedIndexList.Add(i);
                    else if (data[i].GetType().IsArray)
                    {
                        if (EqualityHelper.ListsEqual(Values[i] as System.Collections.IList, data[i] as System.Collections.IList) == false)
                            this.SimDataChangedIndexList.Add(i);
                    }
                    else
                    {
                        if (data[i].Equals(values[i]) == false)
                            this.SimDataChangedIndexList.Add(i);
                    }
                }
                // Same copy-or-adopt rule as UpdateValues.
                if (values.Length == Elements)
                    Array.Copy(data, values, Elements);
                else
                    values = data;
            }
        }

        /// <summary>
        /// Maps the address and HWDataType to the .NET type that callers should expect for each
        /// element value.
        /// </summary>
        public override Type GetValueType()
        {
            // Bit addresses report bool whatever HWDataType says.
            if (_Address.isBoolean)
                return typeof(bool);
            else
            {
                switch (this.HWDataType)
                {
                    case DataType.SByte:
                    case DataType.BCD8:
                        return typeof(sbyte);
                    case DataType.Byte:
                        return typeof(byte);
                    case DataType.Int16:
                    case DataType.BCD16:
                        return typeof(Int16);
                    case DataType.UInt16:
                        return typeof(UInt16);
                    case DataType.Int32:
                    case DataType.BCD32:
                        return typeof(Int32);
                    case DataType.UInt32:
                        return typeof(UInt32);
                    case DataType.Single:
                        return typeof(float);
                    case DataType.String:
                        return typeof(string);
                    // Structure elements report object, because their cached form is a byte buffer
                    // that GetStructuredValues decodes.
                    case DataType.Structure:
                        return typeof(object);
                    case DataType.WString:
                        return typeof(string);
                    default:
                        return typeof(object);
                }

            }
        }

        /// <summary>
        /// Always throws ApplicationException with the resource message, so callers of this
        /// override cannot get a storage type from this class.
        /// </summary>
        internal override Type GetStorageType()
        {
            throw new ApplicationException((string)ASComm.SI.S7.Resource.GetObject("Item.GetArrayType.applExceptionMessage"));
        }

        /// <summary>
        /// Fills the public fields of structVal, or of each element when it is an object array,
        /// from the cached byte buffers. The layout is rebuilt only when the object's hash code
        /// differs from the one used last time.
        /// </summary>
        public override void GetStructuredValues(Object structVal)
        {
            int clsHashCode;

            // only create the structure meta-data if the HashCode is different from the previous ReadStruct() call
            // this avoids the overhead of always recreating the meta-data when the structure type hasn't changed
            lock (syncRoot)
            {
                // The cache key is the hash code of the passed object. Two objects of different
                // shape with equal hash codes would reuse the same layout.
                clsHashCode = structVal.GetHashCode();
                if (lastStructureHash != clsHashCode)
                {
                    valueLocations.Clear();

                    int offset = 0;

                    // For an array only the first element's layout is collected, so every element
                    // must have the same shape. An empty array fails on objs[0].
                    if (structVal.GetType().IsArray)
                    {
                        Object[] objs = (Object[])structVal;
                        CollectLayout(objs[0], ref offset);
                    }
                    else CollectLayout(structVal, ref offset);

                    lastStructureHash = clsHashCode;
                }
            }

            // The StructureLength check comes after the layout rebuild, so an unset length still
            // updates valueLocations and StructFieldSize before throwing.
            if (m_structLen < 1)
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.STRUCTURE_LENGTH_PROPERTY_NOT_SET));

            if (structVal.GetType().IsArray)
            {
                Object[] objs = (Object[])structVal;
                for (int i = 0; i < objs.Length; i++)
                {
                    // The layout index restarts at 0 for each element, because valueLocations
                    // describes one element, and each element reads its own buffer.
                    int index = 0;
                    // Array element i is filled from cached element i, which must be a byte
                    // buffer, as Structure items hold.
                    byte[] buf = (byte[])Values[i];
                    Object s = objs[i];
                    // Only direct subclasses are matched, because BaseType is compared. A
                    // PDT-derived object must report the same structure length as StructureLength,
                    // while a UDT-derived object's buffer must match the collected byte size.
                    if (s.GetType().BaseType == typeof(PDT))
                    {
                        if (((PDT)s).GetStructureLength() != m_structLen)
                            throw new System.ArgumentException((string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage1"), (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionArg"));
                    }
                    else if (s.GetType().BaseType == typeof(UDT))
                    {
                        if (buf.Length != StructFieldSize)
                            throw new System.ArgumentException((string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage3") + buf.Length + (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage4") + StructFieldSize + (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage5"), (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionArg"));
                    }
                    ReadValuesFromBytes(ref s, ref index, buf);
                }
            }
            else
            {
                // A single object is filled from all cached elements joined into one buffer.
                int index = 0;
                int cols = ((byte[])Values[0]).Length;
                int rows = Values.Length;
                // For example, 2 elements of 10 bytes each give 20 bytes, and the second element's
                // bytes start at offset 10 of the joined buffer.
                int totalLength = cols * rows;
                if (structVal.GetType().BaseType == typeof(PDT))
                {
                    if (((PDT)structVal).GetStructureLength() != m_structLen)
                        throw new System.ArgumentException((string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage1"), (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionArg"));
                }
                else if (structVal.GetType().BaseType == typeof(UDT))
                {
                    // For a UDT-derived object the joined length must equal the byte size found by
                    // CollectLayout, such as 20 against 20, otherwise ArgumentException is thrown.
                    if (totalLength != StructFieldSize)
                        throw new System.ArgumentException((string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage3") + totalLength + (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage4") + StructFieldSize + (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionMessage5"), (string)ASComm.SI.S7.Resource.GetObject("Item.ReadStruct.argExceptionArg"));
                }
                byte[] values = new byte[totalLength];
                for (int i = 0; i < rows; i++)
                    Buffer.BlockCopy((byte[])Values[i], 0, values, i * cols, cols);
                // The layout index starts at 0 and the whole joined buffer is decoded as one
                // structure.
                ReadValuesFromBytes(ref structVal, ref index, values);
            }
        }

        // this function is called recursively for nested structures within a structure
        internal void CollectLayout(Object structVal, ref int offset)
        {
            // The types checked here get fixed layouts instead of a reflection walk, and return
            // right after setting the size.
            Type t = structVal.GetType();
            if (t == typeof(COUNTER))
            {
                // COUNTER: a bool at bit 4 of the first byte and an Int16 at the next byte, 3
                // bytes in all.
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(Int16), offset + 1, 0));
                offset += 3;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(TIMER))
            {
                // TIMER: a bool at bit 1 of the first byte and an Int32 at the next byte, 5 bytes
                // in all.
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(Int32), offset + 1, 0));
                offset += 5;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_SCOUNTER))
            {
                // IEC_SCOUNTER: six bools in bits 0 to 5 of the first byte, then two SByte values,
                // 3 bytes in all. IEC_USCOUNTER below has the same shape with Byte values.
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 2));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 3));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 5));
                valueLocations.Add(new ValueLocation(typeof(SByte), offset + 1, 0));
                valueLocations.Add(new ValueLocation(typeof(SByte), offset + 2, 0));
                offset += 3;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_USCOUNTER))
            {
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 2));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 3));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 5));
                valueLocations.Add(new ValueLocation(typeof(Byte), offset + 1, 0));
                valueLocations.Add(new ValueLocation(typeof(Byte), offset + 2, 0));
                offset += 3;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_COUNTER))
            {
                // IEC_COUNTER: six bools in the first byte, then Int16 values at +2 and +4, 6
                // bytes in all. IEC_UCOUNTER uses UInt16 at the same places.
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 2));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 3));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 5));
                valueLocations.Add(new ValueLocation(typeof(Int16), offset + 2, 0));
                valueLocations.Add(new ValueLocation(typeof(Int16), offset + 4, 0));
                offset += 6;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_UCOUNTER))
            {
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 2));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 3));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 5));
                valueLocations.Add(new ValueLocation(typeof(UInt16), offset + 2, 0));
                valueLocations.Add(new ValueLocation(typeof(UInt16), offset + 4, 0));
                offset += 6;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_DCOUNTER))
            {
                // IEC_DCOUNTER: six bools in the first byte, then Int32 values at +4 and +8, 12
                // bytes in all. IEC_UDCOUNTER uses UInt32 at the same places.
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 2));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 3));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 5));
                valueLocations.Add(new ValueLocation(typeof(Int32), offset + 4, 0));
                valueLocations.Add(new ValueLocation(typeof(Int32), offset + 8, 0));
                offset += 12;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_UDCOUNTER))
            {
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 2));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 3));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 4));
                valueLocations.Add(new ValueLocation(typeof(bool), offset, 5));
                valueLocations.Add(new ValueLocation(typeof(UInt32), offset + 4, 0));
                valueLocations.Add(new ValueLocation(typeof(UInt32), offset + 8, 0));
                offset += 12;
                StructFieldSize = offset;
                return;
            }
            else if (t == typeof(IEC_TIMER))
            {
                // IEC_TIMER: three UInt32 values at +0, +4 and +8, then three bools in bits 0 to 2
                // of byte +12, 16 bytes in all.
                valueLocations.Add(new ValueLocation(typeof(UInt32), offset, 0));
                valueLocations.Add(new ValueLocation(typeof(UInt32), offset + 4, 0));
                valueLocations.Add(new ValueLocation(typeof(UInt32), offset + 8, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset + 12, 0));
                valueLocations.Add(new ValueLocation(typeof(bool), offset + 12, 1));
                valueLocations.Add(new ValueLocation(typeof(bool), offset + 12, 2));
                offset += 16;
                StructFieldSize = offset;
                return;
            }

            // Any other type is walked through its public fields in the order reflection returns
            // them, and ReadValuesFromBytes and WriteValuesToBytes rely on that same order.
            System.Reflection.FieldInfo[] fields = t.GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                // Counts bits within one run of consecutive bool fields. It resets for each run
                // because it is declared inside the loop.
                int boolOffset = 0;
                System.Reflection.FieldInfo fi = fields[i];

                if (fi.FieldType.IsArray)
                {
                    // The array's current length decides the space taken, so array fields must
                    // already be allocated with their final size.
                    int elements = (fi.GetValue(structVal) as Array).Length;

                    if ((offset & 1) == 1)
                        offset++;

                    // Each bool element gets its own entry, with 8 bits packed per byte.
                    if (fi.FieldType == typeof(bool[]))
                    {
                        int curOffset = offset;
                        for (int j = 0; j < elements; j++)
                        {
                            int curBitPos = j % 8;
                            if (j != 0)
                                if (j % 8 == 0)
                                    curOffset += 1;
                            valueLocations.Add(new ValueLocation(fi.FieldType, curOffset, curBitPos));
                        }

                        // Space is rounded up to whole 2-byte words. For example, 10 elements take
                        // 2 bytes, 16 take 2, 17 take 4, and an empty array still takes 2.
                        int bytesUsed = ((elements - 1) / 16 + 1) * 2;
                        offset += bytesUsed;
                    }
                    else if (fi.FieldType == typeof(SByte[]) || fi.FieldType == typeof(Byte[]))
                    {
                        // A primitive array gets a single entry at its first byte. The readers
                        // step element by element from there, by 1, 2, 4 or 8 bytes.
                        valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                        offset += elements;
                    }
                    else if (fi.FieldType == typeof(Int16[]) || fi.FieldType == typeof(UInt16[]))
                    {
                        valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                        offset += elements * 2;
                    }
                    else if (fi.FieldType == typeof(Int32[]) || fi.FieldType == typeof(UInt32[]) || fi.FieldType == typeof(float[]))
                    {
                        valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                        offset += elements * 4;
                    }
                    else if (fi.FieldType == typeof(long[]) || fi.FieldType == typeof(ulong[]) || fi.FieldType == typeof(double[]))
                    {
                        valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                        offset += elements * 8;
                    }
                    else if (fi.FieldType.IsClass)
                    {
                        // Each element of an object array starts on an even offset and is laid out
                        // recursively, adding its own entries in element order.
                        Array sa = fi.GetValue(structVal) as Array;
                        for (int j = 0; j < elements; j++)
                        {
                            if ((offset & 1) == 1)
                                offset++;
                            CollectLayout(sa.GetValue(j), ref offset);
                        }
                    }
                }
                else if (fi.FieldType == typeof(SByte) || fi.FieldType == typeof(Byte))
                {
                    // Single bytes are not aligned, so two byte fields in a row occupy offsets n
                    // and n+1.
                    valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                    offset++;
                }
                else if (fi.FieldType == typeof(Int16) || fi.FieldType == typeof(UInt16))
                {
                    if ((offset & 1) == 1)
                        offset++;

                    valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                    offset += 2;
                }
                else if (fi.FieldType == typeof(Int32) || fi.FieldType == typeof(UInt32) || fi.FieldType == typeof(float))
                {
                    if ((offset & 1) == 1)
                        offset++;

                    valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                    offset += 4;
                }
                else if (fi.FieldType == typeof(long) || fi.FieldType == typeof(ulong) || fi.FieldType == typeof(double))
                {
                    if ((offset & 1) == 1)
                        offset++;

                    valueLocations.Add(new ValueLocation(fi.FieldType, offset, 0));
                    offset += 8;
                }
                else if (fi.FieldType == typeof(bool))
                {
                    // A run of consecutive bool fields is packed into bits from an even offset.
                    // For example, 3 bools take bits 0 to 2 of one byte, and 10 bools take 8 bits
                    // of one byte plus 2 bits of the next.
                    if ((offset & 1) == 1)
                        offset++;

                    int j = i;
                    int bitPos = boolOffset % 8;
                    do
                    {
                        valueLocations.Add(new ValueLocation(fi.FieldType, offset, bitPos));
                        boolOffset++;
                        // After every 8th bit the byte offset moves on, so a run of exactly 8
                        // bools ends with offset already one past the byte.
                        if (boolOffset % 8 == 0) offset += 1;
                        bitPos = boolOffset % 8;
                        j++;
                    } while (j < fields.Length && fields[j].FieldType == typeof(bool));
                    // Moves the outer loop past the bool fields this run consumed, so they are not
                    // laid out a second time.
                    i = j - 1;
                    // A partly used last byte still takes the whole byte: 3 bools advance offset
                    // by 1.
                    if (boolOffset % 8 != 0) offset++;
                }
                else if (fi.FieldType.IsClass)
                {
                    // A nested object starts on an even offset and adds its entries inline. Field
                    // types matched by no branch add no entry and no bytes.
                    if ((offset & 1) == 1)
                        offset++;
                    CollectLayout(fi.GetValue(structVal), ref offset); // recursive call
                }
            }
            // Nested calls also assign this, but the outermost call assigns last, so after the
            // walk it holds the total end offset of the top-level structure.
            StructFieldSize = offset;
        }
        /// <summary>
        /// Sets structVal's public fields from the byte buffer. offset here is an index into
        /// valueLocations, not a byte position. It moves by one per scalar or primitive array and
        /// by one per bool[] element, mirroring CollectLayout.
        /// </summary>
        internal void ReadValuesFromBytes(ref Object structVal, ref int offset, byte[] values)
        {
            Type t = structVal.GetType();

            System.Reflection.FieldInfo[] fields;
            // For an array the element type's fields are used, while values are set on the object
            // passed in.
            if (t.IsArray)
                fields = t.GetElementType().GetFields();
            else
                fields = t.GetFields();

            foreach (System.Reflection.FieldInfo fi in fields)
            {
                if (fi.FieldType == typeof(bool))
                {
                    // The entry tells which byte and bit hold this flag.
                    ValueLocation info = valueLocations[offset];
                    // Tests one bit. For example, byte 0x05 with bit index 2 masks to 0x04, which
                    // equals 1 << 2, so the field becomes true.
                    bool value = (values[info.ByteOffset] & 1 << info.BitIndex) == (1 << info.BitIndex);
                    fi.SetValue(structVal, value);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Boolean[]))
                {
                    // The field's current array sets how many bits are read. The field is then
                    // replaced by a new array.
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    bool[] buf = new bool[arrVal.Length];

                    for (int i = 0; i < arrVal.Length; i++)
                    {
                        ValueLocation info = valueLocations[offset++];
                        buf[i] = (values[info.ByteOffset] & 1 << info.BitIndex) == (1 << info.BitIndex);
                    }
                    fi.SetValue(structVal, buf);
                }
                else if (fi.FieldType == typeof(System.SByte))
                {
                    ValueLocation info = valueLocations[offset];
                    // The raw byte is reinterpreted as signed: 0xFF becomes -1.
                    fi.SetValue(structVal, (sbyte)values[info.ByteOffset]);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.SByte[]))
                {
                    // One layout entry covers the whole array, so offset moves by one while the
                    // field's current length sets how many bytes are copied.
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    sbyte[] buf = new sbyte[arrVal.Length];
                    Buffer.BlockCopy(values, info.ByteOffset, buf, 0, arrVal.Length);
                    fi.SetValue(structVal, buf);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Byte))
                {
                    ValueLocation info = valueLocations[offset];
                    fi.SetValue(structVal, values[info.ByteOffset]);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Byte[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    Byte[] buf = new Byte[arrVal.Length];
                    Buffer.BlockCopy(values, info.ByteOffset, buf, 0, arrVal.Length);
                    fi.SetValue(structVal, buf);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int16))
                {
                    ValueLocation info = valueLocations[offset];
                    // Multi-byte values are decoded by BigEndianConverter at the entry's byte
                    // offset.
                    Int16 tmp = BigEndianConverter.ReadInt16(values, info.ByteOffset);
                    fi.SetValue(structVal, tmp);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int16[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    Int16[] buf = new Int16[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        buf[i] = BigEndianConverter.ReadInt16(values, info.ByteOffset + i * 2);
                    fi.SetValue(structVal, buf);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt16))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt16 tmp = BigEndianConverter.ReadUInt16(values, info.ByteOffset);
                    fi.SetValue(structVal, tmp);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt16[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    UInt16[] buf = new UInt16[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        buf[i] = BigEndianConverter.ReadUInt16(values, info.ByteOffset + i * 2);
                    fi.SetValue(structVal, buf);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int32))
                {
                    ValueLocation info = valueLocations[offset];
                    Int32 val = BigEndianConverter.ReadInt32(values, info.ByteOffset);
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int32[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    Int32[] val = new Int32[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        val[i] = BigEndianConverter.ReadInt32(values, info.ByteOffset + i * 4);
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt32))
                {
                    ValueLocation info = valueLocations[offset];
                    fi.SetValue(structVal, BigEndianConverter.ReadUInt32(values, info.ByteOffset));
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt32[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    UInt32[] val = new UInt32[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        val[i] = BigEndianConverter.ReadUInt32(values, info.ByteOffset + i * 4);
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int64))
                {
                    ValueLocation info = valueLocations[offset];
                    fi.SetValue(structVal, BigEndianConverter.ReadInt64(values, info.ByteOffset));
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int64[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    Int64[] val = new Int64[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        val[i] = BigEndianConverter.ReadInt64(values, info.ByteOffset + i * 8);
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt64))
                {
                    ValueLocation info = valueLocations[offset];
                    fi.SetValue(structVal, BigEndianConverter.ReadUInt64(values, info.ByteOffset));
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt64[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    UInt64[] val = new UInt64[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        val[i] = BigEndianConverter.ReadUInt64(values, info.ByteOffset + i * 8);
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Single))
                {
                    ValueLocation info = valueLocations[offset];
                    fi.SetValue(structVal, BigEndianConverter.ReadSingle(values, info.ByteOffset));
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Single[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    Single[] val = new Single[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        val[i] = BigEndianConverter.ReadSingle(values, info.ByteOffset + i * 4);
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Double))
                {
                    ValueLocation info = valueLocations[offset];
                    // Doubles are read as 64-bit integers and reinterpreted bit for bit, with no
                    // numeric conversion.
                    fi.SetValue(structVal, BitConverter.Int64BitsToDouble(BigEndianConverter.ReadInt64(values, info.ByteOffset)));
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Double[]))
                {
                    ValueLocation info = valueLocations[offset];
                    System.Array arrVal = fi.GetValue(structVal) as Array;
                    Double[] val = new Double[arrVal.Length];
                    for (int i = 0; i < arrVal.Length; i++)
                        val[i] = BitConverter.Int64BitsToDouble(BigEndianConverter.ReadInt64(values, info.ByteOffset + i * 8));
                    fi.SetValue(structVal, val);
                    offset++;
                }
                else if (fi.FieldType.IsClass)
                {
                    // Nested objects and object arrays recurse with the same index, so their
                    // entries are consumed in the order CollectLayout added them. Other field
                    // types are skipped without consuming an entry.
                    if (fi.FieldType.IsArray)
                    {
                        Array arrVal = fi.GetValue(structVal) as Array;
                        for (int i = 0; i < arrVal.Length; i++)
                        {
                            Object nextVal = arrVal.GetValue(i);
                            ReadValuesFromBytes(ref nextVal, ref offset, values);
                        }
                    }
                    else
                    {
                        Object nextVal = fi.GetValue(structVal);
                        ReadValuesFromBytes(ref nextVal, ref offset, values);
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of ReadValuesFromBytes: writes structVal's public fields into values at the
        /// positions in valueLocations. The buffer must already be large enough, such as the
        /// collected byte size, because writes go straight to the stored offsets.
        /// </summary>
        internal void WriteValuesToBytes(ref Object structVal, ref int offset, ref byte[] values)
        {
            Type t = structVal.GetType();

            System.Reflection.FieldInfo[] fields;
            if (t.IsArray)
            {
                // For an object array the first element's type supplies the field list.
                t = ((Object[])structVal)[0].GetType();
                fields = t.GetFields();
            }
            else fields = t.GetFields();

            foreach (System.Reflection.FieldInfo fi in fields)
            {
                if (fi.FieldType == typeof(bool))
                {
                    ValueLocation info = valueLocations[offset];
                    // Only the field's own bit is set or cleared, so other flags packed into the
                    // same byte keep their values.
                    if ((bool)fi.GetValue(structVal))
                        values[info.ByteOffset] |= (byte)(1 << info.BitIndex);
                    else
                        values[info.ByteOffset] &= (byte)~(1 << info.BitIndex);

                    offset++;
                }
                else if (fi.FieldType == typeof(System.Boolean[]))
                {
                    // One layout entry is consumed per bool element, as CollectLayout added them.
                    bool[] arrVal = (bool[])fi.GetValue(structVal);

                    for (int i = 0; i < arrVal.Length; i++)
                    {
                        ValueLocation info = valueLocations[offset++];
                        if (arrVal[i])
                            values[info.ByteOffset] |= (byte)(1 << info.BitIndex);
                        else
                            values[info.ByteOffset] &= (byte)~(1 << info.BitIndex);
                    }
                }
                else if (fi.FieldType == typeof(System.SByte))
                {
                    ValueLocation info = valueLocations[offset];
                    sbyte val = (sbyte)fi.GetValue(structVal);
                    // The signed value is stored as its raw byte: -1 becomes 0xFF.
                    values[info.ByteOffset] = (byte)val;
                    offset++;
                }
                else if (fi.FieldType == typeof(System.SByte[]))
                {
                    ValueLocation info = valueLocations[offset];
                    sbyte[] arrVal = (sbyte[])fi.GetValue(structVal);
                    // Copies the whole array from the entry's byte offset, one byte per element.
                    Buffer.BlockCopy(arrVal, 0, values, info.ByteOffset, arrVal.Length);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Byte))
                {
                    ValueLocation info = valueLocations[offset];
                    values[info.ByteOffset] = (Byte)fi.GetValue(structVal);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Byte[]))
                {
                    ValueLocation info = valueLocations[offset];
                    Byte[] arrVal = (Byte[])fi.GetValue(structVal);
                    Buffer.BlockCopy(arrVal, 0, values, info.ByteOffset, arrVal.Length);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int16))
                {
                    ValueLocation info = valueLocations[offset];
                    Int16 val = (Int16)fi.GetValue(structVal);
                    // Multi-byte values are converted by BigEndianConverter and copied into place,
                    // 2 bytes here.
                    Buffer.BlockCopy(BigEndianConverter.GetBytesInt16(val), 0, values, info.ByteOffset, 2);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int16[]))
                {
                    ValueLocation info = valueLocations[offset];
                    Int16[] arrVal = (Int16[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesInt16(arrVal[i]), 0, values, info.ByteOffset + i * 2, 2);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt16))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt16 val = (UInt16)fi.GetValue(structVal);
                    Buffer.BlockCopy(BigEndianConverter.GetBytesUInt16(val), 0, values, info.ByteOffset, 2);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt16[]))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt16[] arrVal = (UInt16[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesUInt16(arrVal[i]), 0, values, info.ByteOffset + i * 2, 2);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int32))
                {
                    ValueLocation info = valueLocations[offset];
                    Int32 val = (Int32)fi.GetValue(structVal);
                    Buffer.BlockCopy(BigEndianConverter.GetBytesInt32(val), 0, values, info.ByteOffset, 4);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int32[]))
                {
                    ValueLocation info = valueLocations[offset];
                    Int32[] arrVal = (Int32[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesInt32(arrVal[i]), 0, values, info.ByteOffset + i * 4, 4);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt32))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt32 val = (UInt32)fi.GetValue(structVal);
                    Buffer.BlockCopy(BigEndianConverter.GetBytesUInt32(val), 0, values, info.ByteOffset, 4);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt32[]))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt32[] arrVal = (UInt32[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesUInt32(arrVal[i]), 0, values, info.ByteOffset + i * 4, 4);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int64))
                {
                    ValueLocation info = valueLocations[offset];
                    Int64 val = (Int64)fi.GetValue(structVal);
                    Buffer.BlockCopy(BigEndianConverter.GetBytesInt64(val), 0, values, info.ByteOffset, 8);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Int64[]))
                {
                    ValueLocation info = valueLocations[offset];
                    Int64[] arrVal = (Int64[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesInt64(arrVal[i]), 0, values, info.ByteOffset + i * 8, 8);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt64))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt64 val = (UInt64)fi.GetValue(structVal);
                    Buffer.BlockCopy(BigEndianConverter.GetBytesUInt64(val), 0, values, info.ByteOffset, 8);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.UInt64[]))
                {
                    ValueLocation info = valueLocations[offset];
                    UInt64[] arrVal = (UInt64[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesUInt64(arrVal[i]), 0, values, info.ByteOffset + i * 8, 8);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Single))
                {
                    ValueLocation info = valueLocations[offset];
                    Single val = (Single)fi.GetValue(structVal);
                    Buffer.BlockCopy(BigEndianConverter.GetBytesSingle(val), 0, values, info.ByteOffset, 4);

                    offset++;
                }
                else if (fi.FieldType == typeof(System.Single[]))
                {
                    ValueLocation info = valueLocations[offset];
                    Single[] arrVal = (Single[])fi.GetValue(structVal);

                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesSingle(arrVal[i]), 0, values, info.ByteOffset + i * 4, 4);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Double))
                {
                    ValueLocation info = valueLocations[offset];
                    Double val = (Double)fi.GetValue(structVal);
                    // Doubles are stored through their 64-bit integer bit pattern, the inverse of
                    // the read path.
                    Buffer.BlockCopy(BigEndianConverter.GetBytesInt64(BitConverter.DoubleToInt64Bits(val)), 0, values, info.ByteOffset, 8);
                    offset++;
                }
                else if (fi.FieldType == typeof(System.Double[]))
                {
                    ValueLocation info = valueLocations[offset];
                    Double[] arrVal = (Double[])fi.GetValue(structVal);
                    for (int i = 0; i < arrVal.Length; i++)
                        Buffer.BlockCopy(BigEndianConverter.GetBytesInt64(BitConverter.DoubleToInt64Bits(arrVal[i])), 0, values, info.ByteOffset + i * 8, 8);
                    offset++;
                }
                else if (fi.FieldType.IsClass)
                {
                    // Nested objects recurse with the shared index, in the same order as the read
                    // path. Unmatched field types write nothing and consume no entry.
                    if (fi.FieldType.IsArray)
                    {
                        Array arrVal = fi.GetValue(structVal) as Array;
                        for (int i = 0; i < arrVal.Length; i++)
                        {
                            Object nextVal = arrVal.GetValue(i);
                            WriteValuesToBytes(ref nextVal, ref offset, ref values);
                        }
                    }
                    else
                    {
                        Object nextVal = fi.GetValue(structVal);
                        WriteValuesToBytes(ref nextVal, ref offset, ref values);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the base fields and this class's settings by name. The parsed address, the layout
        /// list state and the cached values are not written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Label", _label);
            info.AddValue("HWTagName", _hwTagName);
            info.AddValue("Elements", _elements);
            info.AddValue("Active", _active);
            info.AddValue("Description", _description);
            info.AddValue("SimType", _simType);
            info.AddValue("Tag", _tag);

            // These four names are the ones the serialization constructor reads back, so renaming
            // one here drops that setting on load.
            info.AddValue("HWDataType", m_hwDataType);
            info.AddValue("OptimizeReads", this.m_optimizeReads);
            info.AddValue("StringLength", m_stringLen);
            info.AddValue("StructureLength", m_structLen);
        }

        /// <summary>
        /// Position of one structure field in the raw buffer: the field's type, its byte offset
        /// from the structure start, and the bit index inside that byte.
        /// </summary>
        internal class ValueLocation
        {
            public Type ValueType;
            public int ByteOffset;
            /// <summary>
            /// Used only for bool fields. Every other type is stored with 0 here.
            /// </summary>
            public int BitIndex;

            public ValueLocation(Type t, int sB, int bP)
            {
                ValueType = t;
                ByteOffset = sB;
                BitIndex = bP;
            }
        }
    }
}
