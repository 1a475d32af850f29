/*
 * Defines an S7-family device that adds a CPU model and a link type to the base device, saves both
 * through custom serialization, and simulates reads and writes without hardware. SimRead walks the
 * items in list order, resolves a changed tag address to a read group through TagLookup for the
 * current Model, then either keeps user-written values or generates new ones by sine, ramp or
 * random according to the item's SimType and hardware data type. SimWrite uses the same tag lookup
 * but accepts only USER-mode items, converting each supplied value to the item's hardware type and
 * range-checking BCD values before storing them. Both methods record per-item errors in the
 * matching results slot and throw one DeviceException after the loop when the shared failure flag
 * was cleared. GetObjectData writes groups as indexed entries plus a count, and the serialization
 * constructor reads a count and indexed groups before model and link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.SI.S7
{
  [Serializable]
  [ToolboxItem(false)]
  [DesignTimeVisible(false)]
  public class Device : global::JaltaTec.EvtaVel.Device
  {
    /// <summary>
    /// Set on the first Dispose(bool) call so later calls return early; marked NonSerialized, so a
    /// deserialized device starts with it false.
    /// </summary>
    [NonSerialized]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool disposed;
    /// <summary>
    /// Link type kept with the device and written by GetObjectData; the deserialization constructor
    /// overwrites it only when its stored entry can be read.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LinkType link;
    /// <summary>
    /// The initializer also covers the deserialization constructor, which does not chain to
    /// Device(), so a device whose stored model cannot be read stays on S7_1200.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Model model = JaltaTec.EvtaVel.SI.S7.Model.S7_1200;

    public Device()
    {
      this.model = JaltaTec.EvtaVel.SI.S7.Model.S7_1200;
      // The default route path comes from the resource table; the RoutePath setter passes it to
      // the base only when it differs from the current value.
      this.RoutePath = ResourceStrings2.Lookup(7996);
      // A description already set by the base constructor is kept; only an empty one is replaced.
      if (this.Description.Length != 0)
        return;
      // Drops as many leading characters from the full type name as the looked-up prefix string
      // has, and uses the rest as the description.
      this.Description = this.GetType().ToString().Substring(ResourceStrings2.Lookup(7891).Length);
    }

    /// <summary>
    /// Runs the default constructor first, so these arguments override its defaults.
    /// </summary>
    public Device(string routePath, Model model)
      : this()
    {
      this.RoutePath = routePath;
      this.Model = model;
    }

    /// <summary>
    /// Timeouts are stored through the base properties after route path and model are set.
    /// </summary>
    public Device(string routePath, Model model, int timeoutConnect, int timeoutTransaction)
      : this(routePath, model)
    {
      this.TimeoutConnect = timeoutConnect;
      this.TimeoutTransaction = timeoutTransaction;
    }

    /// <summary>
    /// Restores a device from serialized data: the base constructor reads first, then this one
    /// appends each stored group to Groups in index order and restores model and link.
    /// </summary>
    protected Device(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      int count = info.GetInt32(ResourceStrings2.Lookup(7855));
      for (int index = 0; index < count; ++index)
      {
        // Each group key is the looked-up name with the index appended as text, so for a count of
        // 3 the keys end in 0, 1 and 2.
        Group group = (Group) info.GetValue(ResourceStrings2.Lookup(7754) + index, typeof (Group));
        this.Groups.Add(group);
      }
      // Model and link are read in separate catch-all blocks, so a missing or unreadable entry
      // leaves that field at its default without failing deserialization or skipping the other.
      try
      {
        this.model = (Model) info.GetValue(ResourceStrings2.Lookup(7744), typeof (Model));
      }
      catch
      {
      }
      try
      {
        this.link = (LinkType) info.GetValue(ResourceStrings2.Lookup(7797), typeof (LinkType));
      }
      catch
      {
      }
    }

    [Description("Gets or sets the CPU model represented by this device.")]
    [Category("Device Settings")]
    [DefaultValue(JaltaTec.EvtaVel.SI.S7.Model.S7_1200)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public Model Model
    {
      get
      {
        return this.model;
      }
      set
      {
        this.model = value;
      }
    }

    [Category("Device Settings")]
    [Description("Gets or sets the routing path information that must be supplied to address the target device. Includes IP Address and CPU routing information.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue("192.168.0.121,0,1")]
    public sealed override string RoutePath
    {
      get
      {
        return base.RoutePath;
      }
      set
      {
        // Equal values return early, so assigning the current path again never reaches the base
        // setter.
        if (base.RoutePath == value)
          return;
        base.RoutePath = value;
      }
    }

    [Category("JaltaTec")]
    [DefaultValue(typeof (LinkType), "PC")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("Gets or sets the link type used by this device. Applies to S7-300, 400, and 1200 only. Generally, PC should be used for applications. If no PC links are available, OP (operator panel) or PG (programming) can be used.")]
    public LinkType Link
    {
      get
      {
        return this.link;
      }
      set
      {
        this.link = value;
      }
    }

    [Description("Gets the group collection for this device.")]
    [Category("Device Collections")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public override global::JaltaTec.EvtaVel.Device.GroupCollection Groups
    {
      get
      {
        return base.Groups;
      }
    }

    /// <summary>
    /// Produces simulated read values for each item in list order; results must have a slot for
    /// every item, since the nth item writes to results[n]. A failing item is marked bad, raises
    /// its error, records the args in its slot and clears the shared flag, and the loop moves on to
    /// the next item.
    /// </summary>
    protected internal override void SimRead(IList<global::JaltaTec.EvtaVel.Item> items, IList<Result> results)
    {
      int index = 0;
      bool flag = true;
      foreach (Item item in items)
      {
        // The result slot is the loop position, which errors below reach through item.dataIndex.
        item.dataIndex = index;
        // The slot's event args from the previous read are cleared before this item is processed,
        // so a slot carries only errors from this pass.
        results[index++].ClearEvArgs();
        // Generated values go into a fresh array of Elements entries; an entry stays null when the
        // read group and data type have no matching case below.
        object[] newValues = new object[item.Elements];
        // Tag addresses are looked up only when TagChanged is set; otherwise the ReadGroup from an
        // earlier lookup is reused.
        if (item.TagChanged)
        {
          TagLookup.TagInfo tagInfo;
          if (!TagLookup.TryGetTagInfo(this.Model, item.TagAddress, out tagInfo))
          {
            ItemEventArgs e = new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE);
            item.MarkBad();
            item.RaiseError(e, this.RaiseItemEvents);
            results[item.dataIndex].SetEvArgs(e);
            flag = false;
            // Skips the batchable check and value generation for an item whose address the lookup
            // rejected.
            continue;
          }
          item.ReadGroup = tagInfo.ReadGroup;
        }
        if (!item.IsBatchable)
        {
          ItemEventArgs e = new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_FOR_DATA_TYPE);
          item.MarkBad();
          item.RaiseError(e, this.RaiseItemEvents);
          results[item.dataIndex].SetEvArgs(e);
          flag = false;
        }
        else
        {
          // Values are loaded before generating, since the Bit and ramp cases compute each new
          // value from the current one in item.Values.
          item.LoadValues();
          if (item.SimType == SimulationType.USER)
          {
            // USER mode generates nothing: it marks good the element indexes held in
            // SimDataChangedIndexList, then clears the list so the same indexes are not marked
            // again on the next read.
            if (item.SimDataChangedIndexList.Count > 0)
            {
              item.MarkGood(item.SimDataChangedIndexList);
              item.SimDataChangedIndexList.Clear();
            }
          }
          else if (item.SimType == SimulationType.SINE)
          {
            // The sine phase comes from the clock's ticks and does not depend on i, so every
            // element of an item gets the same value in one read.
            DateTime now = DateTime.Now;
            switch (item.ReadGroup)
            {
              // Bits toggle each element of the current value, the same as in ramp mode.
              case ReadGroup.Bit:
                for (int i = 0; i < item.Elements; ++i)
                  newValues[i] = !(bool) item.Values[i];
                break;
              case ReadGroup.Byte:
                switch (item.HWDataType)
                {
                  case DataType.SByte:
                    // Offset and amplitude are equal, so the result spans 0 to 126, e.g. sin = 1
                    // gives 63 + 63 = 126, inside the sbyte range.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToSByte(63.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 63.0);
                    break;
                  case DataType.Byte:
                    // 127 times sine plus 127 spans 0 to 254 for a byte.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToByte((double) sbyte.MaxValue * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + (double) sbyte.MaxValue);
                    break;
                  case DataType.BCD8:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToInt32(77.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 77.0);
                    break;
                  case DataType.String:
                    // Stores the text of a number from 0 to 100 rather than a numeric value.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToString(50.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 50.0);
                    break;
                }
                break;
              case ReadGroup.Word:
                switch (item.HWDataType)
                {
                  case DataType.Int16:
                    // Spans 0 to 32766; the UInt16 case below, with amplitude 32767, spans 0 to
                    // 65534.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToInt16(16383.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 16383.0);
                    break;
                  case DataType.UInt16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToUInt16((double) short.MaxValue * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + (double) short.MaxValue);
                    break;
                  case DataType.BCD16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToInt32(19661.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 19661.0);
                    break;
                }
                break;
              case ReadGroup.DWord:
                switch (item.HWDataType)
                {
                  case DataType.Int32:
                    // 1073741823 times two is 2147483646, one below int.MaxValue, so the Int32
                    // sine stays in range; UInt32 likewise tops out at 4294967294.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToInt32(1073741823.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 1073741823.0);
                    break;
                  case DataType.UInt32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToUInt32((double) int.MaxValue * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + (double) int.MaxValue);
                    break;
                  case DataType.BCD32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToInt32(1288490189.0 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 1288490189.0);
                    break;
                  case DataType.Single:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = Convert.ToSingle(1.7014117331926443E+38 * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0) + 1.7014117331926443E+38);
                    break;
                }
                break;
            }
            item.UpdateValues(newValues);
          }
          else if (item.SimType == SimulationType.RAMP)
          {
            // Ramp adds 1 to each element and wraps by the type's maximum: a byte at 254 becomes
            // 255 % 255 = 0, so it counts 0 to 254 and never reaches 255.
            switch (item.ReadGroup)
            {
              case ReadGroup.Bit:
                for (int i = 0; i < item.Elements; ++i)
                  newValues[i] = !(bool) item.Values[i];
                break;
              case ReadGroup.Byte:
                switch (item.HWDataType)
                {
                  case DataType.SByte:
                    // A negative sbyte keeps counting up, e.g. -5 becomes -4, since the remainder
                    // keeps the sign; 126 becomes 127 % 127 = 0.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (sbyte) ((int) ((sbyte) item.Values[i] + (sbyte) 1) % (int) sbyte.MaxValue);
                    break;
                  case DataType.Byte:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (byte) ((int) ((byte) item.Values[i] + (byte) 1) % (int) byte.MaxValue);
                    break;
                  case DataType.BCD8:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (byte) ((int) ((byte) item.Values[i] + (byte) 1) % 153);
                    break;
                }
                break;
              case ReadGroup.Word:
                switch (item.HWDataType)
                {
                  case DataType.Int16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (short) ((int) ((short) item.Values[i] + (short) 1) % (int) short.MaxValue);
                    break;
                  case DataType.UInt16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (ushort) ((int) ((ushort) item.Values[i] + (ushort) 1) % (int) ushort.MaxValue);
                    break;
                  case DataType.BCD16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (ushort) ((int) ((ushort) item.Values[i] + (ushort) 1) % 39321);
                    break;
                }
                break;
              case ReadGroup.DWord:
                switch (item.HWDataType)
                {
                  case DataType.Int32:
                    // The sum is computed as int, so 2147483646 + 1 = 2147483647, and 2147483647 %
                    // int.MaxValue wraps to 0.
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = ((int) item.Values[i] + 1) % int.MaxValue;
                    break;
                  case DataType.UInt32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = ((uint) item.Values[i] + 1U) % uint.MaxValue;
                    break;
                  case DataType.BCD32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = ((uint) item.Values[i] + 1U) % 39321U;
                    break;
                  case DataType.Single:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (float) ((double) ((float) item.Values[i] + 1f) % (double) float.MaxValue);
                    break;
                }
                break;
            }
            item.UpdateValues(newValues);
          }
          else if (item.SimType == SimulationType.RANDOM)
          {
            // A new Random is created for each item; Next's upper bound is exclusive, so Next(2)
            // yields 0 or 1 and a byte gets 0 to 254.
            Random random = new Random();
            switch (item.ReadGroup)
            {
              case ReadGroup.Bit:
                for (int i = 0; i < item.Elements; ++i)
                  newValues[i] = random.Next(2) == 1;
                break;
              case ReadGroup.Byte:
                switch (item.HWDataType)
                {
                  case DataType.SByte:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (sbyte) random.Next((int) sbyte.MinValue, (int) sbyte.MaxValue);
                    break;
                  case DataType.Byte:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (byte) random.Next(0, (int) byte.MaxValue);
                    break;
                  case DataType.BCD8:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (byte) random.Next(0, 153);
                    break;
                }
                break;
              case ReadGroup.Word:
                switch (item.HWDataType)
                {
                  case DataType.Int16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (short) random.Next((int) short.MinValue, (int) short.MaxValue);
                    break;
                  case DataType.UInt16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (ushort) random.Next(0, (int) ushort.MaxValue);
                    break;
                  case DataType.BCD16:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (ushort) random.Next(0, 39321);
                    break;
                }
                break;
              case ReadGroup.DWord:
                switch (item.HWDataType)
                {
                  case DataType.Int32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = random.Next(int.MinValue, int.MaxValue);
                    break;
                  // UInt32 values cover only the non-negative int range, 0 to 2147483646.
                  case DataType.UInt32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (uint) random.Next(0, int.MaxValue);
                    break;
                  case DataType.BCD32:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (uint) random.Next(0, 1234803097);
                    break;
                  // Single gets a value in [0, 1) from NextDouble.
                  case DataType.Single:
                    for (int i = 0; i < item.Elements; ++i)
                      newValues[i] = (float) random.NextDouble();
                    break;
                }
                break;
            }
            item.UpdateValues(newValues);
          }
        }
      }
      // The exception comes only after the loop, so each item's result slot is filled before the
      // caller sees the failure.
      if (!flag)
        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
    }

    /// <summary>
    /// Stores written values into USER-mode simulated items; values[n] and results[n] both belong
    /// to the nth item, so values must be at least as long as items. Each accepted value is
    /// converted to the item's hardware type before SetSimulatedValues keeps it.
    /// </summary>
    protected internal override void SimWrite(IList<global::JaltaTec.EvtaVel.Item> items, object[] values, IList<Result> results)
    {
      int index = 0;
      bool flag = true;
      foreach (Item item in items)
      {
        // values and results are indexed by position, once per item.
        item.dataIndex = index;
        object value = values[index++];
        // An array shorter than Elements is rejected before conversion; a non-array value is taken
        // as element 0 only.
        if (value.GetType().IsArray && (value as Array).Length < item.Elements)
        {
          ItemEventArgs e = new ItemEventArgs(ItemEventArgs.ErrorCodes.INSUFFICIENT_WRITE_DATA);
          item.RaiseError(e, this.RaiseItemEvents);
          results[item.dataIndex].SetEvArgs(e);
        }
        else if (item.SimType != SimulationType.USER)
        {
          ItemEventArgs e = new ItemEventArgs(ItemEventArgs.ErrorCodes.WRITE_SIMTYPE_NOT_SUPPORTED);
          item.RaiseError(e, this.RaiseItemEvents);
          results[item.dataIndex].SetEvArgs(e);
          flag = false;
        }
        else
        {
          // Same lazy tag lookup as SimRead, except that failing items are not marked bad here.
          if (item.TagChanged)
          {
            TagLookup.TagInfo tagInfo;
            if (!TagLookup.TryGetTagInfo(this.Model, item.TagAddress, out tagInfo))
            {
              ItemEventArgs e = new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE);
              item.RaiseError(e, this.RaiseItemEvents);
              results[item.dataIndex].SetEvArgs(e);
              flag = false;
              continue;
            }
            item.ReadGroup = tagInfo.ReadGroup;
          }
          if (!item.IsBatchable)
          {
            ItemEventArgs e = new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_FOR_DATA_TYPE);
            item.RaiseError(e, this.RaiseItemEvents);
            results[item.dataIndex].SetEvArgs(e);
            flag = false;
          }
          else
          {
            // A scalar write fills only index 0, leaving any later elements null in the array
            // passed to SetSimulatedValues.
            object[] objArray = new object[item.Elements];
            switch (item.ReadGroup)
            {
              case ReadGroup.Bit:
                if (value.GetType().IsArray)
                {
                  // Convert throws OverflowException when a value does not fit the target type,
                  // which ends the whole call rather than just this item.
                  for (int i = 0; i < item.Elements; ++i)
                    objArray[i] = Convert.ToBoolean(((object[]) value)[i]);
                  break;
                }
                objArray[0] = Convert.ToBoolean(value);
                break;
              case ReadGroup.Byte:
                switch (item.HWDataType)
                {
                  case DataType.SByte:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToSByte(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToSByte(value);
                    break;
                  case DataType.Byte:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToByte(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToByte(value);
                    break;
                  case DataType.BCD8:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                      {
                        // BCD8 accepts 0 to 99 only; a value outside throws ItemException at once,
                        // which abandons the remaining items and the final DeviceException.
                        byte bcdValue = Convert.ToByte(((object[]) value)[i]);
                        if ((int) bcdValue < 0 || (int) bcdValue > 99)
                          throw new ItemException(new ItemEventArgs(ResourceStrings2.Lookup(7439)));
                        objArray[i] = bcdValue;
                      }
                      break;
                    }
                    byte byteValue = Convert.ToByte(value);
                    if ((int) byteValue < 0 || (int) byteValue > 99)
                      throw new ItemException(new ItemEventArgs(ResourceStrings2.Lookup(7439)));
                    objArray[0] = byteValue;
                    break;
                }
                break;
              case ReadGroup.Word:
                switch (item.HWDataType)
                {
                  case DataType.Int16:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToInt16(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToInt16(value);
                    break;
                  case DataType.UInt16:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToUInt16(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToUInt16(value);
                    break;
                  case DataType.BCD16:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                      {
                        // BCD16 allows 0 to 9999, with the same immediate throw.
                        ushort bcdValue = Convert.ToUInt16(((object[]) value)[i]);
                        if ((int) bcdValue < 0 || (int) bcdValue > 9999)
                          throw new ItemException(new ItemEventArgs(ResourceStrings2.Lookup(7472)));
                        objArray[i] = bcdValue;
                      }
                      break;
                    }
                    ushort wordValue = Convert.ToUInt16(value);
                    if ((int) wordValue < 0 || (int) wordValue > 9999)
                      throw new ItemException(new ItemEventArgs(ResourceStrings2.Lookup(7472)));
                    objArray[0] = wordValue;
                    break;
                }
                break;
              case ReadGroup.DWord:
                switch (item.HWDataType)
                {
                  case DataType.Int32:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToInt32(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToInt32(value);
                    break;
                  case DataType.UInt32:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToUInt32(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToUInt32(value);
                    break;
                  case DataType.BCD32:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                      {
                        // BCD32 allows up to 99999999; uint cannot be negative, so only the upper
                        // bound is checked.
                        uint bcdValue = Convert.ToUInt32(((object[]) value)[i]);
                        if (bcdValue > 99999999U)
                          throw new ItemException(new ItemEventArgs(ResourceStrings2.Lookup(7305)));
                        objArray[i] = bcdValue;
                      }
                      break;
                    }
                    uint dwordValue = Convert.ToUInt32(value);
                    if (dwordValue > 99999999U)
                      throw new ItemException(new ItemEventArgs(ResourceStrings2.Lookup(7305)));
                    objArray[0] = dwordValue;
                    break;
                  case DataType.Single:
                    if (value.GetType().IsArray)
                    {
                      for (int i = 0; i < item.Elements; ++i)
                        objArray[i] = Convert.ToSingle(((object[]) value)[i]);
                      break;
                    }
                    objArray[0] = Convert.ToSingle(value);
                    break;
                }
                break;
            }
            // Stores the converted array on the item; a later SimRead in USER mode does not
            // regenerate these values.
            item.SetSimulatedValues(objArray);
          }
        }
      }
      // As in SimRead, the error surfaces once after the loop, covering lookup, batchable and
      // sim-type failures.
      if (!flag)
        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
    }

    /// <summary>
    /// Writes the base device's fields directly, then groups, their count, model and link; model
    /// and link are stored with explicit types, matching the typed reads in the deserialization
    /// constructor.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue(ResourceStrings2.Lookup(6034), this._simulate);
      info.AddValue(ResourceStrings2.Lookup(5928), (object) this._description);
      info.AddValue(ResourceStrings2.Lookup(5660), (object) this._label);
      info.AddValue(ResourceStrings2.Lookup(27873), (object) this._routePath);
      info.AddValue(ResourceStrings2.Lookup(27900), this._timeoutConnect);
      info.AddValue(ResourceStrings2.Lookup(27789), this._timeoutTransaction);
      info.AddValue(ResourceStrings2.Lookup(25503), this._tag);
      int index = 0;
      // Null groups are skipped and indexes stay dense; the count written after the loop matches
      // them.
      foreach (Group group in this._groupList)
      {
        if (group != null)
          info.AddValue(ResourceStrings2.Lookup(25333) + index++, (object) group, typeof (Group));
      }
      info.AddValue(ResourceStrings2.Lookup(25388), index);
      info.AddValue(ResourceStrings2.Lookup(25227), (object) this.model, typeof (Model));
      info.AddValue(ResourceStrings2.Lookup(25217), (object) this.link, typeof (LinkType));
    }

    /// <summary>
    /// Guarded by disposed so only the first call reaches base disposal; the base call sits in a
    /// finally block, so it still runs if cleanup placed in the try block throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (this.disposed)
        return;
      this.disposed = true;
      try
      {
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
