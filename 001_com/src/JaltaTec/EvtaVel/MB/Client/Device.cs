/*
 * Defines a Modbus client device that adds Modbus settings to the library's generic device: read
 * and write block limits, retry count, word-swap flags, the coil and register write function
 * codes, the register addressing type and the processor model. Each setting lives in a private
 * field behind a property, and range checks apply only when values go through the setters.
 * GetObjectData writes most of these fields plus the non-null groups under numbered keys, and the
 * serialization constructor reads them back in the same key scheme. The node address is parsed
 * from RoutePath each time it is read. SimRead and SimWrite produce simulated item values, and
 * SimRead acts only when the runtime type is exactly Device.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

using JaltaTec.EvtaVel;

namespace JaltaTec.EvtaVel.MB.Client
{

    /// <summary>
    /// Device class.
    /// </summary>
    [Serializable()]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public class Device : EvtaVel.Device
    {

        /// <summary>
        /// The maximum read block size in bytes. Modbus spec is 250 bytes maximum.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _maxDataBytesRead = 250;
        /// <summary>
        /// The maximum write block size in bytes. Modbus spec is 246 bytes maximum.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _maxDataBytesWrite = 246;

        /// <summary>
        /// The number of transaction retries attempted. Zero indicates, try connect once, no retries. Default is (0)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _retries = 0;

        /// <summary>
        /// Marked NonSerialized, so a deserialized instance always starts with this flag false;
        /// Dispose sets it so its body runs once.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _disposed;

        /// <summary>
        /// Stored, exposed and serialized here; nothing else in this class reads it, so applying
        /// the swap is left to other code.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _wordSwapLong;

        /// <summary>
        /// Same handling as the long flag: defaults to false, stored, exposed through its property,
        /// and written by GetObjectData under its own key.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _wordSwapFloat;

        /// <summary>
        /// Has no initializer, so it holds the enum's zero value until the setter or the
        /// serialization constructor assigns it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Model _model;

        ///<summary>
        /// Address type reflects the register addressing method in use by the target Modbus device. Common are 
        ///    MODICON_FIVE_DIGIT (xxxxx), MODICON_SIX_DIGIT (xxxxxx), ZERO_BASED (0000-FFFF), and ONE_BASED (0001-FFFF).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AddressType _addressType = AddressType.ONE_BASED;


        /// <summary>
        /// Modbus function to use for write coil and write coils operations. Some vendors support one or the other, few support both. Default is FNC15.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WriteCoilFunction _writeCoilFunction = WriteCoilFunction.FC15;
        /// <summary>
        /// Modbus function to use for write holding register and write holding registers operations. Some vendors support one or the other, few support both. Default is FNC16.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WriteRegisterFunction _writeRegisterFunction = WriteRegisterFunction.FC16;



        /// <summary>
        /// Default constructor.
        /// </summary>
        public Device()
        {
            // Assigned through the sealed RoutePath override, so this placeholder text describes
            // the expected "address[:port],node" shape until a caller replaces it.
            RoutePath = "IP Address[:port],node address";
            // Only fills Description when it is still empty, so a description already set by the
            // base constructor is kept.
            if (this.Description.Length == 0)
            {
                // Strips the namespace prefix from the full type name; for this class
                // "JaltaTec.EvtaVel.MB.Client.Device" becomes "Device", and a subclass in the same
                // namespace gets its own short name.
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.".Length);
            }
        }

        /// <summary>
        /// An overridden constructor that takes routePath.
        /// </summary>
        /// <param name="routePath"></param>
        public Device(string routePath)
            : this()
        {
            // The chained this() call has already stored the placeholder, so this replaces it; the
            // setter skips the base call when the value is unchanged.
            this.RoutePath = routePath;
        }

        /// <summary>
        /// An overridden constructor that takes routePath and timeout values.
        /// </summary>
        /// <param name="routePath"></param>
        /// <param name="timeoutConnect"></param>
        /// <param name="timeoutTransaction"></param>
        public Device(string routePath, Int32 timeoutConnect, Int32 timeoutTransaction)
            : this(routePath)
        {
            // Timeouts are assigned after the route path and go straight to the base properties,
            // with no range checks in this class.
            this.TimeoutConnect = timeoutConnect;
            this.TimeoutTransaction = timeoutTransaction;
        }


        /// <summary>
        /// Serialization for remote device usage.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Device(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must match the count written by GetObjectData, which counts only the non-null
            // groups it stores.
            Int32 groupCount = info.GetInt32("_groupCount");

            // Reads keys "_group0" through "_group{count-1}"; GetValue throws
            // SerializationException if any of these keys is absent, which would abort
            // deserialization.
            for (Int32 x = 0; x < groupCount; ++x)
            {
                // Each group is rebuilt by its own serialization constructor, which in turn reads
                // its items under "_item" keys.
                Group g = (Group)info.GetValue("_group" + x.ToString(), typeof(Group));
                // Groups returns the base collection, so restored groups are appended in their
                // stored order.
                Groups.Add(g);
            }


            // device-level items
            try
            {
                // The reads in this block run in sequence inside one try, so the first missing or
                // mismatched key stops the rest silently and every later field keeps its
                // initializer value. _writeRegisterFunction is neither read here nor written by
                // GetObjectData, so after a round trip it holds FC16.
                _addressType = (AddressType)info.GetValue("_addressType", _addressType.GetType());
                // _model is an enum field and so never null; GetType on its current value supplies
                // the enum type that GetValue converts to.
                _model = (Model)info.GetValue("_model", _model.GetType());
                _writeCoilFunction = (WriteCoilFunction)info.GetValue("_writeCoilFunction", _writeCoilFunction.GetType());

                // The swap flags are restored only when the address type, model and coil function
                // keys before them were found.
                _wordSwapLong = (bool)info.GetBoolean("_wordSwapLong");
                _wordSwapFloat = (bool)info.GetBoolean("_wordSwapFloat");

                // Restored straight into the fields, so the 1..250 and 1..246 checks in the
                // property setters are not applied to stored data.
                _maxDataBytesRead = (Int32)info.GetInt32("_maxDataBytesRead");
                _maxDataBytesWrite = (Int32)info.GetInt32("_maxDataBytesWrite");
            }
            catch
            {
            }

            // remote items
            try
            {
                // Kept in its own try so data written without a "_retries" key still loads all the
                // device-level settings above.
                _retries = (Int32)info.GetInt32("_retries");
            }
            catch
            {
                // A missing key falls back to zero, matching the field's initializer; a stored
                // value is taken as is, without the 0..10 check.
                _retries = 0;
            }
        }


        /// <summary>
        /// Gets or sets the number of transaction retries attempted. Zero indicates, try connect once, no retries. Minimum 0, Maximum 10.
        /// </summary>
        [DefaultValue(0)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the number of transaction retries before a failure is reported.")]
        public Int32 Retries
        {

            get
            {
                return _retries;
            }
            set
            {
                // Accepted range is 0 to 10 inclusive: -1 throws, 0 and 10 are stored, 11 throws;
                // the field is left unchanged when an exception is thrown.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Retries", value, "Out of range. Must be greater than or equal to zero");
                }
                else if (value > 10)
                {
                    throw new ArgumentOutOfRangeException("Retries", value, "Out of range. Must be 10 or less");
                }
                _retries = value;
            }
        }
        ///// <summary>
        ///// Indicates whether or not to swap words on long integers. If true, reverse each long's word order. Default false.
        ///// </summary>
        [DefaultValue(false)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Indicates whether or not to swap words on long integers. If true, words are swapped.")]
        public bool WordSwapLong
        {
            get
            {
                return _wordSwapLong;
            }
            set
            {
                // No validation, so any bool is stored and is then persisted by GetObjectData.
                _wordSwapLong = value;
            }
        }
        ///// <summary>
        ///// Indicates whether or not to swap words on floating points. If true, reverse each float's word order. Default false.
        ///// </summary>
        [DefaultValue(false)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Indicates whether or not to swap words on on floating points. If true, words are swapped.")]
        public bool WordSwapFloat
        {
            get
            {
                return _wordSwapFloat;
            }
            set
            {
                // No validation, so any bool is stored and is then persisted by GetObjectData.
                _wordSwapFloat = value;
            }
        }


        /// <summary>
        /// Modbus function to use for write coil and write coils operations. Some vendors support one or the other, few support both. Default is FNC15.
        /// </summary>
        [DefaultValue(WriteCoilFunction.FC15)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the Modbus function to use for writing coils on this device. If your device supports Modbus function 15, use FNC15. Most devices support both functions for writing coils; some devices may only support one or the other. Default is FNC15.")]
        public WriteCoilFunction WriteCoilFunction
        {

            get
            {
                return _writeCoilFunction;
            }
            set
            {
                // Any enum value is stored, including values cast from integers that name no
                // member.
                _writeCoilFunction = value;
            }
        }

        /// <summary>
        /// Modbus function to use for write register operations. Some vendors support one or the other, few support both. Default is FNC16.
        /// </summary>
        [DefaultValue(WriteRegisterFunction.FC16)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the Modbus function to use for writing registers on this device. If your device supports Modbus function 16, use FNC16. Most devices support both functions for writing registers; some devices may only support one or the other. Default is FNC16.")]
        public WriteRegisterFunction WriteRegisterFunction
        {

            get
            {
                return _writeRegisterFunction;
            }
            set
            {
                // This setting is not written by GetObjectData, so a deserialized device always
                // starts with the FC16 initializer.
                _writeRegisterFunction = value;
            }
        }

        /// <summary>
        /// Maximum number of data bytes requested via reads. Default is 250. Modbus spec is 250 bytes. Some slave devices do not support the Modbus maximum.
        /// </summary>
        [DefaultValue(250)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the maximum number of data bytes for read transactions. Default is 250. Modbus protocol supports 250 maximum. Some slave devices do not support the Modbus maximum, consult your slave device's documentation to determine maximum supported read block size.")]
        public Int32 MaxDataBytesRead
        {

            get
            {
                return _maxDataBytesRead;
            }
            set
            {
                // Accepted range is 1 to 250 inclusive: 0 throws, 250 is stored, 251 throws; the
                // exception's parameter name is "maxDataBytesRead".
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("maxDataBytesRead", value, "Out of range. Must be 1 or greater");
                }
                else if (value > 250)
                {
                    throw new ArgumentOutOfRangeException("maxDataBytesRead", value, "Out of range. Must be 250 or less");
                }
                // Reached only for values that passed both bounds checks.
                _maxDataBytesRead = value;
            }
        }
        /// <summary>
        /// Maximum number of data bytes requested via writes. Default is 246. Modbus spec is 246 bytes. Some slave devices do not support the Modbus maximum.
        /// </summary>
        [DefaultValue(246)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the maximum number of data bytes for write transactions. Default is 246. Modbus protocol supports 246 maximum. Some slave devices do not support the Modbus maximum, consult your slave device's documentation to determine maximum supported write block size.")]
        public Int32 MaxDataBytesWrite
        {

            get
            {
                return _maxDataBytesWrite;
            }
            set
            {
                // Accepted range is 1 to 246 inclusive: 0 throws, 246 is stored, 247 throws; the
                // write limit is four below the read limit.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("maxDataBytesWrite", value, "Out of range. Must be 1 or greater");
                }
                else if (value > 246)
                {
                    throw new ArgumentOutOfRangeException("maxDataBytesWrite", value, "Out of range. Must be 246 or less");
                }
                // Reached only for values that passed both bounds checks.
                _maxDataBytesWrite = value;
            }
        }

        /// <summary>
        /// Gets or sets the register addressing method in use by the target Modbus device.
        /// </summary>
        [DefaultValue(AddressType.ONE_BASED)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the register addressing system implemented by the device. Refer to hardware device memeory map to determine addressing system. Choices are MODICON_5_DIGIT (1, 1xxxx, 3xxxx, 4xxxx), MODICON_6_DIGIT (x, 1xxxxx, 3xxxxx, 4xxxxx), zero-based, or one-based.")]
        public AddressType AddressType
        {

            get
            {
                return _addressType;
            }
            set
            {
                // No range check, so any AddressType value is stored and later serialized as is.
                _addressType = value;
            }
        }

        /// <summary>
        /// Gets or sets the node address or routing path information that must be supplied to address the target device. For direct serial connection, specify Modbus node address. For TCP/UDP connections, format is &lt;IP address&gt;[:IP port][,Modbus node address]
        /// </summary>
        [DefaultValue("<IP endpoint and/or Modbus node address>")]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the node address or routing path information that must be supplied to address the target device. For direct serial connection, specify Modbus node address. For TCP/UDP connections, format is <IP address>[:IP port][,Modbus node address]")]
        public override sealed string RoutePath
        {

            get
            {
                return base.RoutePath;
            }
            set
            {
                // Comparing first means an unchanged value never reaches the base setter, so
                // whatever that setter does runs only on a real change.
                if (base.RoutePath != value)
                {
                    // The override is sealed, so subclasses cannot replace this
                    // compare-then-assign logic.
                    base.RoutePath = value;
                }
            }
        }

        /// <summary>
        /// Gets the collection of Modbus Groups configured for this device. Used to configure the desired Items are to be read and the proper update rate for each Item.
        /// </summary>
        [Category("Device Collections")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        [Description("Gets the group collection for this device.")]
        public override GroupCollection Groups => base.Groups;

        /// <summary>
        /// Gets or sets processor model represented by this device.
        /// </summary>
        [DefaultValue(Model.Modbus)]
        [Category("Device Settings")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the processor model represented by this device.")]
        public Model Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Stored without checks; GetObjectData writes it and the serialization constructor
                // reads it back.
                _model = value;
            }
        }


        /// <summary>
        /// Returns the Modbus node address from the route path, or 1 when none is given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Byte NodeAddress
        {

            get
            {
                // Splits on commas and recomputes on every read, so changes to RoutePath take
                // effect at once. For "host:502,5" the tokens are "host:502" and "5".
                string[] tokens = RoutePath.Split(new char[] { ',' });
                if (tokens.Length > 1)
                {
                    // Convert.ToByte parses decimal text, so "5" gives 5, "300" throws
                    // OverflowException and non-numeric text throws FormatException. Only the
                    // second token is used, so "host,5,7" still yields 5.
                    return Convert.ToByte(tokens[1]);
                }

                // A route path with no comma yields node 1 rather than parsing the address part.
                return 1;
            }
        }
        /// <summary>
        /// Returns the Modbus node address from the route path, or the whole route path read as the node address when no comma is present.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Byte NodeAddressFallback
        {

            get
            {
                // When there is no comma the whole route path is parsed, so a bare "7" used for a
                // serial node gives 7, while "host:502" throws FormatException.
                string[] tokens = RoutePath.Split(new char[] { ',' });
                return Convert.ToByte(tokens.Length > 1 ? tokens[1] : tokens[0]);
            }
        }

        #region SIM
        #region SIM read write code
        /// <summary>
        /// Simulates reads.
        /// Sine: creates a sine wave pattern.
        /// Ramp: increments the current values.
        /// Random: Generates random values.
        /// </summary>
        protected internal override void SimRead(System.Collections.Generic.IList<EvtaVel.Item> items, System.Collections.Generic.IList<Result> results)
        {
            // Indexes results in step with items; it is advanced once per item when that item's
            // result is cleared, before any simulation runs.
            Int32 x = 0;

            // The exact type check means a subclass that inherits this method without overriding
            // it gets no simulated values and no result updates.
            if (GetType() == typeof(Device))
            {
                foreach (Item i in items)
                {
                    // Reloads first so that Values holds current data; the toggle and ramp
                    // branches read Values[j] and cast it to the expected type.
                    if (i.NeedsRefresh)
                    {
                        i.LoadValues();
                    }

                    // set op result as good
                    results[x++].ClearEvArgs();

                    // Sized to the item's element count; a tag or data type without a matching
                    // case leaves nulls here, and for USER the array is never used.
                    Object[] values = new Object[i.Elements];

                    // perform simulation type
                    switch (i.SimType)
                    {
                        case SimulationType.USER:
                            // For USER items only the element indexes changed by user input are
                            // marked good, and the list is cleared so the next read does not mark
                            // them again.
                            if (i.SimDataChangedIndexList.Count > 0)
                            {
                                i.MarkGood(i.SimDataChangedIndexList);
                                i.SimDataChangedIndexList.Clear();
                            }
                            break;
                        case SimulationType.SINE:
                            // A single timestamp is taken per item; the formula below does not use
                            // j, so every element of the item gets the same value.
                            DateTime tempDateTime = DateTime.Now;

                            switch (i.HWTagType)
                            {
                                case TagType.COIL:
                                case TagType.DISCRETE_INPUT:
                                    for (Int32 j = 0; j < i.Elements; ++j)
                                    {
                                        // Coils and discrete inputs flip on each read, true to
                                        // false and back, so they also act as a square wave.
                                        values[j] = !(bool)i.Values[j];
                                    }
                                    // update item
                                    i.SetSimValues(values);
                                    break;
                                case TagType.INPUT_REGISTER:
                                case TagType.HOLDING_REGISTER:
                                case TagType.FILE_RECORD:
                                    switch (i.HWDataType)
                                    {
                                        case DataType.Int16:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Amplitude and offset are both 16383, so the result
                                                // lies between 0 (sine -1) and 32766 (sine 1), which
                                                // fits an Int16; Convert rounds to the nearest
                                                // integer.
                                                values[j] = Convert.ToInt16((16383 * Math.Sin(Math.PI * Convert.ToDouble(tempDateTime.Ticks) / 10) + 16383));
                                            }
                                            break;
                                        case DataType.UInt16:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Amplitude and offset 32767 give a range of 0 to
                                                // 65534, inside UInt16.
                                                values[j] = Convert.ToUInt16((32767 * Math.Sin(Math.PI * Convert.ToDouble(tempDateTime.Ticks) / 10) + 32767));
                                            }
                                            break;
                                        case DataType.Int32:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Amplitude and offset 1073741823 give a range of 0
                                                // to 2147483646, inside Int32.
                                                values[j] = Convert.ToInt32((1073741823 * Math.Sin(Math.PI * Convert.ToDouble(tempDateTime.Ticks) / 10) + 1073741823));
                                            }
                                            break;
                                        case DataType.UInt32:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Amplitude and offset 2147483647 give a range of 0
                                                // to 4294967294, inside UInt32.
                                                values[j] = Convert.ToUInt32((2147483647 * Math.Sin(Math.PI * Convert.ToDouble(tempDateTime.Ticks) / 10) + 2147483647));
                                            }
                                            break;
                                        case DataType.Single:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Computed in double with half of float.MaxValue as
                                                // amplitude and offset, so the result stays between
                                                // 0 and float.MaxValue.
                                                values[j] = Convert.ToSingle(((float.MaxValue / 2) * Math.Sin(Math.PI * Convert.ToDouble(tempDateTime.Ticks) / 10) + (float.MaxValue / 2)));
                                            }
                                            break;
                                        case DataType.String:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Produces a number between 0 and 100 as text of a
                                                // double, formatted with the current culture, so it
                                                // may carry a fractional part.
                                                values[j] = Convert.ToString((50 * Math.Sin(Math.PI * Convert.ToDouble(tempDateTime.Ticks) / 10) + 50));
                                            }
                                            break;
                                    }

                                    // update item
                                    i.SetSimValues(values);
                                    // Tag types without a case here fall through without calling
                                    // SetSimValues, so their values stay as loaded.
                                    break;
                            }
                            break;
                        case SimulationType.RAMP:
                            switch (i.HWTagType)
                            {
                                case TagType.COIL:
                                case TagType.DISCRETE_INPUT:
                                    for (Int32 j = 0; j < i.Elements; ++j)
                                    {
                                        values[j] = !(bool)i.Values[j];
                                    }
                                    // update item
                                    i.SetSimValues(values);
                                    break;
                                case TagType.INPUT_REGISTER:
                                case TagType.HOLDING_REGISTER:
                                case TagType.FILE_RECORD:
                                    switch (i.HWDataType)
                                    {
                                        case DataType.Int16:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // The Int16 value is promoted to int before adding,
                                                // so it cannot overflow here; the remainder wraps
                                                // 32766 + 1 = 32767 to 0, giving a count of
                                                // 0..32766.
                                                values[j] = (Int16)(((Int16)i.Values[j] + 1) % Int16.MaxValue);
                                            }
                                            break;
                                        case DataType.UInt16:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Counts up by one and wraps 65534 + 1 = 65535 to 0,
                                                // giving 0..65534.
                                                values[j] = (UInt16)(((UInt16)i.Values[j] + 1) % UInt16.MaxValue);
                                            }
                                            break;
                                        case DataType.Int32:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Counts up by one and wraps 2147483646 + 1 =
                                                // 2147483647 to 0.
                                                values[j] = ((Int32)i.Values[j] + 1) % Int32.MaxValue;
                                            }
                                            break;
                                        case DataType.UInt32:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Counts up by one and wraps 4294967294 + 1 =
                                                // 4294967295 to 0.
                                                values[j] = ((UInt32)i.Values[j] + 1) % UInt32.MaxValue;
                                            }
                                            break;
                                        case DataType.Single:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Adds one per read, for example 2.5 becomes 3.5;
                                                // the remainder by Single.MaxValue leaves ordinary
                                                // values unchanged.
                                                values[j] = ((Single)i.Values[j] + 1) % Single.MaxValue;
                                            }
                                            break;
                                        case DataType.String:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Needs integer text: "41" becomes "42", while text
                                                // with a fractional part, such as that written by
                                                // the SINE branch, makes Int32.Parse throw
                                                // FormatException.
                                                values[j] = (Int32.Parse((String)i.Values[j]) + 1).ToString();
                                            }
                                            break;
                                    }

                                    // update item
                                    i.SetSimValues(values);
                                    break;
                            }
                            break;
                        case SimulationType.RANDOM:
                            // A fresh generator is created for each item on each read.
                            var rand = new Random();
                            switch (i.HWTagType)
                            {
                                case TagType.COIL:
                                case TagType.DISCRETE_INPUT:
                                    for (Int32 j = 0; j < i.Elements; ++j)
                                    {
                                        // Next(2) returns 0 or 1, so each element is true on about
                                        // half of the reads.
                                        Boolean iv = (rand.Next(2) == 1);
                                        values[j] = (iv);
                                    }
                                    // update item
                                    i.SetSimValues(values);
                                    break;
                                case TagType.INPUT_REGISTER:
                                case TagType.HOLDING_REGISTER:
                                case TagType.FILE_RECORD:
                                    switch (i.HWDataType)
                                    {
                                        case DataType.Int16:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Next(n) returns 0 to n-1, so values range from 0
                                                // to 32766.
                                                values[j] = (Int16)(rand.Next(Int16.MaxValue));
                                            }
                                            break;
                                        case DataType.UInt16:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Also capped at Int16.MaxValue, so unsigned 16-bit
                                                // items get 0 to 32766, not the full UInt16 range.
                                                values[j] = (UInt16)(rand.Next(Int16.MaxValue));
                                            }
                                            break;
                                        case DataType.Int32:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Values range from 0 to 2147483646.
                                                values[j] = (Int32)(rand.Next(Int32.MaxValue));
                                            }
                                            break;
                                        case DataType.UInt32:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // Also capped at Int32.MaxValue, so unsigned 32-bit
                                                // items get 0 to 2147483646.
                                                values[j] = (UInt32)(rand.Next(Int32.MaxValue));
                                            }
                                            break;
                                        case DataType.Single:
                                            for (Int32 j = 0; j < i.Elements; ++j)
                                            {
                                                // NextDouble returns a value from 0 up to but not
                                                // including 1, so simulated floats stay in that
                                                // interval.
                                                values[j] = (Single)(rand.NextDouble());
                                            }
                                            break;
                                    }

                                    // update item
                                    i.SetSimValues(values);
                                    break;
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Simulates writes.
        /// </summary>
        protected internal override void SimWrite(System.Collections.Generic.IList<EvtaVel.Item> items, Object[] values, System.Collections.Generic.IList<Result> results)
        {
            // Indexes both the values array and results in step with items, so values[x] must be
            // the payload for the x-th item.
            Int32 x = 0;
            // Failures are collected rather than thrown at once, so every item in the batch is
            // processed before a single exception is raised.
            bool allWriteReqSimSuccess = true;

            foreach (Item i in items)
            {
                if (i.NeedsRefresh)
                {
                    i.LoadValues();
                }

                // The payload is either one value or an object[] holding one entry per element.
                Object tempValues = values[x];

                // Writes are accepted only for items with no simulation type; simulated items get
                // an error instead of a write.
                if (i.SimType != SimulationType.NONE)
                {
                    // set op result to indicate error
                    ItemEventArgs e1 = new ItemEventArgs(ItemEventArgs.ErrorCodes.WRITE_SIMTYPE_NOT_SUPPORTED);
                    // The error is raised on the item through the WriteItemDataChanged handler and
                    // is also stored in the matching result.
                    i.RaiseError(e1, WriteItemDataChanged);
                    // The index is advanced here because continue skips the increment at the
                    // bottom of the loop.
                    results[x++].SetEvArgs(e1);

                    allWriteReqSimSuccess = false;
                    continue;
                }

                // Sized to the element count; a scalar payload fills index 0 only, and tag types
                // without a case here, such as input registers, pass an array of nulls to
                // WriteSimValues.
                Object[] newValues = new Object[i.Elements];
                switch (i.HWTagType)
                {
                    case TagType.COIL:
                        {
                            // The array branch needs an object[] with at least Elements entries; a
                            // shorter array throws IndexOutOfRangeException.
                            if (tempValues.GetType().IsArray)
                            {
                                for (int j = 0; j < i.Elements; ++j)
                                {
                                    // Convert.ToBoolean maps 0 to false, any other number to true,
                                    // and parses "True" and "False" text.
                                    newValues[j] = Convert.ToBoolean(((System.Object[])tempValues)[j]);
                                }
                            }
                            else
                            {
                                newValues[0] = Convert.ToBoolean(tempValues);
                            }
                        }
                        break;
                    case TagType.HOLDING_REGISTER:
                    case TagType.FILE_RECORD:
                        switch (i.HWDataType)
                        {
                            case DataType.Int16:
                                {
                                    if (tempValues.GetType().IsArray)
                                    {
                                        for (int j = 0; j < i.Elements; ++j)
                                        {
                                            // Convert.ToInt16 rounds fractional input and throws
                                            // OverflowException outside -32768..32767, for example
                                            // 40000.
                                            newValues[j] = Convert.ToInt16(((System.Object[])tempValues)[j]);
                                        }
                                    }
                                    else
                                    {
                                        newValues[0] = Convert.ToInt16(tempValues);
                                    }
                                }
                                break;
                            case DataType.UInt16:
                                {
                                    if (tempValues.GetType().IsArray)
                                    {
                                        for (int j = 0; j < i.Elements; ++j)
                                        {
                                            // Negative input or values above 65535 throw
                                            // OverflowException.
                                            newValues[j] = Convert.ToUInt16(((System.Object[])tempValues)[j]);
                                        }
                                    }
                                    else
                                    {
                                        newValues[0] = Convert.ToUInt16(tempValues);
                                    }
                                }
                                break;
                            case DataType.Int32:
                                {
                                    if (tempValues.GetType().IsArray)
                                    {
                                        for (int j = 0; j < i.Elements; ++j)
                                        {
                                            // Values outside the Int32 range throw
                                            // OverflowException; fractional input is rounded.
                                            newValues[j] = Convert.ToInt32(((System.Object[])tempValues)[j]);
                                        }
                                    }
                                    else
                                    {
                                        newValues[0] = Convert.ToInt32(tempValues);
                                    }
                                }
                                break;
                            case DataType.UInt32:
                                {
                                    if (tempValues.GetType().IsArray)
                                    {
                                        for (int j = 0; j < i.Elements; ++j)
                                        {
                                            // Negative input or values above 4294967295 throw
                                            // OverflowException.
                                            newValues[j] = Convert.ToUInt32(((System.Object[])tempValues)[j]);
                                        }
                                    }
                                    else
                                    {
                                        newValues[0] = Convert.ToUInt32(tempValues);
                                    }
                                }
                                break;
                            case DataType.Single:
                                {
                                    if (tempValues.GetType().IsArray)
                                    {
                                        for (int j = 0; j < i.Elements; ++j)
                                        {
                                            // Numbers and numeric strings are converted to float;
                                            // non-numeric text throws FormatException.
                                            newValues[j] = Convert.ToSingle(((System.Object[])tempValues)[j]);
                                        }
                                    }
                                    else
                                    {
                                        newValues[0] = Convert.ToSingle(tempValues);
                                    }
                                }
                                break;
                            case DataType.String:
                                {
                                    if (tempValues.GetType().IsArray)
                                    {
                                        for (int j = 0; j < i.Elements; ++j)
                                        {
                                            // Each element is converted to its text form, using
                                            // the current culture for numbers.
                                            newValues[j] = Convert.ToString(((System.Object[])tempValues)[j]);
                                        }
                                    }
                                    else
                                    {
                                        newValues[0] = Convert.ToString(tempValues);
                                    }
                                }
                                break;
                        }
                        break;

                }

                // update item
                i.WriteSimValues(newValues);
                // Advanced only on the success path, which keeps values, results and items
                // aligned.
                x++;
            }

            // Thrown after the loop, so every item that passed the check has already been written;
            // the per-item results give the detail for the items that failed.
            if (allWriteReqSimSuccess == false)
            {
                throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
            }
        }

        #endregion



        /// <summary>
        /// Serializes this object for persistence.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base-class fields are written here directly under their field names along with this
            // class's own settings.
            info.AddValue("_simulate", _simulate);
            info.AddValue("_description", _description);
            info.AddValue("_label", _label);
            info.AddValue("_routePath", _routePath);
            info.AddValue("_timeoutConnect", _timeoutConnect);
            info.AddValue("_timeoutTransaction", _timeoutTransaction);
            info.AddValue("_tag", _tag);

            // serialize group items
            Int32 x = 0;

            // Null groups are skipped and the key index advances only for stored groups, so [A,
            // null, B] is written as "_group0"=A and "_group1"=B with a count of 2.
            foreach (Group g in _groupList)
            {
                if (g != null)
                {
                    info.AddValue("_group" + x.ToString(), g, typeof(Group));
                    x++;
                }
            }
            // Written after the loop, so it matches the "_group" keys, which skip null groups.
            info.AddValue("_groupCount", x);


            // Enum fields are stored with their runtime enum type, which the constructor reads
            // back through GetType on its current field value.
            info.AddValue("_addressType", _addressType, _addressType.GetType());

            info.AddValue("_model", _model, _model.GetType());

            info.AddValue("_writeCoilFunction", _writeCoilFunction, _writeCoilFunction.GetType());


            // The two swap flags are stored as bool and read back with GetBoolean.
            info.AddValue("_wordSwapLong", _wordSwapLong, typeof(bool));

            info.AddValue("_wordSwapFloat", _wordSwapFloat, typeof(bool));

            // Stored as plain Int32 values; the constructor restores them without the setter range
            // checks.
            info.AddValue("_maxDataBytesRead", _maxDataBytesRead);
            info.AddValue("_maxDataBytesWrite", _maxDataBytesWrite);


            // Written last; the constructor reads it in its own try, so data without this key
            // still loads and retries fall back to zero.
            info.AddValue("_retries", _retries, typeof(Int32));
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Public: Performs application-defined tasks associated with 
        /// freeing, releasing, or resetting unmanaged resources.
        /// </summary>
#pragma warning disable CA1063 // Implement IDisposable Correctly
        protected override void Dispose(bool disposing)
#pragma warning restore CA1063 // Implement IDisposable Correctly
        {
            // The guard makes repeated Dispose calls do nothing after the first one.
            if (!_disposed)
            {
                // Set before the base call, so a nested Dispose triggered from the base does not
                // run this body again.
                _disposed = true;

                // This class has nothing of its own to release; the finally block is what ensures
                // the base class still runs its cleanup.
                try
                {
                    ;
                }
                finally
                {
                    // Forwards the disposing flag so the base class can tell explicit disposal
                    // apart from finalization.
                    base.Dispose(disposing);
                }
            }
        }
        #endregion

    }
}
