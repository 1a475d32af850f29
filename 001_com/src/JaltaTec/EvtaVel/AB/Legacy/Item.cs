using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JaltaTec.EvtaVel.AB.Legacy.Data;
using System.ComponentModel;
using System.Text;

namespace JaltaTec.EvtaVel.AB.Legacy
{
    [System.Serializable]
    [DesignTimeVisible(false)]
    [Description("Item class for A-B Legacy.Net devices. The Item class is used to represent items which correspond to data memory in hardware devices (PLCs, instrumentation, etc.).")]
    public class Item : EvtaVel.Item
    {
        #region Constructors..

        /// <summary>
        /// A new Item starts at address N7:0, and its Label is set to that address.
        /// </summary>
        public Item() : base()
        {
            _AB_TagData = new TagAddress2();

            this.HWTagName = "N7:0";
            Label = HWTagName;

            if (Description.Length == 0)
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
        }

        /// <summary>
        /// Only the tag name is copied here (by the base). The parsed address is rebuilt from it.
        /// </summary>
        public Item(Item item) : base(item)
        {
            _AB_TagData = new TagAddress2();
            _AB_TagData.Parse(this.HWTagName);

            if (item.Description.Length == 0)
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
        }

        public Item(string label, string hwTagName) : base(label, hwTagName)
        {
            if (Description.Length == 0)
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
        }

        public Item(string label, string hwTagName, int elements) : base(label, hwTagName, elements)
        {
            if (Description.Length == 0)
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
        }

        /// <summary>
        /// A stream with no HWTagType entry leaves the type at its default rather than failing.
        /// </summary>
        protected Item(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                _hwTagType = (TagType)info.GetValue("HWTagType", _hwTagType.GetType());
            }
            catch
            { }
            // The name is assigned back through the setter, but the setter returns early when the
            // value is unchanged. The explicit Parse below therefore makes sure the address state
            // is rebuilt.
            this.HWTagName = base.HWTagName;
            _AB_TagData.Parse(this.HWTagName);
        }
        #endregion

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        TagType _hwTagType;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        TagAddress2 _AB_TagData = new TagAddress2();
        #region Internal Properties and Methods

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TagAddress2 State
        {
            get { return _AB_TagData; }
        }
        #endregion

        #region Overridden and Public Members

        [DefaultValue("N7:0")]
        [Category("Item Settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the hardware tag name property, required. Indicates the hardware tag name to associate with this Item instance. This field should correspond to a valid tag/register in your hardware device.")]
        public override sealed string HWTagName
        {
            get { return base.HWTagName; }

            // Addresses are stored and parsed in upper case, so "n7:0" and "N7:0" resolve to the
            // same address.
            set
            {
                // An unchanged name skips reparsing. This comparison is case-sensitive and runs
                // before the value is upper-cased.
                if (value == base.HWTagName)
                    return;

                _AB_TagData.Parse(value.ToUpper());
                base.HWTagName = value.ToUpper();
            }
        }

        [DefaultValue(typeof(TagType), "TagType.AUTO")]
        [Category("Item Settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets the hardware tag type property. Indicates the data type for this item on the hardware device. Use 'Empty' for hardware devices that support datatype auto-discovery.")]
        public TagType HWTagType
        {
            get { return _hwTagType; }
        }
        #endregion

        /// <summary>
        /// Packs the ASCII data received from the AB Legacy.NET item's value array. 
        /// </summary>
        /// <param name="asciiBytes">An array of ASCII data bytes.</param>
        public static short[] PackAsciiData(byte[] asciiBytes, Model model)
        {
            // Each 16-bit register holds two characters, so the byte count must be even.
            if ((asciiBytes.Length & 1) == 1)
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.PACKED_ASCII_ODD_LENGTH));
            short[] packedValues = new short[asciiBytes.Length / 2];
            // EnetPLCModel places the first character in the high byte. For example, "AB" (0x41,
            // 0x42) packs to 0x4142. Other models copy the bytes in host memory order, which gives
            // 0x4241 on a little-endian machine.
            if (model == Model.EnetPLCModel)
                for (int i = 0; i < packedValues.Length; i++)
                    packedValues[i] = (short)((asciiBytes[i * 2] << 8 | asciiBytes[i * 2 + 1]));
            else
                Buffer.BlockCopy(asciiBytes, 0, packedValues, 0, asciiBytes.Length);
            return packedValues;
        }

        /// <summary>
        /// Packs the ASCII data received from the AB Legacy.NET item's value array. 
        /// </summary>
        /// <param name="asciiChars">An array of ASCII data characters.</param>
        public static short[] PackAsciiData(char[] asciiChars, Model model)
        {
            // Code page 28591 maps each character to a single byte. Characters it cannot map are
            // encoded as '?'.
            return PackAsciiData(Encoding.GetEncoding(28591).GetBytes(asciiChars), model);
        }

        /// <summary>
        /// Packs the ASCII data received from the AB Legacy.NET item's value array. 
        /// </summary>
        /// <param name="asciiString">An ascii data string.</param>
        public static short[] PackAsciiData(string asciiString, Model model)
        {
            return PackAsciiData(Encoding.GetEncoding(28591).GetBytes(asciiString), model);
        }

        /// <summary>
        /// Unpacks the ASCII data received from the AB Legacy.NET item's value array.
        /// </summary>
        /// <param name="values">An array of packed ASCII short (16 bit signed) values.</param>
        public static string UnpackAsciiData(object[] values, Model model)
        {
            // Each element must convert to a 16-bit value, or Convert.ToInt16 throws. For example,
            // 40000 overflows.
            short[] unpackedValues = Array.ConvertAll<object, short>(values, Convert.ToInt16);            
            byte[] asciiBytes = new Byte[(unpackedValues.Length) * 2];
            // This reverses PackAsciiData. For EnetPLCModel the high byte becomes the first
            // character, so 0x4142 unpacks to "AB".
            if (model == Model.EnetPLCModel)
                for (int i = 0; i < unpackedValues.Length; i++)
                {
                    asciiBytes[i * 2] = (byte)(unpackedValues[i] >> 8);
                    asciiBytes[i * 2 + 1] = (byte)(unpackedValues[i] & 0x00FF);
                }
            else
                Buffer.BlockCopy(unpackedValues, 0, asciiBytes, 0, asciiBytes.Length);
            // Any zero bytes used as padding stay in the returned string.
            return Encoding.GetEncoding(28591).GetString(asciiBytes);
        }

        /// <summary>
        /// PCCC data has no structure layout to map onto a user type.
        /// </summary>
        public override void GetStructuredValues(object o)
        {
            throw new NotSupportedException();
        }

        #region ItemCore implementation

        internal override void LoadValues()
        {
            // This runs only when a refresh is pending, so repeated calls are cheap.
            if (!NeedsRefresh)
                return;

            lock (SyncRoot)
            {
                // The values are reset to placeholder objects with uncertain quality until real
                // data arrives. Each placeholder compares unequal to any incoming value, so the
                // next write reports every element as changed.
                Timestamp = DateTime.Now;
                Quality = Quality.UNCERTAIN;

                values = new object[Elements];
                for (int idx = 0; idx < Elements; idx++)
                    values[idx] = new object();
                NeedsRefresh = false;
            }
        }

        /// <summary>
        /// Returns a Type object that represents the managed data type of this Item.
        /// </summary>
        /// <returns>The managed type that this item will be returned as.</returns>
        public override Type GetValueType()
        {
            // An indirect address is always exposed as Boolean, whatever its file category.
            if (_AB_TagData.IsIndirect)
                return typeof(System.Boolean);
            switch (_AB_TagData.Category)
            {
                case LegacyTagDataType.INT_BD:
                    return typeof(System.Int16);
                case LegacyTagDataType.INT_DC:
                    return typeof(System.Int16);
                case LegacyTagDataType.BINARY:
                    return typeof(System.Boolean);
                case LegacyTagDataType.FLOATING_POINT:
                    return typeof(System.Single);
                case LegacyTagDataType.STATUS:
                    return typeof(System.Int16);
                case LegacyTagDataType.LONG_BD:
                    return typeof(System.Int32);
                case LegacyTagDataType.STR_DA:
                    return typeof(System.String);
                case LegacyTagDataType.TIMER:
                    // A sub-element such as a preset or accumulator is a single 16-bit word.
                    // Without one, the whole structure is returned.
                    if (_AB_TagData.HasSubElement)
                        return typeof(System.Int16);
                    else
                        return typeof(Timer);
                case LegacyTagDataType.COUNTER:
                    if (_AB_TagData.HasSubElement)
                        return typeof(System.Int16);
                    else
                        return typeof(Counter);
                case LegacyTagDataType.CONTROL:
                    if (_AB_TagData.HasSubElement)
                        return typeof(System.Int16);
                    else
                        return typeof(Control);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Returns a Type object that represents the Item's defined value.
        /// </summary>
        /// <returns>The type that this item type will be returned as.</returns>
        internal override Type GetStorageType()
        {
            switch (_AB_TagData.Category)
            {
                case LegacyTagDataType.INT_BD:
                    return typeof(System.Int16);
                case LegacyTagDataType.INT_DC:
                    return typeof(System.Int16);
                case LegacyTagDataType.BINARY:
                    return typeof(System.Boolean);
                case LegacyTagDataType.FLOATING_POINT:
                    return typeof(System.Single);
                case LegacyTagDataType.STATUS:
                    return typeof(System.Int16);
                case LegacyTagDataType.LONG_BD:
                    return typeof(System.Int32);
                case LegacyTagDataType.STR_DA:
                    return typeof(System.String);
                case LegacyTagDataType.TIMER:
                    return typeof(Timer);
                case LegacyTagDataType.COUNTER:
                    return typeof(Counter);
                case LegacyTagDataType.CONTROL:
                    return typeof(Control);
                case LegacyTagDataType.FILE:
                    return typeof(System.String);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Updates an Item's local values by first comparing the arguments to the local values. This method
        /// is called by the AB Legacy.NET driver during the DataAvailable comm link collection events.
        /// </summary>
        /// <param name="values">An array of value's containing data retrieved from the AB hardware.</param>
        internal void WriteValues(object[] values)
        {
            // After disposal, incoming data is dropped silently instead of throwing.
            if (disposed)
                return; // get out here if the instance is being shut down
            if (values == null)
                throw new ArgumentNullException("values", "Array of values must not be null if updating an item's value.");
            // The array length must match Elements exactly. Both a shorter and a longer array are
            // rejected.
            if (values.Length != Elements)
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));
            System.Collections.Generic.List<int> dataChangedIndexList = new System.Collections.Generic.List<int>();
            lock (SyncRoot)
            {
                // When quality was not GOOD, every element is reported as changed, so listeners
                // are told once quality recovers.
                if (this.Quality != EvtaVel.Quality.GOOD)
                {
                    // set all values as changed
                    for (int idx = 0; idx < Elements; idx++)
                        dataChangedIndexList.Add(idx);
                }
                else
                {
                    for (int i = 0; i < Elements; i++)
                        if (!this.values[i].Equals(values[i]))
                            dataChangedIndexList.Add(i);
                }

                // The existing array is reused when its length matches, so references held to it
                // see the new values.
                if (this.values.Length == Elements)
                    Array.Copy(values, this.values, Elements);
                else
                    this.values = values;

                // This is called inside the lock, so the change list and the values stay
                // consistent for observers.
                this.MarkGood(dataChangedIndexList);
            }
        }

        /// <summary>
        /// Updates an Item's local values. This method should be called by the AB Legacy.NET driver during the DataAvailable comm link collection events.
        /// </summary>
        /// <param name="values">An array of value's containing data retrieved from the AB hardware.</param>
        internal void SetSimulatedValues(object[] values)
        {
            if (disposed)
                return; // get out here if the instance is being shut down
            if (values == null)
                throw new ArgumentNullException("values", "Attempted to use a method that requires a non-null array of values to perform its task.");
            if (values.Length != Elements)
                throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

            // The change list from the previous simulated update is cleared before this one is
            // recorded.
            SimDataChangedIndexList.Clear();
            // This must run before comparing values, so that the stored array exists with Elements
            // entries when a refresh is pending.
            LoadValues(); // Take care of any quality_changed events now

            lock (SyncRoot)
            {
                for (int i = 0; i < Elements; i++)
                {
                    if (values[i] == null)
                        values[i] = this.values[i];
                    if (this.Quality != EvtaVel.Quality.GOOD || !this.values[i].Equals(values[i]))
                        SimDataChangedIndexList.Add(i);
                }
                if (this.values.Length == Elements)
                    Array.Copy(values, this.values, Elements);
                else
                    this.values = values;
            }
        }
        #endregion

        #region ISerializable implementation

        /// <summary>
        /// The key names must match what the serialization constructors read back. HWTagType is
        /// read back with a fallback, so streams that lack it still load.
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
            info.AddValue("HWTagType", _hwTagType);
        }
        #endregion
    }
}
