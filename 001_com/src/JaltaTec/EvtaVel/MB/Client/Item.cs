using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;

using JaltaTec.EvtaVel;
using JaltaTec.Util;

namespace JaltaTec.EvtaVel.MB.Client
{
    /// <summary>
    /// Item class for Modbus Client devices. The Item class is used to represent coils, discrete inputs and registers in hardware devices.
    /// </summary>
    [Serializable()]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    [Description("Item class for Modbus Client devices. The Item class is used to represent coils, discrete inputs and registers in hardware devices.")]
    public class Item : EvtaVel.Item
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TagType _hwTagType = TagType.HOLDING_REGISTER;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataType _hwDataType = DataType.Int16;

        /// <summary>
        /// The 0-based address sent on the wire (register, coil, record or FIFO pointer), set by ResolveAddress.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int address;

        /// <summary>
        /// File number of a FILE_RECORD item, set by ResolveAddress.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int fileNumber;

        public Item()
            : base()
        {
            if (this.Description.Length == 0)
            {
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.".Length);
            }
        }

        public Item(string label, string hwTagName)
            : base(label, hwTagName)
        {
            if (this.Description.Length == 0)
            {
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.".Length);
            }
        }

        public Item(string label, string hwTagName, int elements)
            : base(label, hwTagName, elements)
        {
            if (this.Description.Length == 0)
            {
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.".Length);
            }
        }

        public Item(string label, string hwTagName, int elements, TagType hwTagType, DataType hwDataType)
            : this(label, hwTagName, elements)
        {
            _hwTagType = hwTagType;
            _hwDataType = hwDataType;
        }

        /// <summary>
        /// Serialization for remote item usage.
        /// </summary>
        protected Item(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                _hwTagType = (TagType)info.GetValue("HWTagType", typeof(TagType));
                _hwDataType = (DataType)info.GetValue("HWDataType", typeof(DataType));
            }
            catch
            {
            }
            NeedsRefresh = true;
        }

        /// <summary>
        /// Gets or sets the hardware tag type: which Modbus table or function this item reads and writes.
        /// </summary>
        [DefaultValue(TagType.HOLDING_REGISTER)]
        [Category("Item Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the hardware tag type: coil, discrete input, holding or input register, or one of the other Modbus functions.")]
        public TagType HWTagType
        {
            get
            {
                return _hwTagType;
            }
            set
            {
                if (_hwTagType != value)
                {
                    _hwTagType = value;
                    NeedsRefresh = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the register data type. Applies to registers, FIFO queues and file records only.
        /// </summary>
        [DefaultValue(DataType.Int16)]
        [Category("Item Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the register data type. Applies to registers, FIFO queues and file records only. 32-bit types take two registers, high word first; String takes two characters per register, its length in characters appended to the address in brackets, as 40001[10].")]
        public DataType HWDataType
        {
            get
            {
                return _hwDataType;
            }
            set
            {
                if (_hwDataType != value)
                {
                    _hwDataType = value;
                    NeedsRefresh = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the hardware address. Coils, discrete inputs, registers and the FIFO pointer follow the device's AddressType,
        /// file records are given as file:record, and the status functions take no address.
        /// </summary>
        [DefaultValue("40001")]
        [Category("Item Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the hardware address. MODICON_5_DIGIT: Tnnnn, MODICON_6_DIGIT: Tnnnnn (T = 0 coil, 1 discrete input, 3 input register, 4 holding register; nnnn 1-based). ZERO_BASED / ONE_BASED: the register number, optionally as a 6-digit Tnnnnn. FILE_RECORD: file:record.")]
        public override string HWTagName
        {
            get
            {
                return base.HWTagName;
            }
            set
            {
                base.HWTagName = value;
            }
        }

        /// <summary>
        /// Number of characters of a String element: the bracketed number after the address, or two (one register).
        /// </summary>
        internal int StringLength
        {
            get
            {
                string name = HWTagName ?? "";
                int open = name.IndexOf('[');
                if (open < 0)
                {
                    return 2;
                }
                int length;
                if (!Int32.TryParse(name.Substring(open + 1).TrimEnd(']', ' '), out length) || length < 1)
                {
                    throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.INVALID_STRING_LENGTH));
                }
                return length;
            }
        }

        /// <summary>
        /// Registers taken by one element.
        /// </summary>
        internal int RegistersPerElement
        {
            get
            {
                switch (_hwDataType)
                {
                    case DataType.Int32:
                    case DataType.UInt32:
                    case DataType.BCD32:
                    case DataType.Single:
                        return 2;
                    case DataType.String:
                        return (StringLength + 1) / 2;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Parses HWTagName for the device's address type into address (and fileNumber). Throws ItemException when the
        /// address does not fit the type.
        /// </summary>
        internal void ResolveAddress(AddressType addressType)
        {
            string name = (HWTagName ?? "").Trim();
            int open = name.IndexOf('[');
            if (open >= 0)
            {
                name = name.Substring(0, open).Trim();
            }

            int prefix;
            switch (_hwTagType)
            {
                case TagType.COIL:
                    prefix = 0;
                    break;
                case TagType.DISCRETE_INPUT:
                    prefix = 1;
                    break;
                case TagType.INPUT_REGISTER:
                    prefix = 3;
                    break;
                case TagType.HOLDING_REGISTER:
                case TagType.FIFO_QUEUE:
                    prefix = 4;
                    break;
                case TagType.FILE_RECORD:
                    {
                        string[] parts = name.Split(':');
                        UInt16 file, record;
                        if (parts.Length != 2 || !UInt16.TryParse(parts[0], out file) || !UInt16.TryParse(parts[1], out record) || file == 0 || record > 9999)
                        {
                            throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE));
                        }
                        fileNumber = file;
                        address = record;
                        return;
                    }
                default:
                    // the status functions take no address
                    address = 0;
                    return;
            }

            long value;
            if (name.Length == 0 || name.Length > 6 || !Int64.TryParse(name, System.Globalization.NumberStyles.None, null, out value))
            {
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE));
            }

            long given = -1;
            long number;
            switch (addressType)
            {
                case AddressType.MODICON_5_DIGIT:
                    if (name.Length > 5)
                    {
                        throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE));
                    }
                    given = value / 10000;
                    number = value % 10000 - 1;
                    break;
                case AddressType.MODICON_6_DIGIT:
                    given = value / 100000;
                    number = value % 100000 - 1;
                    break;
                case AddressType.ZERO_BASED:
                    if (name.Length == 6)
                    {
                        given = value / 100000;
                        value %= 100000;
                    }
                    number = value;
                    break;
                default:
                    if (name.Length == 6)
                    {
                        given = value / 100000;
                        value %= 100000;
                    }
                    number = value - 1;
                    break;
            }

            if (given != -1 && given != prefix)
            {
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_FOR_TAG_TYPE));
            }
            if (number < 0 || number > UInt16.MaxValue)
            {
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE));
            }
            address = (int)number;
        }

        /// <summary>
        /// Values from coil or discrete input bits, one bool per element.
        /// </summary>
        internal object[] FromBits(bool[] bits)
        {
            object[] data = new object[Elements];
            for (int i = 0; i < Elements; i++)
            {
                data[i] = bits[i];
            }
            return data;
        }

        /// <summary>
        /// Values from registers in HWDataType; 32-bit values are high word first unless the device swaps words. Elements
        /// the registers do not reach (a short FIFO) get the type's zero value.
        /// </summary>
        internal object[] FromRegisters(UInt16[] regs, bool wordSwapLong, bool wordSwapFloat)
        {
            object[] data = new object[Elements];
            int per = RegistersPerElement;
            for (int i = 0; i < Elements; i++)
            {
                int at = i * per;
                if (at + per > regs.Length)
                {
                    data[i] = DefaultValue();
                    continue;
                }
                UInt16 first = regs[at];
                UInt16 second = per > 1 ? regs[at + 1] : (UInt16)0;
                bool swap = (_hwDataType == DataType.Single) ? wordSwapFloat : wordSwapLong;
                UInt32 dword = swap ? (UInt32)(second << 16 | first) : (UInt32)(first << 16 | second);
                switch (_hwDataType)
                {
                    case DataType.Int16:
                        data[i] = (Int16)first;
                        break;
                    case DataType.UInt16:
                        data[i] = first;
                        break;
                    case DataType.BCD16:
                        data[i] = (Int16)DataHelper.BcdToDecimal(first);
                        break;
                    case DataType.Int32:
                        data[i] = (Int32)dword;
                        break;
                    case DataType.UInt32:
                        data[i] = dword;
                        break;
                    case DataType.BCD32:
                        data[i] = (Int32)DataHelper.BcdToDecimal(dword);
                        break;
                    case DataType.Single:
                        data[i] = BitConverter.Int32BitsToSingle((Int32)dword);
                        break;
                    case DataType.String:
                        {
                            byte[] chars = new byte[per * 2];
                            for (int k = 0; k < per; k++)
                            {
                                chars[2 * k] = (byte)(regs[at + k] >> 8);
                                chars[2 * k + 1] = (byte)regs[at + k];
                            }
                            int length = Array.IndexOf(chars, (byte)0);
                            data[i] = Encoding.ASCII.GetString(chars, 0, Math.Min(length < 0 ? chars.Length : length, StringLength));
                        }
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// Values from the data bytes of a status reply: UInt16 words for COMM_EVENT_COUNTER (status, event count), bytes
        /// for EXCEPTION_STATUS, COMM_EVENT_LOG and SLAVE_ID. Elements past the reply are zero.
        /// </summary>
        internal object[] FromBytes(byte[] bytes)
        {
            object[] data = new object[Elements];
            for (int i = 0; i < Elements; i++)
            {
                if (_hwTagType == TagType.COMM_EVENT_COUNTER)
                {
                    data[i] = (2 * i + 1 < bytes.Length) ? (UInt16)(bytes[2 * i] << 8 | bytes[2 * i + 1]) : (UInt16)0;
                }
                else
                {
                    data[i] = (i < bytes.Length) ? bytes[i] : (byte)0;
                }
            }
            return data;
        }

        /// <summary>
        /// The values a write gives: an array must hold at least Elements values, a single value writes element 0 only.
        /// </summary>
        internal object[] WriteValues(object value)
        {
            IList list = value as IList;
            if (list == null || value is string)
            {
                return new object[] { value };
            }
            if (list.Count < Elements)
            {
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.INSUFFICIENT_WRITE_DATA));
            }
            object[] data = new object[Elements];
            for (int i = 0; i < Elements; i++)
            {
                data[i] = list[i];
            }
            return data;
        }

        /// <summary>
        /// Registers for the given values in HWDataType, the reverse of FromRegisters.
        /// </summary>
        internal UInt16[] ToRegisters(object[] data, bool wordSwapLong, bool wordSwapFloat)
        {
            int per = RegistersPerElement;
            UInt16[] regs = new UInt16[data.Length * per];
            for (int i = 0; i < data.Length; i++)
            {
                int at = i * per;
                UInt32 dword = 0;
                switch (_hwDataType)
                {
                    case DataType.Int16:
                        regs[at] = (UInt16)Convert.ToInt16(data[i]);
                        break;
                    case DataType.UInt16:
                        regs[at] = Convert.ToUInt16(data[i]);
                        break;
                    case DataType.BCD16:
                        regs[at] = DataHelper.DecimalToBcd(Convert.ToUInt16(data[i]));
                        break;
                    case DataType.Int32:
                        dword = (UInt32)Convert.ToInt32(data[i]);
                        break;
                    case DataType.UInt32:
                        dword = Convert.ToUInt32(data[i]);
                        break;
                    case DataType.BCD32:
                        dword = DataHelper.DecimalToBcd(Convert.ToUInt32(data[i]));
                        break;
                    case DataType.Single:
                        dword = (UInt32)BitConverter.SingleToInt32Bits(Convert.ToSingle(data[i]));
                        break;
                    case DataType.String:
                        {
                            byte[] chars = Encoding.ASCII.GetBytes(Convert.ToString(data[i]));
                            for (int k = 0; k < per * 2 && k < chars.Length && k < StringLength; k++)
                            {
                                regs[at + k / 2] |= (UInt16)((k % 2 == 0) ? chars[k] << 8 : chars[k]);
                            }
                        }
                        break;
                }
                if (per == 2 && _hwDataType != DataType.String)
                {
                    bool swap = (_hwDataType == DataType.Single) ? wordSwapFloat : wordSwapLong;
                    regs[at] = swap ? (UInt16)dword : (UInt16)(dword >> 16);
                    regs[at + 1] = swap ? (UInt16)(dword >> 16) : (UInt16)dword;
                }
            }
            return regs;
        }

        private object DefaultValue()
        {
            // a String starts as "0" so that a RAMP simulation can count up from it
            return (GetValueType() == typeof(string)) ? "0" : Activator.CreateInstance(GetValueType());
        }

        /// <summary>
        /// Seeds the values with the typed zero of the item's value type, which the simulation casts.
        /// </summary>
        internal override void LoadValues()
        {
            if (NeedsRefresh)
            {
                lock (SyncRoot)
                {
                    Timestamp = DateTime.Now;
                    Quality = Quality.UNCERTAIN;
                    values = new object[Elements];
                    for (int i = 0; i < Elements; i++)
                    {
                        values[i] = DefaultValue();
                    }
                    NeedsRefresh = false;
                }
            }
        }

        /// <summary>
        /// Checks values to store (one per element) and loads the cache; false once the item is disposed.
        /// </summary>
        private bool Accept(object[] data)
        {
            if (disposed)
            {
                return false;
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length != Elements)
            {
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));
            }
            LoadValues();
            return true;
        }

        /// <summary>
        /// Stores freshly read values and marks the changed elements good (every element after a not-good quality).
        /// </summary>
        internal void SetValues(object[] data)
        {
            if (!Accept(data))
            {
                return;
            }
            List<int> changes = new List<int>();
            lock (SyncRoot)
            {
                for (int i = 0; i < Elements; i++)
                {
                    // a null slot (a data type the simulation does not produce) keeps its value
                    if (data[i] != null && !data[i].Equals(values[i]))
                    {
                        values[i] = data[i];
                        changes.Add(i);
                    }
                    else if (Quality != Quality.GOOD)
                    {
                        changes.Add(i);
                    }
                }
                MarkGood(changes);
            }
        }

        /// <summary>
        /// Read path of the simulation: the same as a hardware read.
        /// </summary>
        internal void SetSimValues(object[] data)
        {
            SetValues(data);
        }

        /// <summary>
        /// Write path of the simulation: stores the written values (null slots keep their value) and records the changed
        /// elements in SimDataChangedIndexList, which the next USER simulated read marks good.
        /// </summary>
        internal void WriteSimValues(object[] data)
        {
            if (!Accept(data))
            {
                return;
            }
            lock (SyncRoot)
            {
                SimDataChangedIndexList.Clear();
                for (int i = 0; i < Elements; i++)
                {
                    if (data[i] != null && !data[i].Equals(values[i]))
                    {
                        values[i] = data[i];
                        SimDataChangedIndexList.Add(i);
                    }
                    else if (Quality != Quality.GOOD)
                    {
                        SimDataChangedIndexList.Add(i);
                    }
                }
            }
        }

        public override Type GetValueType()
        {
            switch (_hwTagType)
            {
                case TagType.COIL:
                case TagType.DISCRETE_INPUT:
                    return typeof(bool);
                case TagType.EXCEPTION_STATUS:
                case TagType.COMM_EVENT_LOG:
                case TagType.SLAVE_ID:
                    return typeof(byte);
                case TagType.COMM_EVENT_COUNTER:
                    return typeof(UInt16);
            }
            switch (_hwDataType)
            {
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
                    return typeof(Single);
                default:
                    return typeof(string);
            }
        }

        internal override Type GetStorageType()
        {
            return GetValueType();
        }

        /// <summary>
        /// Modbus items hold no structures.
        /// </summary>
        public override void GetStructuredValues(object o)
        {
            throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("HWTagType", _hwTagType);
            info.AddValue("HWDataType", _hwDataType);
        }
    }
}
