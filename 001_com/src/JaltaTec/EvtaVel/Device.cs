using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// Base of every protocol device: the settings a channel needs to reach the hardware
	/// (RoutePath, timeouts), its groups, and the dispatch of reads and writes either to the
	/// simulator of the derived device (Simulate set) or to the parent channel.
	/// </summary>
	[Serializable]
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public abstract class Device : IDisposable, ISerializable
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private Channel _parent;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool _simulate;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string _description = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string _label = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string _routePath = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected int _timeoutConnect = 2500;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected int _timeoutTransaction = 250;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected object _tag;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected ArrayList _groupList = new ArrayList();
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] private GroupCollection _groups;
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] private long _errors;
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _disposed;

		/// <summary>
		/// Set while a write is under way, so the group scan skips its refresh meanwhile.
		/// </summary>
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal bool _inSend;

		#endregion

		#region Constructors

		protected Device()
		{
		}

		/// <summary>
		/// Reads the base settings under either key set the derived devices write: the Logix one
		/// ("Emulate", "Label", ...) or the field-name one ("_simulate", "_label", ...).
		/// </summary>
		protected Device(SerializationInfo info, StreamingContext context)
		{
			foreach (SerializationEntry entry in info)
			{
				switch (entry.Name)
				{
					case "Emulate": case "_simulate": _simulate = (bool)entry.Value; break;
					case "Description": case "_description": _description = (string)entry.Value; break;
					case "Label": case "_label": _label = (string)entry.Value; break;
					case "RoutePath": case "_routePath": _routePath = (string)entry.Value; break;
					case "TimeoutConnect": case "_timeoutConnect": _timeoutConnect = (int)entry.Value; break;
					case "TimeoutTransaction": case "_timeoutTransaction": _timeoutTransaction = (int)entry.Value; break;
					case "Tag": case "_tag": _tag = entry.Value; break;
				}
			}
		}

		#endregion

		#region Properties

		[Browsable(false)]
		[ReadOnly(true)]
		[Description("Parent property, read-only. Set when the Device is added to a Channel's DeviceCollection.")]
		public Channel Parent
		{
			get { return _parent; }
			internal set { _parent = value; }
		}

		[Category("Device Information")]
		[Description("Gets or sets the label that is used to identify this device instance at runtime. It must be unique within its channel.")]
		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		[DefaultValue("")]
		[Category("Device Information")]
		[Description("Gets or sets the (informational) description to store with this component.")]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[Category("Device Settings")]
		[Description("Gets or sets the node address or routing path information that must be supplied to address the target device.")]
		public virtual string RoutePath
		{
			get { return _routePath; }
			set { _routePath = value; }
		}

		[DefaultValue(2500)]
		[Category("Device Settings")]
		[Description("Gets or sets the connection establishment timeout in milliseconds.")]
		public int TimeoutConnect
		{
			get { return _timeoutConnect; }
			set { _timeoutConnect = value; }
		}

		[DefaultValue(250)]
		[Category("Device Settings")]
		[Description("Gets or sets the transaction timeout in milliseconds.")]
		public int TimeoutTransaction
		{
			get { return _timeoutTransaction; }
			set { _timeoutTransaction = value; }
		}

		[DefaultValue(false)]
		[Category("Device Settings")]
		[Description("Gets or sets whether the device answers from its simulator (each Item's SimType) instead of the hardware.")]
		public bool Simulate
		{
			get { return _simulate; }
			set { _simulate = value; }
		}

		[DefaultValue(null)]
		[Description("Gets or sets user-defined data associated with the component.")]
		[Localizable(false)]
		[TypeConverter(typeof(StringConverter))]
		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		[Category("Device Collections")]
		[Description("Gets the group collection for this device.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual GroupCollection Groups
		{
			get { return _groups ?? (_groups = new GroupCollection(this)); }
		}

		[DefaultValue(0)]
		[Browsable(false)]
		[Description("Gets the number of communications errors of this device since the component was loaded.")]
		public long Errors
		{
			get { return _errors; }
			internal set { _errors = value; }
		}

		[Browsable(false)]
		internal bool IsDisposed
		{
			get { return _disposed; }
		}

		// The derived devices pass the same flag to Item.RaiseError under these names.
		internal bool IsSimulating { get { return IsDisposed; } }
		internal bool ItemException { get { return IsDisposed; } }
		internal bool RaiseItemEvents { get { return IsDisposed; } }
		internal bool WriteItemDataChanged { get { return IsDisposed; } }

		#endregion

		#region Simulation and dispatch

		internal protected abstract void SimRead(IList<Item> items, IList<Result> results);

		internal protected abstract void SimWrite(IList<Item> items, object[] values, IList<Result> results);

		/// <summary>
		/// Reads the items from the simulator or through the parent channel. The channels and
		/// simulators fill results by position, so one Result per item is added when missing.
		/// </summary>
		internal void Read(IList<Item> items, IList<Result> results)
		{
			while (results.Count < items.Count)
			{
				results.Add(new Result());
			}
			if (_simulate)
			{
				SimRead(items, results);
			}
			else
			{
				Parent.Transact(items, results, this);
			}
		}

		internal void Read(Item item, Result result)
		{
			Read(new Item[] { item }, new Result[] { result });
		}

		internal Task ReadAsync(Item item, Result result)
		{
			if (_simulate)
			{
				SimRead(new Item[] { item }, new Result[] { result });
				return Task.CompletedTask;
			}
			return Parent.TransactAsync(new Item[] { item }, new Result[] { result }, this);
		}

		internal void Write(Item item, object value, Result result)
		{
			_inSend = true;
			try
			{
				if (_simulate)
				{
					SimWrite(new Item[] { item }, new object[] { value }, new Result[] { result });
				}
				else
				{
					Parent.Transact(new Item[] { item }, new object[] { value }, new Result[] { result }, this);
				}
			}
			finally
			{
				_inSend = false;
			}
		}

		internal async Task WriteAsync(Item item, object value, Result result)
		{
			_inSend = true;
			try
			{
				if (_simulate)
				{
					SimWrite(new Item[] { item }, new object[] { value }, new Result[] { result });
				}
				else
				{
					await Parent.TransactAsync(new Item[] { item }, new object[] { value }, new Result[] { result }, this).ConfigureAwait(false);
				}
			}
			finally
			{
				_inSend = false;
			}
		}

		#endregion

		#region Events

		public delegate void ErrorEventHandler(object sender, DeviceEventArgs e);

		[Description("Event to indicate that a device error has occurred")]
		public event ErrorEventHandler Error;

		internal void FireError(DeviceEventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}
			ErrorEventHandler handler = Error;
			if (handler == null)
			{
				return;
			}
			// As in Channel.FireError: each subscriber gets its own marshalling and exception trap.
			foreach (Delegate d in handler.GetInvocationList())
			{
				var synchronizer = d.Target as ISynchronizeInvoke;
				try
				{
					if (synchronizer == null || !synchronizer.InvokeRequired)
					{
						d.DynamicInvoke(this, e);
					}
					else
					{
						synchronizer.BeginInvoke(d, new object[] { this, e });
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}
			}
		}

		#endregion

		#region ISerializable, IDisposable

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Emulate", _simulate);
			info.AddValue("Description", _description);
			info.AddValue("Label", _label);
			info.AddValue("RoutePath", _routePath);
			info.AddValue("TimeoutConnect", _timeoutConnect);
			info.AddValue("TimeoutTransaction", _timeoutTransaction);
			info.AddValue("Tag", _tag);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			if (disposing)
			{
				foreach (Group g in Groups)
				{
					g.Dispose();
				}
				Groups.Clear();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// A list of Groups kept in the owning device's list. Labels must be unique, and adding a
		/// group moves it out of any other device and sets its Parent.
		/// </summary>
		public class GroupCollection : IList
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private Device _owner;

			public GroupCollection(Device owner)
			{
				_owner = owner;
			}

			internal ArrayList InnerList { get { return _owner._groupList; } }

			public Group this[int index]
			{
				get
				{
					if (index < 0 || index >= InnerList.Count) { throw new ArgumentOutOfRangeException("index", "The zero-based index passed to GroupCollection is out of range."); }
					return (Group)InnerList[index];
				}
				set
				{
					if (index < 0 || index >= InnerList.Count) { throw new ArgumentOutOfRangeException("index", "The zero-based index passed to GroupCollection is out of range."); }
					InnerList[index] = value ?? throw new ArgumentNullException("Group");
				}
			}

			public int Add(Group group)
			{
				if (group == null) { throw new ArgumentNullException("group", "The group object that was passed to the Add method was null."); }
				lock (InnerList)
				{
					foreach (Group g in InnerList)
					{
						if (group.Label == g.Label) { throw new ArgumentException("GroupCollection already contains a Group with a Label of " + group.Label + ".", "group"); }
					}
					if (group.Parent != null) { group.Parent._groupList.Remove(group); }
					group.Parent = _owner;
					return InnerList.Add(group);
				}
			}

			public void Clear()
			{
				InnerList.Clear();
			}

			public bool Contains(Group group)
			{
				return IndexOf(group) != -1;
			}

			public int IndexOf(Group group)
			{
				if (group == null) { throw new ArgumentNullException("group"); }
				return InnerList.IndexOf(group, 0);
			}

			public void Insert(int index, Group group)
			{
				if (group == null) { throw new ArgumentNullException("group"); }
				if (index < 0 || index > InnerList.Count) { throw new ArgumentOutOfRangeException("index"); }
				if (group.Parent != null) { group.Parent._groupList.Remove(group); }
				group.Parent = _owner;
				InnerList.Insert(index, group);
			}

			public void Remove(Group group)
			{
				int index = InnerList.IndexOf(group, 0);
				if (index != -1) { RemoveAt(index); }
			}

			public void RemoveAt(int index)
			{
				if (index < 0 || index >= InnerList.Count) { throw new ArgumentOutOfRangeException("index"); }
				Group group = (Group)InnerList[index];
				InnerList.RemoveAt(index);
				group.Parent = null;
			}

			#region IList Members

			public bool IsFixedSize { get { return false; } }

			public bool IsReadOnly { get { return false; } }

			object IList.this[int index]
			{
				get { return this[index]; }
				set { this[index] = (Group)value; }
			}

			int IList.Add(object value) { return Add((Group)value); }

			bool IList.Contains(object value) { return Contains((Group)value); }

			int IList.IndexOf(object value) { return IndexOf((Group)value); }

			void IList.Insert(int index, object value) { Insert(index, (Group)value); }

			void IList.Remove(object value) { Remove((Group)value); }

			#endregion

			#region ICollection Members

			public int Count { get { return InnerList.Count; } }

			public bool IsSynchronized { get { return false; } }

			public object SyncRoot { get { return this; } }

			public void CopyTo(Array array, int index)
			{
				int count = InnerList.Count;
				for (int i = 0; i < count; i++) { array.SetValue(InnerList[i], i + index); }
			}

			#endregion

			public IEnumerator GetEnumerator()
			{
				return InnerList.GetEnumerator();
			}
		}
	}
}
