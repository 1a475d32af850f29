using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.AB.Legacy
{
	/// <summary>
	/// Represents an Allen-Bradley legacy PLC (PLC-5, SLC500, MicroLogix) reached through an
	/// AB.Legacy.Net.Channel.
	/// </summary>
	[Serializable]
	[DesignTimeVisible(false)]
	public class Device : EvtaVel.Device, ISerializable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Model _model;

		public Device()
		{
			if (Description.Length == 0)
			{
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
			}
		}

		public Device(string routePath) : this()
		{
			RoutePath = routePath;
		}

		public Device(string routePath, Model model) : this(routePath)
		{
			Model = model;
		}

		public Device(string routePath, int timeoutConnect, int timeoutTransaction) : this(routePath)
		{
			this.TimeoutConnect = timeoutConnect;
			this.TimeoutTransaction = timeoutTransaction;
		}

		public Device(string routePath, Model model, int timeoutConnect, int timeoutTransaction) : this(routePath, model)
		{
			this.TimeoutConnect = timeoutConnect;
			this.TimeoutTransaction = timeoutTransaction;
		}

		protected Device(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			int num = info.GetInt32("groupInfo_Count");
			for (int i = 0; i < num; i++)
			{
				Group g = (Group)info.GetValue("group" + i.ToString(), typeof(Group));
				this.Groups.Add(g);
			}
			_model = (Model)info.GetValue("Model", typeof(Model));
		}

		/// <summary>
		/// Gets/Sets the processor model for this device
		/// </summary>
		[Category("Device Settings")]
		[DefaultValue(JaltaTec.EvtaVel.AB.Legacy.Model.PLC5)]
		[Description("Gets or sets the processor model represented by this device.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Model Model
		{
			get { return _model; }
			set { _model = value; }
		}

		/// <summary>
		/// Fills each item with simulated values according to its SimType and value type (the
		/// Legacy item's type always comes from its address), one result per item in order.
		/// </summary>
		internal protected override void SimRead(IList<EvtaVel.Item> items, IList<Result> results)
		{
			int resultIndex = 0;
			foreach (Item item in items)
			{
				item.LoadValues();
				object[] TempValues = new object[item.Elements];
				results[resultIndex++].ClearEvArgs();
				Type type = item.GetValueType();

				switch (item.SimType)
				{
					case SimulationType.USER:
						if (item.SimDataChangedIndexList.Count > 0)
						{
							item.MarkGood(item.SimDataChangedIndexList);
							item.SimDataChangedIndexList.Clear();
						}
						continue;
					case SimulationType.SINE:
						double sine = Math.Sin(Math.PI * Convert.ToDouble(DateTime.Now.Ticks) / 10.0);
						for (int index = 0; index < item.Elements; index++)
						{
							if (type == typeof(Boolean)) TempValues[index] = !(item.Values[index] is bool && (bool)item.Values[index]);
							else if (type == typeof(Single)) TempValues[index] = (Single)(100.0 * sine);
							else if (type == typeof(Int32)) TempValues[index] = Convert.ToInt32(int.MaxValue / 2 * sine);
							else if (type == typeof(String)) TempValues[index] = Convert.ToString(50.0 * sine + 50.0);
							else TempValues[index] = SimStructure(type, Convert.ToInt16(32767 / 2 * sine + 32767 / 2));
						}
						break;
					case SimulationType.RAMP:
						for (int index = 0; index < item.Elements; index++)
						{
							object last = item.Values[index];
							if (type == typeof(Boolean)) TempValues[index] = !(last is bool && (bool)last);
							else if (type == typeof(Single)) TempValues[index] = (last is Single ? (Single)last : 0f) + 1f;
							else if (type == typeof(Int32)) TempValues[index] = ((last is Int32 ? (Int32)last : 0) + 1) % Int32.MaxValue;
							else if (type == typeof(String)) TempValues[index] = ((last is string && ((string)last).Length > 0 ? Convert.ToInt16(last) : -1) + 1).ToString();
							else if (type == typeof(Int16) || type == typeof(object)) TempValues[index] = (Int16)(((last is Int16 ? (Int16)last : (Int16)0) + 1) % Int16.MaxValue);
							else TempValues[index] = SimStructure(type, (short)(DateTime.Now.Second));
						}
						break;
					case SimulationType.RANDOM:
						Random random = new Random();
						for (int index = 0; index < item.Elements; index++)
						{
							if (type == typeof(Boolean)) TempValues[index] = random.Next(2) == 1;
							else if (type == typeof(Single)) TempValues[index] = (Single)random.NextDouble();
							else if (type == typeof(Int32)) TempValues[index] = random.Next(Int32.MaxValue);
							else if (type == typeof(String)) TempValues[index] = random.Next(Int16.MaxValue).ToString();
							else TempValues[index] = SimStructure(type, (short)random.Next(Int16.MaxValue));
						}
						break;
				}
				item.WriteValues(TempValues);
			}
		}

		/// <summary>
		/// A 16-bit simulated value, or a timer/counter/control whose accumulator (position) holds it.
		/// </summary>
		private static object SimStructure(Type type, short value)
		{
			if (type == typeof(Data.Timer)) return new Data.Timer(false, false, false, short.MaxValue, value);
			if (type == typeof(Data.Counter)) return new Data.Counter(false, false, false, false, false, false, short.MaxValue, value);
			if (type == typeof(Data.Control)) return new Data.Control(false, false, false, false, false, false, false, false, 0, short.MaxValue, value);
			return value;
		}

		/// <summary>
		/// Stores written values into simulated items (SimType USER); values[i] pairs with items[i].
		/// </summary>
		internal protected override void SimWrite(IList<EvtaVel.Item> items, object[] values, IList<Result> results)
		{
			int resultIndex = 0;
			bool errorDetected = false;
			foreach (Item item in items)
			{
				object value = values[resultIndex];
				if (item.SimType != SimulationType.HARDWARE)
				{
					ItemEventArgs itemEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.WRITE_SIMTYPE_NOT_SUPPORTED);
					item.RaiseError(itemEventArgs, this.IsSimulating);
					results[resultIndex++].SetEvArgs(itemEventArgs);
					errorDetected = true;
					continue;
				}

				Type type = item.GetValueType();
				object[] given = (value is Array && !(value is string)) ? new object[((Array)value).Length] : new object[] { value };
				if (value is Array && !(value is string)) ((Array)value).CopyTo(given, 0);
				object[] TempValues = new object[item.Elements];
				for (int index = 0; index < item.Elements && index < given.Length; index++)
				{
					if (type == typeof(Boolean)) TempValues[index] = Convert.ToBoolean(given[index]);
					else if (type == typeof(Single)) TempValues[index] = Convert.ToSingle(given[index]);
					else if (type == typeof(Int32)) TempValues[index] = Convert.ToInt32(given[index]);
					else if (type == typeof(String)) TempValues[index] = Convert.ToString(given[index]);
					else if (type == typeof(Int16) || type == typeof(object)) TempValues[index] = Convert.ToInt16(given[index]);
					else TempValues[index] = given[index];
				}
				item.SetSimulatedValues(TempValues);
				results[resultIndex++].ClearEvArgs();
			}
			if (errorDetected)
			{
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			int i = 0;
			foreach (Group group in this._groupList)
			{
				if (group != null)
				{
					info.AddValue("group" + i.ToString(), group, typeof(Group));
					i++;
				}
			}
			info.AddValue("groupInfo_Count", i);
			info.AddValue("Model", _model, typeof(Model));
		}
	}
}
