using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using JaltaTec.EvtaVel.AB.Logix.Data;

namespace JaltaTec.EvtaVel.AB.Logix
{
	[Serializable]
	[DesignTimeVisible(false)]
	[Description("The Item class is used to represent items which correspond to data memory in hardware devices (PLCs, instrumentation, etc.).")]
    public class Item : JaltaTec.EvtaVel.Item
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TagType _hwTagType;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort _sinfield = 0x00;
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _strLen = (int)0;
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DataKind _simType_internal = DataKind.SYSTEM_AUTO;
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _dataSize = 0;
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int laststamp = 0;
		private byte _keyWord = 0;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TagNameCache _dhaplus = new TagNameCache();
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<JaltaTec.EvtaVel.AB.Logix.Item.FieldLocation> _mapping = new List<FieldLocation>();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal object syncRoot = new object();
		

		/// <summary>
		/// Public constructor for allowing 0 argument construction of
		/// Item instances.
		/// </summary>
		public Item() : base()
		{
			this.HWTagName = "MyTag";
            this.Label = this.HWTagName;
            
            if (this.Description.Length == 0)
				this.Description = "The Logix Item class is used to represent items which correspond to data memory in hardware devices (PLC's, instrumentation, etc.).";
        }

        /// <summary>
        /// Public constructor for allowing first level clone construction of
        /// an Item instance.
        /// </summary>
        /// <param name="item">item Item instance to clone.</param>
        public Item(Item item) : base(item)
        {
            _simType_internal = item._simType_internal;
			_dataSize = item._dataSize;
			_sinfield = item._sinfield;
			laststamp = item.laststamp;
			_strLen = item._strLen;
			_keyWord = item._keyWord;
            this.HWTagName = item.HWTagName;
			this.HWTagType = item.HWTagType;
            
            if (this.Description.Length == 0)
				this.Description = "This Item class is used to represent items which correspond to data memory in hardware devices (PLC's, instrumentation, etc.).";
        }

        /// <summary>
		/// Public constructor for allowing 2 argument construction of
		/// Item instances.  This constructor automatically assumes the
		/// item has a single element in it (not a single dimension array).
        /// </summary>
        /// <param name="label">string user assigned item label.</param>
        /// <param name="hwTagName">string hardware tag name, corresponds to alias 
        /// hardware tag name.</param>
        /// <remarks>
		/// Item name properties are immutable with at least a 0-length string.
		/// Description properties are immutable with at least a 0-length string.
        /// </remarks>
		public Item(string label, string hwTagName) : base(label, hwTagName)
		{
            if (this.Description.Length == 0)
				this.Description = "This Item class is used to represent items which correspond to data memory in hardware devices (PLC's, instrumentation, etc.).";
		}
        
        /// <summary>
		/// Public constructor for allowing 3 argument construction of
		/// Item instances.
        /// </summary>
        /// <param name="label">string user assigned Item instance label.</param>
        /// <param name="hwTagName">string hardware tag name.</param>
        /// <param name="elements">int number of elements in the Item instance.</param>
        /// <remarks>
        /// Item name properties are immutable with at least a 0-length string.
        /// Description properties are immutable with at least a 0-length string.
        /// Elements is immutable.  If Elements is greater than 1 you are
        /// describing a single dimension array in the hardware devices.
        /// </remarks>
		public Item(string label, string hwTagName, int elements) : base(label, hwTagName, elements)
		{
            if (this.Description.Length == 0)
				this.Description = "This Item class is used to represent items which correspond to data memory in hardware devices (PLC's, instrumentation, etc.).";
		}

        /// <summary>
		/// Public constructor for allowing 4 argument construction of
		/// Item instances.
        /// </summary>
        /// <param name="label">string user assigned Item instance label.</param>
        /// <param name="hwTagName">string hardware tag name.</param>
        /// <param name="elements">int number of elements in the Item instance.</param>
		/// <param name="hwTagType">TagType the hardware tag type.</param>
		/// <remarks>
		/// Item name properties are immutable with at least a 0-length string.
		/// Description properties are immutable with at least a 0-length string.
		/// Elements is immutable.  If Elements is greater than 1 you are
		/// describing a single dimension array in the hardware devices.
		/// </remarks>
		public Item(string label, string hwTagName, int elements, TagType hwTagType) : base(label, hwTagName, elements)
		{
			this.HWTagType = hwTagType;
            if (this.Description.Length == 0)
				this.Description = "This Item class is used to represent items which correspond to data memory in hardware devices (PLC's, instrumentation, etc.).";
		}

		/// <summary>
		/// Constructor defined for serializable classes.  Classes using
		/// this function must support revision control across versions.
		/// </summary>
		/// <param name="info">SerializationInfo passed by runtime system.</param>
		/// <param name="context">StreamingContext passed by runtime system.</param>
#if NETCOREAPP3_0
#pragma warning disable SYSLIB0051 // Type or member is obsolete
#endif
		protected Item(SerializationInfo info, StreamingContext context) : base(info, context)
        {
			try
			{
				this._hwTagType = (TagType)info.GetValue("_hwTagType", _hwTagType.GetType());
			}
			catch
			{
			}
		}
#if NETCOREAPP3_0
		#pragma warning restore SYSLIB0051 // Type or member is obsolete
#endif

		/// <summary>
		/// Gets or sets the hardware tag name property.  Corresponds to the
		/// hardware tag name associated with this Item instance.  This field
		/// should correspond to a valid tag name in your hardware device.
		/// For controller tags, just use the tag name.  For program tags,
		/// syntax is program:&lt;program name&gt;.&lt;tag name&gt; (do not include brackets).
		/// </summary>
		[DefaultValue("MyTag"),
        Category ("Item Settings"),        
        DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),        
        Description("Gets or sets the hardware tag name property. Corresponds to the hardware tag name associated with this Item instance. This field should correspond to a valid tag name in your hardware device. For controller tags, just use the tag name. For program tags, syntax is program:<program name>.<tag name> (do not include brackets).")]
		public override string HWTagName
        {
            get 
            { 
                return base.HWTagName;
            }
            set
            {
                if ( value == base.HWTagName ) 
					return;

				_dhaplus.Parse(value.ToUpper());
				InternalType = DataKind.SYSTEM_AUTO;
				_sinfield = 0;
				_strLen = 0;
				base.HWTagName = value;
            }            
        }

		/// <summary>
		/// Gets or sets the hardware tag type property.  Corresponds to the
		/// data type for this Item on the hardware device.  Use AUTO if
		/// you are working with an atomic data type (SINT, INT, DINT, REAL,
		/// BOOL).  AUTO is not valid for STRING, TIMER, COUNTER, and CONTROL types.
		/// AUTO is not valid is the Device is set yo use simulation mode.
		/// </summary>
		[DefaultValue(typeof(TagType), "TagType.AUTO"),
        Category ("Item Settings"),        
		DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),        
		Description("Gets or sets the hardware tag type property. Corresponds to the data type for this Item on the hardware device. Use AUTO if you are working with an atomic data type (SINT, INT, DINT, REAL, BOOL). AUTO is not valid for STRING, TIMER, COUNTER, and CONTROL types. AUTO is not valid is the Device is set yo use simulation mode.")]
		public TagType HWTagType
		{
			get {return this._hwTagType;}
			set 
			{
				if (value == this._hwTagType)
					return;
				// changing type invalidates the internal type
				this.InternalType = DataKind.SYSTEM_AUTO;
				this._hwTagType = value;

				// values need to be rebuilt
				NeedsRefresh = true;
			}
		}

		/// <summary>
		/// Gets or sets internal hardware type.  The internal type
		/// differs from the HWTagType property in that the internal 
		/// type represents either the auto-discovered hardware tag
		/// type or the user entered hardware tag type.
		/// </summary>
		[DefaultValue(typeof(DataKind), "SystemType.AUTO"),        
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description("Gets or sets internal hardware type. The internal type differs from the HWTagType property in that the internal type represents either the auto-discovered hardware tag type or the user entered hardware tag type."),
		DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal DataKind InternalType
		{
			get {return this._simType_internal;}
			set 
			{
				if (value == this._simType_internal)
					return;
				this._simType_internal = value;

				// values need to be rebuilt
				NeedsRefresh = true;
			}
		}

		/// <summary>
		/// Gets the IsBoolArray property, read-only.  True means item is bool array type.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Description("Gets the IsBoolArray property, read-only. True means item is bool array type"),
		DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal bool IsBoolArray
		{
			get { return this._simType_internal == DataKind.FOURBYTE; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal byte ControllerFamily
		{
			get {return this._keyWord;}
			set {this._keyWord = value;}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal ushort StructureId
		{
			get {return this._sinfield;}
			set {this._sinfield = value;}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int StringLength
		{
			get {return this._strLen;}
			set {this._strLen = value;}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int DataSize
		{
			get {return this._dataSize;}
			set {this._dataSize = value;}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int StructureHash
		{
			get {return this.laststamp;}
			set {this.laststamp = value;}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal TagNameCache TagInfo
		{
			get {return this._dhaplus;}
			set {this._dhaplus = value;}
		}

		/// <summary>
		/// This function does build the values array.  It is invoked when
		/// using native I/O or the Device Simulator.  Device Simulator uses
		/// it to setup the array elements for each request.  The native I/O
		/// is pretty much static and only updated when the Item is read.  
		/// Once the request comes back the values array is rebuilt by
		/// the native I/O code to match what is needed by the underlying
		/// hardware tag as well as the system datatype needed by the hardware
		/// data mapping code.  
		/// 
		/// Exceptions: no specific exceptions thrown.
		/// </summary>
		internal override void LoadValues()
		{
			if (!this.NeedsRefresh)
				return;

			lock (this.syncRoot)
			{
				this.Timestamp = DateTime.Now;
				this.Quality = Quality.UNCERTAIN;
				this.values = new object[this.Elements];
				if (this._dhaplus.HasPrefix)		
				{
					this.values = new object[1];
					if (this.HWTagName.ToUpper() == "@@@CONTROLLER_NAME@@@")
					{
						this.values[0] = new byte[5];
						for (int i = 0; i < 5; i++)
							((byte[])this.values[0])[i] = 0;
					}
					else if (this.HWTagName.ToUpper() == "@@@CPU_INFO@@@")
					{
						this.values[0] = new byte[200];
						for (int i = 0; i < 200; i++)
							((byte[])this.values[0])[i] = 0;
					}
					return;
				}
				else 
				{	
					for (int i = 0; i < this.Elements; i++)
						this.values[i] = new object();
				}
				this.NeedsRefresh = false;
			}
		}

		/// <summary>
		/// This function call returns the SystemType of the data
		/// we are working with.  Simulation type is used if enabled
		/// defaults to "Automatic" setting.
		/// 
		/// Exceptions: no specific exceptions thrown.
		/// </summary>
		/// <returns>Type - the System.Type for the underlying hardware type.</returns>
        public override Type GetValueType()
        {
            if (this._dhaplus.HasBitIndex)		// return bool
                return typeof(bool);
			switch(this._simType_internal)
			{
				case DataKind.SYSTEM_AUTO:
					return typeof(DBNull);
				case DataKind.SYSTEM_BOOL:
					return typeof(bool);
				case DataKind.SYSTEM_INT32:
					return typeof(int);
				case DataKind.SYSTEM_INT64:
					return typeof(long);
				case DataKind.SYSTEM_INT16:
					return typeof(short);
				case DataKind.SYSTEM_FLOAT:
					return typeof(float);
				case DataKind.SYSTEM_INT8:
					return typeof(sbyte);
				case DataKind.SYSTEM_STRING:
					return typeof(string);
				case DataKind.SYSTEM_UINT8:
					return typeof(byte);
				case DataKind.SYSTEM_UINT16:
					return typeof(ushort);
				case DataKind.SYSTEM_UINT32:
					return typeof(uint);
				case DataKind.SYSTEM_UINT64:
					return typeof(ulong);
				case DataKind.SYSTEM_DOUBLE:
					return typeof(double);
                case DataKind.SYSTEM_DT:
                    return typeof(string);
				// request bits as BOOLs
				case DataKind.FOURBYTE:		
					return typeof(bool);
				default:
					return typeof(System.Object);
			}	
		}

		internal override Type GetStorageType()
		{
			switch(this._simType_internal)
			{
				case DataKind.SYSTEM_BOOL:
					return typeof(bool);
				case DataKind.SYSTEM_INT8:
					return typeof(sbyte);
				case DataKind.SYSTEM_INT16:
					return typeof(short);
				case DataKind.SYSTEM_INT32:
					return typeof(int);
				case DataKind.SYSTEM_INT64:
					return typeof(long);
				case DataKind.SYSTEM_FLOAT:
					return typeof(float);
				case DataKind.SYSTEM_UINT8:
					return typeof(byte);
				case DataKind.SYSTEM_UINT16:
					return typeof(ushort);
				case DataKind.SYSTEM_UINT32:
					return typeof(uint);
				case DataKind.SYSTEM_UINT64:
					return typeof(ulong);
				case DataKind.SYSTEM_DOUBLE:
					return typeof(double);
                case DataKind.SYSTEM_DT:
                    return typeof(string);
				// request bits as BOOLs
				case DataKind.FOURBYTE:		
					return typeof(bool);
				case DataKind.SYSTEM_STRING:
					return typeof(string);
				default:
					return typeof(System.Object);
			}	
		}
		
		/// <summary>
		/// Returns the number of bytes used by one element of the
		/// internal hardware type.
		/// </summary>
		internal int GetElementSize()
		{
			switch(this.InternalType)
			{
				case DataKind.SYSTEM_BOOL:
				case DataKind.SYSTEM_INT8:
				case DataKind.SYSTEM_UINT8:
					return 1;
				case DataKind.SYSTEM_INT16:
				case DataKind.SYSTEM_UINT16:
					return 2;
				case DataKind.SYSTEM_INT32:
				case DataKind.SYSTEM_FLOAT:
				case DataKind.SYSTEM_UINT32:
				case DataKind.FOURBYTE:
					return 4;
				case DataKind.SYSTEM_INT64:
				case DataKind.SYSTEM_UINT64:
				case DataKind.SYSTEM_DOUBLE:
					return 8;
				case DataKind.SYSTEM_STRING:
				case DataKind.SYSTEM_STRUCT:
					return this._strLen;
				case DataKind.SYSTEM_DT:
					return ((string[])this.cachedValue)[0].Length + 1;
				default:
					throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
			}
		}

		/// <summary>
		/// Method used for mapping user defined structure/class to the
		/// Values[] property of the Item. This method supports single structures
		/// and arrays of structures (classes.)
		/// </summary>
		/// <param name="o">Object single structure or object[] array of
		/// structures to map against.</param>
		public override void GetStructuredValues(object o)
		{
			lock(this.syncRoot)
			{
				// the mapping is only rebuilt when a different object is passed in
				int hash = o.GetHashCode();

				if (this.laststamp != hash)
				{
					// wipe out old mapping values if they exist, start fresh
					this._mapping.Clear();
					int offset = 0;

					// check for array types
					if (o.GetType().IsArray)
					{
						object[] arr = (object[])o;
						// the first element describes the layout of every element
						this.MeasureFields(arr[0], ref offset, this._keyWord);
					}
					else			// assume input structured/class
					{
						this.MeasureFields(o, ref offset, this._keyWord);
					}
					// mark that we've done the processing work on this Item instance.
					this.laststamp = hash;
				} // end if laststamp
			} // end lock

			if (o.GetType().IsArray)
			{
				object[] values = (object[])o;
				for (int i = 0; i < values.Length; i++)
				{
					int j = 0;
					byte[] buff = (byte[])this.Values[i];
					object ele = values[i];
					if (ele.GetType().BaseType == typeof(PDT) && ((PDT)ele).dtCode != this.StructureId)
						throw new ArgumentException("User structure PDT type does not match Item.HWTagType, verify structue decoration", "arrayObject");
					if (buff.Length != this.DataSize)
					{
						string siz = "Item mapping calculates data buffer needs to be " + buff.Length + ", user structure indicates " + this.DataSize + ".";
						throw new ArgumentException(siz, "arrayObject");
					}
					this.UnpackFields(ref ele, ref j, buff);
				} // end for
			} // end if IsArray
			else 
			{
				int j = 0;
				int count = ((byte[])this.Values[0]).Length * this.Values.Length;
				byte[] buff = new byte[count];
				for (int i = 0; i < this.Values.Length; i++)
					Buffer.BlockCopy((byte[])this.Values[i], 0, buff, i*((byte[])this.Values[0]).Length, ((byte[])this.Values[0]).Length);
				if (o.GetType().BaseType == typeof(PDT) && ((PDT)o).dtCode != this.StructureId)
					throw new ArgumentException("User structure PDT type does not match Item.HWTagType, verify structue decoration", "arrayObject");
				if (buff.Length != this.DataSize)
				{
					string siz = "Item mapping calculates data buffer needs to be " + buff.Length + ", user structure indicates " + this.DataSize + ".";
					throw new ArgumentException(siz, "arrayObject");
				}
				this.UnpackFields(ref o, ref j, buff);
			} // end else
		}

		/// <summary>
		/// Method is called by user object mapping methods (library clients)
		/// Library clients will pass the object to be mapped and the field 
		/// (as a referenced integer) to be tracked.  Once all of the fields
		/// for the object are processed the MeasureFields call is complete.  MeasureFields
		/// uses reflection to locate the fields and build the binary
		/// memory mapping information.
		/// </summary>
		/// <param name="a">object external object to be mapped.</param>
		/// <param name="b">int field or field offset currently being processed.</param>
		/// <param name="key">byte controller family, values above 26 align 64 bit fields on 8 bytes.</param>
		internal void MeasureFields(object a, ref int b/*field*/, byte key)
		{
			bool is_bigger_than_32 = false;
			FieldInfo[] props = a.GetType().GetFields();
			for (int f = 0; f < props.Length; f++)
			{
				FieldInfo info = props[f];

				// if field is an array, break it down atom by atom
				if (info.FieldType.IsArray)
				{
					if (b % 4 != 0)
						b = b + (4 - (b % 4));
					Array temp = info.GetValue(a) as Array;

					// BOOL arrays have special bit mapping
					if (info.FieldType == typeof(bool[]))
					{
						int bits = temp.Length;
						int currentByte = b;
						for (int i = 0; i < bits; i++)
						{
							int bit = i % 8;
							if (i != 0 && (i % 8) == 0)
								currentByte = currentByte + 1;
							this._mapping.Add(new FieldLocation(info.FieldType, currentByte, bit));
						}
						int size = ((bits - 1)/32 + 1) * 4;
						b = b + size;
					} // bool atomic

						// allow pad bytes in 4 byte alignment
					else if (info.FieldType == typeof(sbyte[]) || info.FieldType == typeof(byte[]))
					{
						this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
						int length = temp.Length;
						int pad = 0;
						if (!this._dhaplus.HasPrefix)
							pad = (4 - (length % 4))%4;
						b = b + length + pad;
					} // BytesOctects
					else if (info.FieldType == typeof(Int16[]) || info.FieldType == typeof(UInt16[]))
					{
						this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
						int length = temp.Length;
						int pad = 0;
						if (!this._dhaplus.HasPrefix)
							pad = (length & 1) * 2;
						b = b + (length * 2) + pad;
					} // Word16
					else if (info.FieldType == typeof(Int32[]) || info.FieldType == typeof(UInt32[]) || info.FieldType == typeof(float[]))
					{
						this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
						int length = temp.Length;
						b = b + (length * 4);
					} // Dword32
					else if (info.FieldType == typeof(Int64[]) || info.FieldType == typeof(UInt64[]) || info.FieldType == typeof(double[]))
					{
						if (key > 0x1a && b % 8 != 0)
							b = b + (8 - (b % 8));
						this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
						int length = temp.Length;
						b = b + (length * 8);	
						is_bigger_than_32 = true;
					} // LWord64
					else if (info.FieldType.IsClass)
					{
						int length = temp.Length;
						Array info_value = info.GetValue(a) as Array;
						for (int j = 0; j < length; j++)
						{
							if (b % 4 != 0)
								b = b + (4 - (b % 4));
							this.MeasureFields(info_value.GetValue(j), ref b, key);
						}
					} // sub class
				} // IsArray
				else if (info.FieldType == typeof(sbyte) || info.FieldType == typeof(byte))
				{
					this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
					b = b + 1;
				}
					// allow pad bytes in 2 byte alignment
				else if (info.FieldType == typeof(Int16) || info.FieldType == typeof(UInt16))
				{
					if ((b % 2) == 1)
						b = b + 1;
					this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
					b = b + 2;
				}
					// allow pad bytes in 4 byte alignment
				else if (info.FieldType == typeof(Int32) || info.FieldType == typeof(UInt32) || info.FieldType == typeof(float))
				{
					if (b % 4 != 0)
						b = b + (4 - (b % 4));
					this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
					b = b + 4;
				}
					// allow pad bytes in 4 or 8 byte alignment
				else if (info.FieldType == typeof(Int64) || info.FieldType == typeof(UInt64) || info.FieldType == typeof(double))
				{
					if (key > 0x1a)
					{
						if (b % 8 != 0)
							b = b + (8 - (b % 8));
					}
					else
					{
						if (b % 4 != 0)
							b = b + (4 - (b % 4));
					}
					this._mapping.Add(new FieldLocation(info.FieldType, b, 0));
					b = b + 8;
					is_bigger_than_32 = true;
				}
				else if (info.FieldType == typeof(bool))
				{
					int bitCount = 0;
					this._mapping.Add(new FieldLocation(info.FieldType, b, 0));		// start all bools on byte boundries
					bitCount++;

					// look for additional bits check for next bool in list, don't
					// look further for any other boundaries
					int j = f + 1;
					for (; j < props.Length; j++)
					{
						if (props[j].FieldType != typeof(bool))
							break;
						if ((bitCount % 8) == 0)
							b = b + 1;		
						int bit = (bitCount % 8);
						this._mapping.Add(new FieldLocation(info.FieldType, b, bit));
						bitCount++;
					}
					// -1 to subtract that last for loop ++j by one too many.
					f = (j-1);
					b = b + 1;			// always add a byte for bits
				} // Bool
				else if (info.FieldType.IsClass)
				{
					if (b % 4 != 0)
						b = b + (4 - (b % 4));
					this.MeasureFields(info.GetValue(a), ref b, key);
				}
			} // end for info
			// align the end of the mapping
			if (!this._dhaplus.HasPrefix && b % 4 != 0)
				b = b + (4 - (b % 4));
			if (is_bigger_than_32 && b % 8 != 0)
				b = b + (8 - (b % 8));
			this._dataSize = b;
		}

		/// <summary>
		/// Method used to release/reset the mapping algorithm.
		/// </summary>
		internal void ClearFieldLayout()
		{
			this._mapping.Clear();
		}

		/// <summary>
		/// Method used to stream/feed an array of objects into the Item.Values[] property
		/// after parsing data read from the host system. Each element represents
		/// a Value[] property for the Item.
		/// </summary>
		/// <param name="values">object[] list of unboxed values to stream into Values</param>
		internal void SetValues(object[] values)
		{
			if (this.disposed)
				return;

			if (values == null)
				throw new ArgumentNullException("values", "Mismatched array sizes in ItemInstance.FeedArrayValues");
			if (values.Length != this.Elements)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

			List<int> changes = new List<int>();
				
			lock (this.syncRoot)
			{
				// every element counts as changed while the quality is not good
				if (this.Quality != Quality.GOOD)
				{
					for (int i = 0; i < this.Elements; i++)
						changes.Add(i);
				}
				else if (this.InternalType != DataKind.SYSTEM_STRUCT)
				{
					for (int i = 0; i < this.Elements; i++)
					{
						if (!this.values[i].Equals(values[i]))
							changes.Add(i);
					}
				}
				else
				{
					for (int i = 0; i < this.Elements; i++)
					{
						bool val = false;
						if (this.Values[i].GetType() == typeof(byte[]))
						{
							IList temp = this.Values[i] as IList;
							if (temp != null && temp.Count != this._strLen) 
								val = true;
							else
								val = !ByteArrayComparer.ByteArraysEqual((byte[])this.Values[i], (byte[])values[i]);
						}
						else
							val = true;
						
						if (val)
							changes.Add(i);
					}
				}
				if (this.values.Length == this.Elements)
					Array.Copy(values, this.values, this.Elements);
				else
					this.values = values;			// start fresh
				MarkGood(changes);
			} // end lock
		}

		/// <summary>
		/// Method used to stream/feed an array of objects into the Item values
		/// when using the Device Simulator. Each element represents
		/// a value for the Item.
		/// </summary>
		/// <param name="values">object[] list of unboxed values to stream into the Item</param>
		internal void SetSimulatedValues(object[] values)
		{
			if (this.disposed)
				return;

			if (values == null)
				throw new ArgumentNullException("values", "Mismatched array sizes in ItemInstance.FeedDevSimArrayValues");
			if (values.Length != this.Elements)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));

			this.SimDataChangedIndexList.Clear();
			
			lock (this.syncRoot)
			{
				this.LoadValues();
				if (this.InternalType != DataKind.SYSTEM_STRUCT)
				{
					for (int i = 0; i < this.Elements; i++)
					{
						if (values[i] == null)
							values[i] = this.values[i];
						if (this.Quality != Quality.GOOD || !this.values[i].Equals(values[i]))
							this.SimDataChangedIndexList.Add(i);
					}
				}
				else
				{
					for (int i = 0; i < this.Elements; i++)
					{
						bool val = false;
						if (this.Values[i].GetType() == typeof(byte[]))
						{
							IList temp = this.Values[i] as IList;
							if (temp != null && temp.Count != this._strLen) 
								val = true;
							else
								val = !ByteArrayComparer.ByteArraysEqual((byte[])this.Values[i], (byte[])values[i]);
						}
						else
							val = true;
						
						if (val)
							this.SimDataChangedIndexList.Add(i);
					}
				}
				if (this.values.Length == this.Elements)
					Array.Copy(values, this.values, this.Elements);
				else
					this.values = values;			// start fresh
			} // end lock
		}

		/// <summary>
		/// Method used to write the fields of a user structure into a byte[] buffer
		/// to be sent to the host system, using the mapping information built by MeasureFields.
		/// </summary>
		/// <param name="values">object reference to the user structure to read values from</param>
		/// <param name="ptr">int pointer used by this method - pass in a pointer reference to an integer</param>
		/// <param name="abc_data">byte[] reference buffer to write values to</param>
		internal void PackFields(ref object values, ref int ptr, ref byte[] abc_data)
		{
			// grab the public fields
			Type tipo = values.GetType();
			FieldInfo[] props;
			if (tipo.IsArray)
			{
				tipo = ((object[])values)[0].GetType();
				props = tipo.GetFields();
			}
			else
				props = tipo.GetFields();

			// for every field in our class, determine its data type
			foreach (FieldInfo info in props)
			{
				// Watch out for nested class/structures (pocs objects)
				if (info.FieldType == typeof(bool))
				{
					FieldLocation map_info = this._mapping[ptr];
					if (((bool)info.GetValue(values)))
						abc_data[map_info.ByteOffset] |= (byte)(1 << map_info.BitIndex);
					else
						abc_data[map_info.ByteOffset] &= (byte)(~(1 << map_info.BitIndex));
					ptr = ptr + 1;
				} //	bool
				if (info.FieldType == typeof(bool[]))
				{
					bool[] bits = (bool[])info.GetValue(values);
					for (int i = 0; i < bits.Length; i++)
					{
						FieldLocation map_info = this._mapping[ptr++];
						if (bits[i])
							abc_data[map_info.ByteOffset] |= (byte)(1 << map_info.BitIndex);
						else
							abc_data[map_info.ByteOffset] &= (byte)(~(1 << map_info.BitIndex));
					}
				} // bool array
				else if (info.FieldType == typeof(sbyte))
				{
					FieldLocation map_info = this._mapping[ptr];
					sbyte temp = (sbyte)info.GetValue(values);
					abc_data[map_info.ByteOffset] = (byte)temp;
					ptr = ptr + 1;
				} 	// sbyte
				else if (info.FieldType == typeof(sbyte[]))
				{
					FieldLocation map_info = (FieldLocation)this._mapping[ptr];
					sbyte[] temp = (sbyte[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length);
					ptr = ptr + 1;
				} 	// sbyte array		
				else if (info.FieldType == typeof(byte))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte temp = (byte)info.GetValue(values);
					abc_data[map_info.ByteOffset] = temp;
					ptr = ptr + 1;
				} 	// byte
				else if (info.FieldType == typeof(byte[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = (byte[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length);
					ptr = ptr + 1;
				} 	// byte array
				else if (info.FieldType == typeof(Int16))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((Int16)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 2);
					ptr = ptr + 1;
				} 	// Int16
				else if (info.FieldType == typeof(Int16[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Int16[] temp = (Int16[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 2);
					ptr = ptr + 1;
				} 	// Int16 array
				else if (info.FieldType == typeof(UInt16))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((UInt16)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 2);
					ptr = ptr + 1;
				} 	// UInt16
				else if (info.FieldType == typeof(UInt16[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					UInt16[] temp = (UInt16[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 2);
					ptr = ptr + 1;
				} 	// UInt16 array
				else if (info.FieldType == typeof(Int32))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((Int32)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 4);
					ptr = ptr + 1;
				} 	// Int32
				else if (info.FieldType == typeof(Int32[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Int32[] temp = (Int32[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 4);
					ptr = ptr + 1;
				} 	// Int32 array
				else if (info.FieldType == typeof(UInt32))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((UInt32)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 4);
					ptr = ptr + 1;
				} 	// UInt32
				else if (info.FieldType == typeof(UInt32[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					UInt32[] temp = (UInt32[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 4);
					ptr = ptr + 1;
				} 	// UInt32 array
				else if (info.FieldType == typeof(Int64))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((Int64)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 8);
					ptr = ptr + 1;
				} 	// Int64
				else if (info.FieldType == typeof(Int64[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Int64[] temp = (Int64[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 8);
					ptr = ptr + 1;
				} 	// Int64 array
				else if (info.FieldType == typeof(UInt64))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((UInt64)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 8);
					ptr = ptr + 1;
				} 	// UInt64
				else if (info.FieldType == typeof(UInt64[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					UInt64[] temp = (UInt64[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 8);
					ptr = ptr + 1;
				} 	// UInt64 array
				else if (info.FieldType == typeof(float))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((float)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 4);
					ptr = ptr + 1;
				} 	// float
				else if (info.FieldType == typeof(float[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					float[] temp = (float[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 4);
					ptr = ptr + 1;
				} 	// float array
				else if (info.FieldType == typeof(double))
				{
					FieldLocation map_info = this._mapping[ptr];
					byte[] temp = BitConverter.GetBytes((double)info.GetValue(values));
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, 8);
					ptr = ptr + 1;
				} 	// double
				else if (info.FieldType == typeof(double[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					double[] temp = (double[])info.GetValue(values);
					Buffer.BlockCopy(temp, 0, abc_data, map_info.ByteOffset, temp.Length * 8);
					ptr = ptr + 1;
				} 	// double array
				else if (info.FieldType.IsClass)
				{
					if (info.FieldType.IsArray)
					{
						Array temp = info.GetValue(values) as Array;
						for (int i = 0; i < temp.Length; i++)
						{
							object tmp_val = temp.GetValue(i);
							this.PackFields(ref tmp_val, ref ptr, ref abc_data);
						}
					}
					else
					{
						object tmp_val = (object)info.GetValue(values);
						this.PackFields(ref tmp_val, ref ptr, ref abc_data);
					}
				}
			}
		}

		internal void UnpackFields(ref object values, ref int ptr, byte[] abc_data)
		{
			// grab the public fields
			Type tipo = values.GetType();
			FieldInfo[] props;
			if (tipo.IsArray)
				props = tipo.GetElementType().GetFields();
			else
				props = tipo.GetFields();

			// for every field in our class, determine its data type
			foreach (FieldInfo info in props)
			{
				// Watch out for nested class/structures (pocs objects)
				if (info.FieldType == typeof(bool))
				{
					FieldLocation map_info = this._mapping[ptr];
					if ((abc_data[map_info.ByteOffset] & (1 << map_info.BitIndex)) == (1 << map_info.BitIndex))
						info.SetValue(values, true);
					else
						info.SetValue(values, false);
					ptr = ptr + 1;
				} 	// bool
				if (info.FieldType == typeof(bool[]))
				{
					Array temp = info.GetValue(values) as Array;
					bool[] bits = new bool[temp.Length];
					for (int i = 0; i < temp.Length; i++)
					{
						FieldLocation map_info = this._mapping[ptr++];
						if ((abc_data[map_info.ByteOffset] & (1 << map_info.BitIndex)) == (1 << map_info.BitIndex))
							bits[i] = true;
						else
							bits[i] = false;
					}
					info.SetValue(values, bits);
				} 	// bool array
				else if (info.FieldType == typeof(sbyte))
				{
					FieldLocation map_info = (FieldLocation)this._mapping[ptr];
					info.SetValue(values, (sbyte)abc_data[map_info.ByteOffset]);
					ptr = ptr + 1;
				} 	// sbyte
				else if (info.FieldType == typeof(sbyte[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					sbyte[] temp2 = new sbyte[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// sbyte array		
				else if (info.FieldType == typeof(byte))
				{
					FieldLocation map_info = this._mapping[ptr];
					info.SetValue(values, abc_data[map_info.ByteOffset]);
					ptr = ptr + 1;
				} 	// byte
				else if (info.FieldType == typeof(byte[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					byte[] temp2 = new byte[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// byte array
				else if (info.FieldType == typeof(Int16))
				{
					FieldLocation map_info = this._mapping[ptr];
					Int16 temp = (Int16)BitConverter.ToInt16(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// Int16
				else if (info.FieldType == typeof(Int16[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					Int16[] temp2 = new Int16[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*2);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// Int16 array
				else if (info.FieldType == typeof(UInt16))
				{
					FieldLocation map_info = this._mapping[ptr];
					UInt16 temp = (UInt16)BitConverter.ToUInt16(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// UInt16
				else if (info.FieldType == typeof(UInt16[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					UInt16[] temp2 = new UInt16[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*2);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// UInt16 array
				else if (info.FieldType == typeof(Int32))
				{
					FieldLocation map_info = this._mapping[ptr];
					Int32 temp = (Int32)BitConverter.ToInt32(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// Int32
				else if (info.FieldType == typeof(Int32[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					Int32[] temp2 = new Int32[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*4);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// Int32 array
				else if (info.FieldType == typeof(UInt32))
				{
					FieldLocation map_info = this._mapping[ptr];
					UInt32 temp = (UInt32)BitConverter.ToUInt32(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// UInt32
				else if (info.FieldType == typeof(UInt32[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					UInt32[] temp2 = new UInt32[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*4);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// UInt32 array
				else if (info.FieldType == typeof(Int64))
				{
					FieldLocation map_info = this._mapping[ptr];
					Int64 temp = (Int64)BitConverter.ToInt64(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// Int64
				else if (info.FieldType == typeof(Int64[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					Int64[] temp2 = new Int64[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*8);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// Int64 array
				else if (info.FieldType == typeof(UInt64))
				{
					FieldLocation map_info = this._mapping[ptr];
					UInt64 temp = (UInt64)BitConverter.ToUInt64(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// UInt64
				else if (info.FieldType == typeof(UInt64[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					UInt64[] temp2 = new UInt64[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*8);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// UInt64 array
				else if (info.FieldType == typeof(float))
				{
					FieldLocation map_info = this._mapping[ptr];
					float temp = (float)BitConverter.ToSingle(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// Single
				else if (info.FieldType == typeof(float[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					float[] temp2 = new float[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*4);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// Single array
				else if (info.FieldType == typeof(double))
				{
					FieldLocation map_info = this._mapping[ptr];
					double temp = (double)BitConverter.ToDouble(abc_data, map_info.ByteOffset);
					info.SetValue(values, temp);
					ptr = ptr + 1;
				} 	// Double
				else if (info.FieldType == typeof(double[]))
				{
					FieldLocation map_info = this._mapping[ptr];
					Array temp = info.GetValue(values) as Array;
					double[] temp2 = new double[temp.Length];
					Buffer.BlockCopy(abc_data, map_info.ByteOffset, temp2, 0, temp.Length*8);
					info.SetValue(values, temp2);
					ptr = ptr + 1;
				} 	// Double array
				else if (info.FieldType.IsClass)
				{
					if (info.FieldType.IsArray)
					{
						Array temp = info.GetValue(values) as Array;
						for (int i = 0; i < temp.Length; i++)
						{
							object tmp_val = temp.GetValue(i);
							this.UnpackFields(ref tmp_val, ref ptr, abc_data);
						}
					}
					else
					{
						object tmp_val = (object)info.GetValue(values);
						this.UnpackFields(ref tmp_val, ref ptr, abc_data);
					}
				}
			}
		}

		/// <summary>
		/// Method used by system serialization services.
		/// </summary>
		/// <param name="info">SerializationInfo instance used to hold property data in a
		/// serializable format.</param>
		/// <param name="context">StreamingContext used to temporary storage during serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_hwTagType", this._hwTagType);
		}

		// scratch pad item for building internal structure mapping
		internal class FieldLocation
		{
            public Type FieldType;
			public int ByteOffset = 0;
			public int BitIndex = 0;

			public FieldLocation(Type tipo, int a, int b)
			{
				this.FieldType = tipo;
				this.ByteOffset = a;
				this.BitIndex = b;
			}
		}

	}
}
