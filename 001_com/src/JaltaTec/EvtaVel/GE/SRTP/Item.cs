using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.GE.SRTP
{
	[Serializable]
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	[Description("Item class for GE.SRTP devices. The Item class is used to represent data areas in hardware devices (PLCs, instrumentation, etc.).")]
	public class Item : EvtaVel.Item
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		DataType m_hwDataType = DataType.Int16;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TagStore _tagStore;

		public Item() : base()
		{
			HWTagName = "%R1";
			Label = HWTagName;
			if (this.Description.Length == 0)
				Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
		}

		protected Item(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// An older stream without the data type keeps the default.
			try
			{
				this.m_hwDataType = (DataType)info.GetValue("HWDataType", m_hwDataType.GetType());
			}
			catch { }
			// The parsed address is not stored; it is rebuilt from the restored tag name.
			_tagStore = new TagStore(base.HWTagName);
			this.NeedsRefresh = true;
		}

		public Item(Item item) : base(item)
		{
			// The base copy sets the tag name field directly, so the address is parsed here.
			_tagStore = new TagStore(item.HWTagName);
			this.HWDataType = item.HWDataType;
			if (this.Description.Length == 0)
				Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
		}

		public Item(string label, string hwTagName) : base(label, hwTagName)
		{
			if (this.Description.Length == 0)
				Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
		}

		public Item(string label, string hwTagName, DataType hwDataType) : base(label, hwTagName)
		{
			this.m_hwDataType = hwDataType;
			if (this.Description.Length == 0)
				Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
		}

		public Item(string label, string hwTagName, int elements) : base(label, hwTagName, elements)
		{
			if (this.Description.Length == 0)
				Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
		}

		public Item(string label, string hwTagName, int elements, DataType hwDataType) : base(label, hwTagName, elements)
		{
			this.m_hwDataType = hwDataType;
			if (this.Description.Length == 0)
				Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
		}

		[DefaultValue(DataType.Int16)]
		[Category("JaltaTec")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Gets or sets the register data type property. Applies to register types (%R, %AI, %AQ) only, not discretes. Indicates the register's data type on the hardware device.")]
		public DataType HWDataType
		{
			get => m_hwDataType;
			set
			{
				if (value == m_hwDataType)
					return;
				m_hwDataType = value;
				NeedsRefresh = true;
			}
		}

		[DefaultValue("%R1")]
		[Category("JaltaTec")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Gets or sets the hardware tag name property, required: memory type and 1-based address, e.g. %R1, %AI3, %M17; for strings the length in characters follows in brackets, e.g. %R10[20].")]
		public sealed override string HWTagName
		{
			get => base.HWTagName;
			set
			{
				if (value == base.HWTagName)
					return;
				// Parsed before the name is stored, so an address the PLC has no memory for is
				// refused here and the item keeps its old address.
				_tagStore = new TagStore(value);
				base.HWTagName = value;
			}
		}

		/// <summary>The parsed address.</summary>
		internal TagStore TagStore
		{
			get => _tagStore;
		}

		/// <summary>Bit or word memory; the same value as TagStore.Kind.</summary>
		internal CommandClass TagKind
		{
			get => _tagStore.Kind;
		}

		/// <summary>
		/// Rebuilds the values when NeedsRefresh is set, with a zero of the item's value type in
		/// each element, so that simulation can cast and step them from the first read.
		/// </summary>
		internal override void LoadValues()
		{
			if (this.NeedsRefresh)
			{
				lock (SyncRoot)
				{
					Timestamp = DateTime.Now;
					this.Quality = Quality.UNCERTAIN;
					Type type = GetValueType();
					values = new object[Elements];
					for (int i = 0; i < Elements; i++)
						values[i] = type == typeof(string) ? "" : Activator.CreateInstance(type);
					NeedsRefresh = false;
				}
			}
		}

		/// <summary>
		/// Replaces the values with one freshly read set and marks the changed elements good (all of
		/// them when the previous quality was not good).
		/// </summary>
		internal void UpdateValues(object[] data)
		{
			if (disposed)
				return;
			if (data.Length != this.Elements)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

			List<int> updatedIndexList = new List<int>();
			LoadValues();
			lock (SyncRoot)
			{
				for (int i = 0; i < this.Elements; i++)
				{
					if (this.Quality != Quality.GOOD || !data[i].Equals(values[i]))
						updatedIndexList.Add(i);
				}
				Array.Copy(data, values, Elements);
				MarkGood(updatedIndexList);
			}
		}

		/// <summary>
		/// Stores simulated values written to the item and records the changed elements in
		/// SimDataChangedIndexList; the next simulated read marks them good. Quality is not changed
		/// here. Elements left null by the caller keep their value.
		/// </summary>
		internal void SetSimulatedValues(object[] data)
		{
			if (disposed)
				return;
			if (data.Length != this.Elements)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

			this.SimDataChangedIndexList.Clear();
			LoadValues();
			lock (SyncRoot)
			{
				for (int i = 0; i < this.Elements; i++)
				{
					if (data[i] != null && !data[i].Equals(values[i]))
					{
						values[i] = data[i];
						this.SimDataChangedIndexList.Add(i);
					}
					else if (this.Quality != Quality.GOOD)
						this.SimDataChangedIndexList.Add(i);
				}
			}
		}

		public override Type GetValueType()
		{
			if (_tagStore.Kind == CommandClass.Bit)
				return typeof(bool);
			switch (this.HWDataType)
			{
				case DataType.Int16:
					return typeof(Int16);
				case DataType.UInt16:
				case DataType.BCD16:
					return typeof(UInt16);
				case DataType.Int32:
					return typeof(Int32);
				case DataType.UInt32:
				case DataType.BCD32:
					return typeof(UInt32);
				case DataType.Single:
					return typeof(Single);
				case DataType.String:
					return typeof(string);
				default:
					return typeof(object);
			}
		}

		internal override Type GetStorageType()
		{
			return GetValueType();
		}

		/// <summary>GE memory holds no structures.</summary>
		public override void GetStructuredValues(object o)
		{
			throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HWDataType", m_hwDataType);
		}
	}
}
