using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using JaltaTec.EvtaVel.GE.SRTP.Properties;
using JaltaTec.EvtaVel.GE.SRTP.Data;

namespace JaltaTec.EvtaVel.GE.SRTP
{
	/// <summary>
	/// Represents a GE PLC device that communicates with an SRTP server.
	/// </summary>
	[Serializable]
	[DesignTimeVisible(false)]
	public class Device : EvtaVel.Device, ISerializable
	{

		#region Costructors

		/// <summary>
		/// Default route is address, slot 1, rack 0. The field is set directly, so the RoutePath
		/// setter's parsing is skipped and _slot/_rack keep their initializers (1 and 0).
		/// </summary>
		public Device()
		{
			_routePath = "192.168.0.226,1,0";
			if (Description.Length == 0)
			{
				// The description is the type name with the namespace prefix removed, e.g.
				// "Device". This relies on the type living in that exact namespace, or Substring
				// returns the wrong text or throws.
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}

		public Device(string routePath) : this()
		{
			// Goes through the setter so slot and rack are parsed and range-checked.
			RoutePath = routePath;

			if (Description.Length == 0)
			{
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}


		public Device(string routePath, Model model) : this()
		{
			RoutePath = routePath;
			Model = model;
			if (Description.Length == 0)
			{
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}

		public Device(string routePath, int timeoutConnect, int timeoutTransaction) : this(routePath)
		{
			this.TimeoutConnect = timeoutConnect;
			this.TimeoutTransaction = timeoutTransaction;
			if (Description.Length == 0)
			{
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}

		public Device(string routePath, Model model, int timeoutConnect, int timeoutTransaction) : this(routePath, model)
		{
			this.TimeoutConnect = timeoutConnect;
			this.TimeoutTransaction = timeoutTransaction;
			if (Description.Length == 0)
			{
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}
		#endregion

		#region Local Members
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool disposed = false;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _direction = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Model _model;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Byte _rack = 0;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Byte _slot = 1;
		#endregion

		#region Properties
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal String RoutePathText
		{
			get { return _direction; }
			set { _direction = value; }
		}

		/// <summary>
		/// Gets/Sets the CPU model for this device
		/// </summary>
		[Category("Device Settings")]
		[DefaultValue(JaltaTec.EvtaVel.GE.SRTP.Model.SERIES_90)]
		[Description("Gets or sets the CPU model represented by this device.")]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		public Model Model
		{
			get { return _model; }
			set { _model = value; }
		}

		/// <summary>
		/// Gets the targeted slot from the RoutePath
		/// </summary>
		[DefaultValue(1)]
		[Description("Gets the slot where the target CPU resides. Parsed from RoutePath.")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Byte Slot
		{
			get
			{
				// With the default model value, both Slot and Rack report 0 whatever the route
				// path says.
				if (this.Model == default(Model))
					return 0;
				else
					return _slot;
			}
		}

		/// <summary>
		/// Gets the targeted rack from the RoutePath
		/// </summary>
		[DefaultValue(0)]
		[Description("Gets the rack where the target CPU resides. Parsed from RoutePath.")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal Byte Rack
		{
			get
			{
				if (this.Model == default(Model))
					return 0;
				else
					return _rack;
			}
		}

		#region EvtaVel.Device overrides
		/// <summary>
		/// Gets/Sets the routing path information needed
		/// tpo address the target device over TCP
		/// i.e. 192.168.1.108,1,0
		/// i.e. localhost,1,0
		/// </summary>
		[Category("Device Settings")]
		[DefaultValue("192.168.0.226")]
		[Description("Gets or sets the routing path information that must be supplied to address the target device.")]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		public override sealed string RoutePath
		{
			get
			{
				return base.RoutePath;
			}
			set
			{
				if (base.RoutePath != value)
				{
					base.RoutePath = value;

					String[] str = base.RoutePath.Split(',');
					switch (str.Length)
					{
						case 3:

							// The catch also swallows the range exception thrown just above, so an
							// out-of-range slot is reported with DETAIL_1 rather than DETAIL_0.
							try
							{
								this._slot = Byte.Parse(str[1]);
								if (this._slot > 15)
									throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_0);
							}
							catch
							{
								throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_1);
							}

							// As with slot, a rack over 7 ends up reported with DETAIL_3, not
							// DETAIL_2.
							try
							{
								this._rack = Byte.Parse(str[2]);
								if (this._rack > 7)
									throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_2);
							}
							catch
							{
								throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_3);
							}
							break;
						case 2:
							try
							{
								this._slot = Byte.Parse(str[1]);
								if (this._slot > 15)
									throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_0);
							}
							catch
							{
								throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_1);
							}

							this._rack = 0;
							break;
						case 1:
							this._slot = 1;
							this._rack = 0;
							break;
						default:
							throw new ArgumentOutOfRangeException(Resources.STR_INVALID_ASCOMM_ROUTING_PATH, Resources.STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_4);
					}
				}//if ( base.RoutePath != value )
			}//set
		}//RoutePath
		#endregion

		/// <summary>
		/// Mask base Groups collection accessor to add <see cref="System.ComponentModel.DesignerSerializationVisibilityAttribute" />
		/// Designer support
		/// </summary>
		[Category("Device Collections")]
		[Description("Gets the group collection for this device.")]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		public override GroupCollection Groups
		{
			get { return base.Groups; }
		}
		#endregion

		#region EvtaVel.Device overrides
		/// <summary>
		/// Perform simulated read operations
		/// This will use the Item's SimType property to determine the return values
		/// Does not check Item's SimState
		/// </summary>
		/// <param name="items">ReadOnlyCollection of Items</param>
		/// <param name="results">List of Results that will be updated with status codes</param>
		protected internal override void SimRead(IList<EvtaVel.Item> items, IList<Result> results)
		{
			//start at the beginning of the items and results array
			int i = 0;
			// Nothing in this method sets this to false, so the failure throw below does not occur
			// here.
			bool success = true;

			//Loop through all the items
			foreach (Item item in items)
			{
				//reset all the results
				results[i++].ClearEvArgs();
				//Switch on Item.SimType
				switch (item.SimType)
				{
					//Current Values
					case SimulationType.USER:
						{
							//We need to update the array with the new values we have now
							if (item.SimDataChangedIndexList.Count > 0)
							{
								//Call the delegate we have to update just the particular value
								item.MarkGood(item.SimDataChangedIndexList);
								item.SimDataChangedIndexList.Clear();
							}
							break;
						}
						//Sine Wave Returns
					case SimulationType.SINE:
						{
							DateTime now = DateTime.Now;
							if (item.TagStore.Kind == CommandClass.Bit)
							{
								//Toggle the bool between true/false
								for (int k = 0; k < item.Elements; k++)
									item.Values[k] = !(Boolean)item.Values[k];
							}
							else if (item.TagStore.Kind == CommandClass.Word)
							{
								switch (item.HWDataType)
								{
									case DataType.Int16:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = Convert.ToInt16((16383) * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0d) + 16383);
											break;
										}
									case DataType.UInt16:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = Convert.ToUInt16((UInt16.MaxValue / 2) * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0d) + (UInt16.MaxValue / 2));
											break;
										}
									case DataType.Int32:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = Convert.ToInt32((Int32.MaxValue / 2) * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0d) + (Int32.MaxValue / 2));
											break;
										}
									case DataType.UInt32:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = Convert.ToUInt32((UInt32.MaxValue / 2) * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0d) + (UInt32.MaxValue / 2));
											break;
										}
									case DataType.Single:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = Convert.ToSingle((Single.MaxValue / 2) * Math.Sin(Math.PI * Convert.ToDouble(now.Ticks) / 10.0d) + (Single.MaxValue / 2));
											break;
										}
								}//switch
							}
							{
								List<int> changedIndexes = new List<int>();
								//we need to update the array with the new values we have now
								for (int index = 0; index < item.Elements; index++)
									changedIndexes.Add(index);

								//call the delegate we have to update just the particular value
								item.MarkGood(changedIndexes);
							}
							break;
						}
						//Ramp Returns
					case SimulationType.RAMP:
						{
							if (item.TagStore.Kind == CommandClass.Bit)
							{
								//Toggle the bool between true/false
								for (int k = 0; k < item.Elements; k++)
									item.Values[k] = !(Boolean)item.Values[k];
							}
							else if (item.TagStore.Kind == CommandClass.Word)
							{
								switch (item.HWDataType)
								{
									case DataType.Int16:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = (Int16)(((Int16)item.Values[k] + 1) % Int16.MaxValue);
											break;
										}
									case DataType.UInt16:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = (UInt16)(((UInt16)item.Values[k] + 1) % UInt16.MaxValue);
											break;
										}
									case DataType.Int32:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = (((Int32)item.Values[k] + 1) % Int32.MaxValue);
											break;
										}
									case DataType.UInt32:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = (((UInt32)item.Values[k] + 1) % UInt32.MaxValue);
											break;
										}
									case DataType.Single:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = (((Single)item.Values[k] + 1) % Single.MaxValue);
											break;
										}
								}
							}
							{
								List<int> changedIndexes = new List<int>();
								//we need to update the array with the new values we have now
								for (int index = 0; index < item.Elements; index++)
									changedIndexes.Add(index);

								//call the delegate to update just the particular value
								item.MarkGood(changedIndexes);
							}
							break;
						}
						//Random Data Returns
					case SimulationType.RANDOM:
						{
							// A new Random per call is seeded from the clock. Reads made in quick
							// succession can therefore repeat values.
							Random rand = new Random();
							if (item.TagStore.Kind == CommandClass.Bit)
							{
								for (int k = 0; k < item.Elements; k++)
									item.Values[k] = (rand.Next(2) == 1);
							}
							else if (item.TagStore.Kind == CommandClass.Word)
							{
								switch (item.HWDataType)
								{
									case DataType.Int16:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = ((short)rand.Next(Int16.MaxValue));
											break;
										}
									case DataType.UInt16:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = ((ushort)rand.Next(Int16.MaxValue));
											break;
										}
									case DataType.Int32:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = (rand.Next(Int32.MaxValue));
											break;
										}
									case DataType.UInt32:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = ((uint)rand.Next(Int32.MaxValue));
											break;
										}
									case DataType.Single:
										{
											for (int k = 0; k < item.Elements; k++)
												item.Values[k] = ((Single)rand.NextDouble());
											break;
										}
								}
							}
							{
								List<int> changedIndexes = new List<int>();
								//we need to update the array with the new values we have now
								for (int index = 0; index < item.Elements; index++)
									changedIndexes.Add(index);

								//call the delegate to update just the particular value
								item.MarkGood(changedIndexes);
							}
							break;
						}
				}//switch
			}//for each
			 //Set the device tag on failure
			if (!success)
			{
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
			}
		}//SimRead
		 /// <summary>
		 /// Perform simulated write operations
		 /// Sets the values of the items supplied so that the
		 /// next simulated read will return them
		 /// </summary>
		 /// <param name="items">List of Items to write</param>
		 /// <param name="values">Array of Values to assign</param>
		 /// <param name="results">List of Results that will be updated with status codes</param>
		protected internal override void SimWrite(IList<EvtaVel.Item> items, object[] values, IList<Result> results)
		{
			//start at the beginning of the items and results array
			int i = 0;
			bool success = true;

			//Loop through all the items
			foreach (Item item in items)
			{
				// Values are matched to items by position, so values must be at least as long as
				// items. The index i advances only per item handled, on both the skip path and the
				// normal path.
				var setValue = values[i];
				if (item.SimType != SimulationType.USER)
				{
					ItemEventArgs eventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.WRITE_SIMTYPE_NOT_SUPPORTED);
					item.RaiseError(eventArgs, this.ItemException);
					results[i++].SetEvArgs(eventArgs);
					success = false;
					continue; 
				}

				// A scalar value fills only element 0; the other elements stay null. An array
				// value must hold at least Elements entries and be an object[], or the cast
				// throws.
				Object[] etv = new Object[item.Elements];
				if (item.TagKind == CommandClass.Bit)
				{
					if (setValue.GetType().IsArray)
					{
						for (int j = 0; j < item.Elements; j++)
							etv[j] = Convert.ToBoolean(((object[])setValue)[j]);
					}
					else
						etv[0] = Convert.ToBoolean(setValue);
				}
				else if (item.TagKind == CommandClass.Word)
				{
					switch (item.HWDataType)
					{
						case DataType.String:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
										etv[j] = ((object[])setValue)[j].ToString();
								}
								else
									etv[0] = setValue.ToString();
								break;
							}
						case DataType.Int16:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
										etv[j] = Convert.ToInt16(((object[])setValue)[j]);
								}
								else
									etv[0] = Convert.ToInt16(setValue);
								break;
							}
						case DataType.UInt16:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
										etv[j] = Convert.ToUInt16(((object[])setValue)[j]);
								}
								else
									etv[0] = Convert.ToUInt16(setValue);
								break;
							}
						case DataType.BCD16:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
									{
										UInt16 val = Convert.ToUInt16(((object[])setValue)[j]);
										// val < 0 can never be true for an unsigned type; only the
										// upper bound limits it. A throw here aborts the whole
										// write, including items not yet processed.
										if (val < 0 || val > 9999)
										{
											throw new ItemException(new ItemEventArgs("BCD16 value must between 0-9999"));
										}
										else
											etv[j] = val;
									}
								}
								else
								{
									UInt16 val = Convert.ToUInt16(setValue);
									if (val < 0 || val > 9999)
									{
										throw new ItemException(new ItemEventArgs("BCD16 value must between 0-9999"));
									}
									else
										etv[0] = val;
								}
								break;
							}
						case DataType.Int32:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
										etv[j] = Convert.ToInt32(((object[])setValue)[j]);
								}
								else
									etv[0] = Convert.ToInt32(setValue);
								break;
							}
						case DataType.UInt32:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
										etv[j] = Convert.ToUInt32(((object[])setValue)[j]);
								}
								else
									etv[0] = Convert.ToUInt32(setValue);
								break;
							}
						case DataType.BCD32:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
									{
										UInt32 val = Convert.ToUInt32(((object[])setValue)[j]);
										if (val < 0 || val > 99999999)
										{
											throw new ItemException(new ItemEventArgs("BCD32 value must between 0-99999999"));
										}
										else
											etv[j] = val;
									}
								}
								else
								{
									UInt32 val = Convert.ToUInt32(setValue);
									if (val < 0 || val > 99999999)
									{
										throw new ItemException(new ItemEventArgs("BCD32 value must between 0-99999999"));
									}
									else
										etv[0] = val;
								}
								break;
							}
						case DataType.Single:
							{
								if (setValue.GetType().IsArray)
								{
									for (int j = 0; j < item.Elements; j++)
										etv[j] = Convert.ToSingle(((object[])setValue)[j]);
								}
								else
									etv[0] = Convert.ToSingle(setValue);
								break;
							}
					}
				}

				// Any other TagKind, or a data type with no case, leaves etv all null before it is
				// stored.
				item.SetSimulatedValues(etv);

				i++;
			}

			//Set the device tag on failure
			if (!success)
			{
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}//SimWrite
		#endregion

		#region Controller queries
		/// <summary>
		/// Reads the controller's identity, type and program/configuration checksums from the PLC
		/// through the parent channel.
		/// </summary>
		public ControllerInfo srtpGetControllerInformation()
		{
			return ((Net.Channel)Parent).GetControllerInformation(this);
		}

		/// <summary>
		/// Reads the PLC short status (program, access level, sweep, faults, run/stop and mode)
		/// through the parent channel.
		/// </summary>
		public CpuStatus srtpGetCpuStatus()
		{
			return ((Net.Channel)Parent).GetCpuStatus(this);
		}

		/// <summary>
		/// Reads the PLC clock through the parent channel.
		/// </summary>
		public TimeOfDay srtpGetTimeOfDay()
		{
			return ((Net.Channel)Parent).GetTimeOfDay(this);
		}
		#endregion

		#region ISerializable
		/// <summary>
		/// Get the object data for serialization
		/// </summary>
		/// <param name="info">info</param>
		/// <param name="context">context</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_simulate", this._simulate);
			info.AddValue("_description", this._description);
			info.AddValue("_label", this._label);
			info.AddValue("_routePath", this._routePath);
			info.AddValue("_timeoutConnect", this._timeoutConnect);
			info.AddValue("_timeoutTransaction", this._timeoutTransaction);
			info.AddValue("_tag", this._tag);
			// Nulls are skipped, so the count written after the loop is j, the number of "g"+j
			// keys.
			int j = 0;
			foreach (Group g in this._groupList)
			{
				if (g != null)
				{
					info.AddValue("g" + j.ToString(), g, typeof(Group));
					j++;
				}
			}
			info.AddValue("_groupList.Count", j);
			// The model is stored under its runtime type; the constructor below reads it back
			// using the field's default value's type.
			info.AddValue("_model", this._model, this._model.GetType());
		}

		protected Device(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Groups are re-added in their saved order. The base constructor restores the other
			// fields.
			for (int i = info.GetInt32("_groupList.Count"), j = 0; j < i; j++)
			{
				Group g = (Group)info.GetValue("g" + j.ToString(), typeof(Group));
				this.Groups.Add((Group)g);
			}
			_model = (Model)info.GetValue("_model", _model.GetType());
		}
		#endregion ISerializable

		#region IDispose
		/// <summary>
		/// Release all unmanaged resources held by the device
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this.disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				this.disposed = true;

				//Free anything else we own here
				try { }
				finally
				{
					// Call the parent Dispose method
					base.Dispose(disposing);
				}

			}
		}
		#endregion
	}//Device class
}//namespace
