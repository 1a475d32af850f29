/*
 * Models a networked controller as a device with a routing path, a processor model and a group
 * collection, and simulates reads and writes on its items. SimRead walks the items and a parallel
 * results list in step. It fills each item's values according to the item's simulation type and
 * records per-item errors, then throws one device-level exception at the end. SimWrite walks
 * items, the caller's values and the results with one shared index, converting each value to the
 * item's tag type. GetObjectData and the serialization constructor must agree on the keys, the
 * group numbering and the count written after the groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Diagnostics;
using JaltaTec.EvtaVel;

namespace JaltaTec.EvtaVel.AB.Logix
{
    /// <summary>
    /// The Device class represents a PLC CPU connected to an Ethernet module or in-chassis through a network. This class supports ControlLogix, CompactLogix, FlexLogix, and SoftLogix processors as well as MicroLogix processors.
    /// </summary>
    [Serializable()]
    public class Device : JaltaTec.EvtaVel.Device, IDisposable, ISerializable
    {
        /// <summary>
        /// Holds the processor model; the constructors without a model argument leave it at the
        /// enum's default value, and it is written and read under the "Model" key.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Model m_model;

        /// <summary>
        /// Excluded from serialized data and not written by GetObjectData; a freshly constructed
        /// device starts with it set to true.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_initialized = true;

        /// <summary>
        /// Reset to zero by the RoutePath setter whenever the path actually changes; nothing in
        /// this class increments it.
        /// </summary>
        private byte m_routeRevision;

        /// <summary>
        /// Creates a new instance of the Device class.
        /// </summary>
        public Device() : base()
        {
            // Fills an empty description with the runtime type name minus the namespace prefix, so
            // "JaltaTec.EvtaVel.AB.Logix.Device" becomes "Device"; a description that is already
            // non-empty is kept.
            if (Description.Length == 0) { this.Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Logix.".Length); }
            // Assigns the default path through the overridden setter, which also zeroes
            // RouteRevision; the value matches the DefaultValue attribute on RoutePath.
            RoutePath = "192.168.0.18,1,0";
        }

        /// <summary>
        /// Creates a new instance of the Device class.
        /// </summary>
        /// <param name="routePath">The PLC's path as a string. This string supports IP addresses for Ethernet enabled PLCs and DH+ communication networks.</param>
        public Device(string routePath) : this()
        {
            // Runs after the parameterless constructor has set the default path, so this
            // assignment replaces it and again leaves RouteRevision at zero.
            this.RoutePath = routePath;
        }

        /// <summary>
        /// Creates a new instance of the Device class.
        /// </summary>
        /// <param name="routePath">The PLC's path as a string. This string supports IP addresses for Ethernet enabled PLCs and DH+ communication networks.</param>
        /// <param name="model">The model of the PLC represented by this instance of Device.</param>
        public Device(string routePath, Model model) : this(routePath)
        {
            // Assigned after the chained constructors, so the route path is already in place when
            // the model is set.
            this.Model = model;
        }

        /// <summary>
        /// Creates a new instance of the Device class.
        /// </summary>
        /// <param name="routePath">The PLC's path as a string. This string supports IP addresses for Ethernet enabled PLCs and DH+ communication networks.</param>
        /// <param name="timeoutConnect">The connection establishment timeout value in seconds. If the TCP connection is not established within this time period, the connection process will timeout.</param>
        /// <param name="timeoutTransaction">The transaction timeout value in milliseconds for all protocols.</param>
        public Device(string routePath, int timeoutConnect, int timeoutTransaction) : this(routePath)
        {
            // Set after the chained constructor has applied the route path; the connect timeout is
            // in seconds while the transaction timeout is in milliseconds.
            this.TimeoutConnect = timeoutConnect;
            this.TimeoutTransaction = timeoutTransaction;
        }

        /// <summary>
        /// Creates a new instance of the Device class.
        /// </summary>
        /// <param name="routePath">The PLC's path as a string. This string supports IP addresses for Ethernet enabled PLCs and DH+ communication networks.</param>
        /// <param name="model">The model of the PLC represented by this instance of Device.</param>
        /// <param name="timeoutConnect">The connection establishment timeout value in seconds. If the TCP connection is not established within this time period, the connection process will timeout.</param>
        /// <param name="timeoutTransaction">The transaction timeout value in milliseconds for all protocols.</param>
        public Device(string routePath, Model model, int timeoutConnect, int timeoutTransaction) : this(routePath, model)
        {
            // Chaining through the route-and-model constructor sets path and model first, and
            // these two assignments then override any timeouts set earlier.
            this.TimeoutConnect = timeoutConnect;
            this.TimeoutTransaction = timeoutTransaction;
        }

        /// <summary>
        /// Initializes an instance of the Device class with the specified SerializationInfo and StreamingContext.
        /// </summary>
        protected Device(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The count written by GetObjectData is the number of non-null groups written, so
            // every key up to it is present.
            int num = info.GetInt32("groupInfo_Count");

            // Keys run from "group0" to one below the count with no gaps, because GetObjectData
            // numbers only the groups it writes; a count of 2 reads "group0" and "group1".
            for (int i = 0; i < num; i++)
            {
                Group g = (Group)info.GetValue("group" + i.ToString(), typeof(Group));
                // Groups are added in key order through the Groups property, which forwards to the
                // base collection.
                this.Groups.Add(g);
            }

            // SerializationInfo looks values up by key, so reading the model after the groups does
            // not have to mirror the order GetObjectData used.
            this.m_model = (Model)info.GetValue("Model", typeof(Model));
        }

        /// <summary>
        /// Designer metadata: DefaultValue equals the path the parameterless constructor assigns,
        /// so a designer treats that path as unchanged.
        /// </summary>
        [DefaultValue("192.168.0.18,1,0")]
        [Category("Device Settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the node address or routing path information that must be supplied to address the target device.\r\n\nFormat for CPU with integrated Ethernet:  &lt;CPU IP Address&gt;\r\n\nFormat for CPU in local rack: &lt;ENET/ENBT IP Address&gt;,[Backplane (always 1)],[CPU Slot].\r\n\nFormat for CPU in remote rack: [ENET/ENBT IP Address],[Backplane (always 1)],[local CNB(R) or DHRIO slot],[local CNB(R) or DHRIO channel],[remote CNB(R) or DHRIO node (decimal)],[remote backplane (always 1)],[Remote CPU slot].")]
        public sealed override string RoutePath
        {
            get { return base.RoutePath; }
            set
            {
                // Returning early on an equal string keeps RouteRevision intact when the same path
                // is assigned again; string equality is ordinal, so a difference only in case or
                // spacing counts as a change.
                if (base.RoutePath == value) { return; }
                base.RoutePath = value;
                // Any change of path, however small, zeroes the revision.
                this.RouteRevision = 0;
            }
        }

        /// <summary>
        /// Content visibility makes a designer serialize the groups inside the collection rather
        /// than replace the collection object; the property only forwards to the base.
        /// </summary>
        [Category("Device Collections")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Gets the group collection for this device.")]
        public override GroupCollection Groups
        {
            get { return base.Groups; }
        }

        /// <summary>
        /// DefaultValue names an enum member by string for the designer; the backing field itself
        /// starts at the enum's default value unless a constructor or the setter assigns it.
        /// </summary>
        [DefaultValue(typeof(Model), "ControlLogix")]
        [Category("Device Settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets the processor model represented by this device.")]
        public Model Model
        {
            // Plain field access with no validation, so any value of the enum type, including ones
            // outside its defined members, can be stored.
            get { return this.m_model; }
            set { this.m_model = value; }
        }

        /// <summary>
        /// Read and set by other code in the assembly; nothing in this class changes it after
        /// construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool Initialized
        {
            get { return this.m_initialized; }
            set { this.m_initialized = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte RouteRevision
        {
            get { return this.m_routeRevision; }
            set { this.m_routeRevision = value; }
        }

        /// <summary>
        /// Each item consumes exactly one entry of results at the same position, so results must
        /// hold at least as many entries as items. Items whose tag type is AUTO are marked bad and
        /// skipped, and every other item gets its values refreshed according to SimType. If any
        /// item failed, a single DeviceException is thrown only after all items were processed.
        /// </summary>
        internal protected override void SimRead(IList<JaltaTec.EvtaVel.Item> items, IList<Result> results)
        {
            int resultIndex = 0;
            bool errorDetected = false;
            // Declaring the loop variable as this namespace's Item casts each element of the list,
            // so the list is expected to hold only that type.
            foreach (Item item in items)
            {
                // AUTO carries no concrete hardware type, so none of the typed branches below
                // could produce values for it.
                if (item.HWTagType == TagType.AUTO)
                {
                    item.MarkBad();
                    ItemEventArgs itemEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_TYPE_AUTO);
                    item.RaiseError(itemEventArgs, this.IsSimulating);
                    // The post-increment keeps resultIndex aligned with the item position even
                    // though the loop continues early.
                    results[resultIndex++].SetEvArgs(itemEventArgs);
                    errorDetected = true;
                    continue;
                }

                // Values are loaded before the placeholder check and before the switch, because
                // the toggle and ramp branches read the previous values.
                item.LoadValues();
                // LoadValues seeds untyped placeholders; the toggle and the ramp cast the previous
                // value, so a placeholder starts from the zero of the item's type.
                for (int index = 0; index < item.Elements; index++)
                {
                    // For an unsupported type SimZero returns a fresh plain object, so such a
                    // placeholder stays a placeholder; an uninitialized INT element becomes
                    // (short)0, and the next ramp yields 1.
                    if (item.Values[index].GetType() == typeof(object)) { item.Values[index] = SimZero(item.HWTagType); }
                }
                // Scratch buffer with one slot per element; the sine, ramp and random branches
                // fill every slot before SetValues, while the USER branch never uses it.
                object[] TempValues = new object[item.Elements];
                // Clears the result for an item that passed the AUTO check; an exception from a
                // default branch below leaves the results of later items untouched.
                results[resultIndex++].ClearEvArgs();

                switch (item.SimType)
                {
                    // USER values are supplied elsewhere; the read only marks the changed indices
                    // good and then empties the list, so a later read with no new changes marks
                    // nothing.
                    case SimulationType.USER:
                        if (item.SimDataChangedIndexList.Count > 0)
                        {
                            item.MarkGood(item.SimDataChangedIndexList);
                            item.SimDataChangedIndexList.Clear();
                        }
                        break;
                    case SimulationType.SINE:
                        // Captured once per item, so every element gets the same angle and
                        // therefore the same value.
                        DateTime currentTime = DateTime.Now;
                        switch (item.HWTagType)
                        {
                            case TagType.BOOL:
                                // In the sine mode BOOL elements are simply inverted on each read,
                                // so true becomes false and back.
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    TempValues[index] = !(bool)item.Values[index];
                                }
                                break;
                            case TagType.SINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Integer division makes the amplitude and offset 63, so the
                                    // result ranges from 0 to 126 after Convert rounds to the
                                    // nearest integer; the angle is pi times the current tick
                                    // count divided by ten.
                                    TempValues[index] = Convert.ToSByte(127 / 2 * Math.Sin(Math.PI * Convert.ToDouble(currentTime.Ticks) / 10.0) + 127 / 2);
                                }
                                break;
                            case TagType.INT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Same shape with amplitude and offset 16383, giving values
                                    // from 0 to 32766.
                                    TempValues[index] = Convert.ToInt16(32767 / 2 * Math.Sin(Math.PI * Convert.ToDouble(currentTime.Ticks) / 10.0) + 32767 / 2);
                                }
                                break;
                            case TagType.DINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Amplitude and offset are int.MaxValue / 2 = 1073741823, so
                                    // the peak of 2147483646 stays one below int.MaxValue.
                                    TempValues[index] = Convert.ToInt32(int.MaxValue / 2 * Math.Sin(Math.PI * Convert.ToDouble(currentTime.Ticks) / 10.0) + int.MaxValue / 2);
                                }
                                break;
                            case TagType.LINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    TempValues[index] = Convert.ToInt64(long.MaxValue / 2 * Math.Sin(Math.PI * Convert.ToDouble(currentTime.Ticks) / 10.0) + long.MaxValue / 2);
                                }
                                break;
                            case TagType.REAL:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Computed in double and then narrowed to float.
                                    TempValues[index] = Convert.ToSingle(float.MaxValue / 2.0 * Math.Sin(Math.PI * Convert.ToDouble(currentTime.Ticks) / 10.0) + float.MaxValue / 2.0);
                                }
                                break;
                            case TagType.STRING:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Produces the decimal text of a value between 0 and 100, for
                                    // example "50" when the sine term is zero.
                                    TempValues[index] = Convert.ToString(100 / 2.0 * Math.Sin(Math.PI * Convert.ToDouble(currentTime.Ticks) / 10.0) + 100 / 2.0);
                                }
                                break;
                            default:
                                // Throwing here leaves the loop, so later items are neither
                                // simulated nor have their results cleared, and the combined
                                // exception at the end is not reached.
                                throw new Exception("Error: Unhandled tag type.");
                        }
                        // SetValues receives the whole scratch array, one entry per element.
                        item.SetValues(TempValues);
                        break;
                    case SimulationType.RAMP:
                        switch (item.HWTagType)
                        {
                            case TagType.BOOL:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Ramp for BOOL also inverts each element; the cast relies on
                                    // the placeholder replacement above having supplied a bool.
                                    TempValues[index] = !(bool)item.Values[index];
                                }
                                break;
                            case TagType.SINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Adds one and wraps at sbyte.MaxValue: 125 becomes 126, and
                                    // 126 becomes 127 % 127 = 0, so the ramp cycles through 0 to
                                    // 126.
                                    TempValues[index] = (sbyte)(((sbyte)item.Values[index] + 1) % sbyte.MaxValue);
                                }
                                break;
                            case TagType.INT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Same wrap at Int16.MaxValue, so 32766 steps to 0.
                                    TempValues[index] = (Int16)(((Int16)item.Values[index] + 1) % Int16.MaxValue);
                                }
                                break;
                            case TagType.DINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Same wrap in int arithmetic: int.MaxValue - 1 plus one
                                    // equals int.MaxValue, and the modulo turns it into 0.
                                    TempValues[index] = ((Int32)item.Values[index] + 1) % Int32.MaxValue;
                                }
                                break;
                            case TagType.LINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Same wrap in long arithmetic, so long.MaxValue - 1 steps to
                                    // 0.
                                    TempValues[index] = ((Int64)item.Values[index] + 1) % Int64.MaxValue;
                                }
                                break;
                            case TagType.REAL:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Adds 1.0 to the float; the modulo by float.MaxValue only
                                    // affects values at the very top of the range.
                                    TempValues[index] = ((Single)item.Values[index] + 1) % Single.MaxValue;
                                }
                                break;
                            case TagType.STRING:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // An empty string, which SimZero supplies for a fresh STRING
                                    // element, restarts the text ramp at "0".
                                    if ((string)item.Values[index] == "")
                                    {
                                        TempValues[index] = "0";
                                    }
                                    else
                                    {
                                        // Parses the text as a 16-bit number, adds one and wraps
                                        // at Int16.MaxValue, so "41" becomes "42"; the stored text
                                        // must therefore parse as Int16.
                                        TempValues[index] = ((Convert.ToInt16(item.Values[index]) + 1) % Int16.MaxValue).ToString();
                                    }
                                }
                                break;
                            default:
                                throw new Exception("Error: Unhandled tag type.");
                        }
                        item.SetValues(TempValues);
                        break;
                    case SimulationType.RANDOM:
                        // Created once per item read; each element then draws from it in turn.
                        Random random = new Random();
                        switch (item.HWTagType)
                        {
                            case TagType.BOOL:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Next(2) returns 0 or 1, so each element is true with roughly
                                    // even odds.
                                    TempValues[index] = (random.Next(2) == 1);
                                }
                                break;
                            case TagType.SINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // The upper bound of Next is exclusive, so values run from 0
                                    // to 126.
                                    TempValues[index] = (sbyte)(random.Next(sbyte.MaxValue));
                                }
                                break;
                            case TagType.INT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Values run from 0 to 32766.
                                    TempValues[index] = (Int16)(random.Next(Int16.MaxValue));
                                }
                                break;
                            case TagType.DINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Values run from 0 to int.MaxValue - 1; no cast is needed
                                    // because Next returns int.
                                    TempValues[index] = (random.Next(Int32.MaxValue));
                                }
                                break;
                            case TagType.LINT:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Next() returns a non-negative int, so LINT values never
                                    // exceed int.MaxValue.
                                    TempValues[index] = (Int64)random.Next();
                                }
                                break;
                            case TagType.REAL:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // NextDouble lies in [0, 1), so REAL values stay below 1.
                                    TempValues[index] = (Single)random.NextDouble();
                                }
                                break;
                            case TagType.STRING:
                                for (int index = 0; index < item.Elements; index++)
                                {
                                    // Decimal text of 0 to 32766, which the STRING ramp can later
                                    // parse as Int16.
                                    TempValues[index] = (random.Next(Int16.MaxValue)).ToString();
                                }
                                break;
                            default:
                                throw new Exception("Error: Unhandled tag type.");
                        }
                        item.SetValues(TempValues);
                        break;
                }
            }
            // All items are processed before this point, so one failing item does not stop the
            // others from being simulated.
            if (errorDetected)
            {
                throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
            }
        }

        /// <summary>
        /// Gives the zero of each supported tag type, matching the casts in the toggle and ramp
        /// branches; an unsupported type gets a plain object, so the caller's placeholder test
        /// still matches.
        /// </summary>
        private static object SimZero(TagType type)
        {
            switch (type)
            {
                case TagType.BOOL: return false;
                case TagType.SINT: return (sbyte)0;
                case TagType.INT: return (short)0;
                case TagType.DINT: return 0;
                case TagType.LINT: return 0L;
                case TagType.REAL: return 0f;
                case TagType.STRING: return "";
                default: return new object();
            }
        }

        /// <summary>
        /// Items, values and results share one index, so values[i] belongs to items[i] and each
        /// item consumes one result slot. Only items whose SimType is HARDWARE accept the value;
        /// AUTO tag types and other simulation types record an error and are skipped, with one
        /// DeviceException after the loop. A successful write does not touch its result entry.
        /// </summary>
        internal protected override void SimWrite(IList<JaltaTec.EvtaVel.Item> items, object[] values, IList<Result> results)
        {
            int resultIndex = 0;
            bool errorDetected = false;
            foreach (Item item in items)
            {
                // Checked before the value is read, so an AUTO item never inspects its value.
                if (item.HWTagType == TagType.AUTO)
                {
                    ItemEventArgs itemEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_TYPE_AUTO);
                    item.RaiseError(itemEventArgs, this.IsSimulating);
                    results[resultIndex++].SetEvArgs(itemEventArgs);
                    errorDetected = true;
                    continue;
                }

                // Read before the SimType check while resultIndex still points at this item, so it
                // picks the item's own value.
                object value = values[resultIndex];
                // Writes are accepted only for HARDWARE; every other mode, including USER, rejects
                // the write.
                if (item.SimType != SimulationType.HARDWARE)
                {
                    ItemEventArgs itemEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.WRITE_SIMTYPE_NOT_SUPPORTED);
                    item.RaiseError(itemEventArgs, this.IsSimulating);
                    results[resultIndex++].SetEvArgs(itemEventArgs);
                    errorDetected = true;
                    continue;
                }

                // Slots that no branch fills stay null; a scalar fills only index 0.
                object[] TempValues = new Object[item.Elements];

                switch (item.HWTagType)
                {
                    case TagType.BOOL:
                        // An array value is cast to object[] and its first Elements entries are
                        // converted one by one, while a scalar fills element 0 only; with Elements
                        // = 3 and new object[] { 1, 0, 2 }, the slots become true, false, true.
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                TempValues[index] = Convert.ToBoolean(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            TempValues[0] = Convert.ToBoolean(value);
                        }
                        break;
                    case TagType.SINT:
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                // Convert.ToSByte throws OverflowException for numbers outside
                                // -128 to 127, which leaves the loop.
                                TempValues[index] = Convert.ToSByte(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            TempValues[0] = Convert.ToSByte(value);
                        }
                        break;
                    case TagType.INT:
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                TempValues[index] = Convert.ToInt16(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            // Conversion follows System.Convert rules, so the string "12" parses
                            // and a double exactly halfway rounds to the nearest even integer.
                            TempValues[0] = Convert.ToInt16(value);
                        }
                        break;
                    case TagType.DINT:
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                TempValues[index] = Convert.ToInt32(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            TempValues[0] = Convert.ToInt32(value);
                        }
                        break;
                    case TagType.LINT:
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                TempValues[index] = Convert.ToInt64(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            TempValues[0] = Convert.ToInt64(value);
                        }
                        break;
                    case TagType.REAL:
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                TempValues[index] = Convert.ToSingle(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            TempValues[0] = Convert.ToSingle(value);
                        }
                        break;
                    case TagType.STRING:
                        if (value.GetType().IsArray)
                        {
                            for (int index = 0; index < item.Elements; index++)
                            {
                                // Convert.ToString turns a null entry into an empty string.
                                TempValues[index] = Convert.ToString(((object[])value)[index]);
                            }
                        }
                        else
                        {
                            TempValues[0] = Convert.ToString(value);
                        }
                        break;
                }

                // A tag type without a case above reaches this with every slot null.
                item.SetSimulatedValues(TempValues);
                // Advanced only here on success, because each error path above already incremented
                // it.
                resultIndex++;
            }
            // Same deferred reporting as SimRead, with the write error code.
            if (errorDetected)
            {
                throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
            }
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the current instance of the Device class.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The simulation flag is stored under "Emulate" rather than its field name; the keys
            // and value types written here make up the stored format.
            info.AddValue("Emulate", this._simulate);
            info.AddValue("Description", this._description);
            info.AddValue("Label", this._label);
            info.AddValue("RoutePath", this._routePath);
            info.AddValue("TimeoutConnect", this._timeoutConnect);
            info.AddValue("TimeoutTransaction", this._timeoutTransaction);
            info.AddValue("Tag", this._tag);

            // Counts only the groups actually written, so it also serves as the next key number.
            int i = 0;
            // The count is written after the loop so it matches the keys numbered only for
            // non-null groups.

            foreach (Group group in this._groupList)
            {
                // Null entries are skipped without using up a number: groups A, null, B are stored
                // as "group0" and "group1" with a count of 2.
                if (group != null)
                {
                    info.AddValue("group" + i.ToString(), group, typeof(Group));
                    i++;
                }
            }
            info.AddValue("groupInfo_Count", i);
            
            // Written with the explicit Model type, matching the type the serialization
            // constructor passes to GetValue.
            info.AddValue("Model", this.m_model, typeof(Model));
        }
    }
}
