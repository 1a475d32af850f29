using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel
{
	[Serializable]
	public abstract partial class Channel : IDisposable, ISerializable
	{
		#region Protected fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private ASCommIot parent;
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected DeviceCollection _devices;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected object _tag;
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] private long transactions;
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] private long errors;
		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool disposed;

		#endregion

		#region internal fields

		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ChannelSession session;

		#endregion

		#region protected fields

		[NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool _licenseValid;
		internal ChannelState channelState = new ChannelState();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ArrayList deviceList = new ArrayList();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string _label = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string _description = "";
		#endregion

		/// <summary>
		/// Synchronous transaction over items for the given device; derived channels fill results
		/// in the same order as items, one result per item.
		/// </summary>
		internal abstract void Transact(
			System.Collections.Generic.IList<Item> items,
			System.Collections.Generic.IList<Result> results,
			Device device);

		/// <summary>
		/// Async form of the read transaction; same contract as the synchronous overload.
		/// </summary>
		internal abstract Task TransactAsync(
			System.Collections.Generic.IList<Item> items,
			System.Collections.Generic.IList<Result> results,
			Device device);

		/// <summary>
		/// Transaction that carries values alongside items, one value per item by position; results
		/// are filled per item.
		/// </summary>
		internal abstract void Transact(
			System.Collections.Generic.IList<Item> items,
			Object[] values,
			System.Collections.Generic.IList<Result> results,
			Device device);

		/// <summary>
		/// Async form of the value-carrying transaction; same contract as the synchronous overload.
		/// </summary>
		internal abstract Task TransactAsync(
			System.Collections.Generic.IList<Item> items,
			Object[] values,
			System.Collections.Generic.IList<Result> results,
			Device device);

			//===============================================
			public Channel()
		{
			// Field initializers run before this body, but _devices has no initializer, so this
			// check always creates the collection here.
			if (_devices == null)
			{
				_devices = new DeviceCollection(this);	
			}
		}

		//===============================================
		protected Channel(
			SerializationInfo info,
			StreamingContext context)
		{
			// The serialization constructor runs no field initializers for [NonSerialized] state,
			// so the collection must be created here before use.
			if (_devices == null)
			{
				_devices = new DeviceCollection(this);
			}
			// Label and description are read back unconditionally, so a stream without these
			// entries makes construction throw.
			_label		= info.GetString(ResourceStrings2.Lookup(15202));
			_description= info.GetString(ResourceStrings2.Lookup(14890));
			// Tag is optional in the stream; a missing or unreadable entry is swallowed and leaves
			// _tag null instead of failing deserialization.
			try
			{
				_tag = info.GetValue(ResourceStrings2.Lookup(9527), typeof(object));
			}
			catch
			{

			}
		}

		//===============================================
		/* IsDisposed property */
		[ReadOnly(true)]
		[Browsable(false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[Description("Parent property, read-only. Set by the ASComm class when a Channel is added to ASComm's ChannelCollection.")]
		internal bool IsDisposed
		{
			// Set once by Dispose and never cleared, so FireError stays silent for the rest of the
			// object's life.
			get { return disposed; }
		}

		//===============================================
		/* Parent property */
		[ReadOnly(true)]
		[Browsable(false)]
		[Description("Parent property, read-only. Set by the ASComm class when a Channel is added to ASComm's ChannelCollection.")]
		public ASCommIot Parent
		{
			get { return parent; }
			// Only code in this assembly sets the parent; outside callers see it read-only.
			internal set { parent = value; }
		}

		//===============================================
		/* Devices property */
		[Category("Channel Collections")]
		[Description("The device collection for this channel.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual DeviceCollection Devices
		{
			// Lazily rebuilds the wrapper if _devices is null, so Devices never returns null; the
			// wrapper holds no items itself, it reads deviceList.
			get { return _devices ?? (_devices = new DeviceCollection(this)); }
		}

		//===============================================
		/* Label property */
		[Category("Channel Information")]
		[Description("Gets or sets the label that is used to identify this channel instance at runtime. This property cannot be blank and must be unique.")]
		public string Label
		{
			get { return _label; }
			// No check for blank or duplicate values is made here despite the documented rule;
			// uniqueness across channels is not enforced by this setter.
			set { _label = value; }
		}

		//===============================================
		/* Description property */
		[DefaultValue("")]
		[Category("Channel Information")]
		[Description("Gets or sets the (informational) description to store with this component. This property is optional and any alphanumeric value is allowed.")]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		//===============================================
		/* Transactions property */
		[DefaultValue(0)]
		[Description("Gets the number of communications transactions that have occurred since the component was loaded.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public long Transactions
		{
			get { return transactions; }
			// Only code in this assembly advances the counter; there is no lock, so concurrent
			// increments are not atomic.
			internal set { transactions = value; }
		}

		/* Tag property */
		/// <summary>
		/// Gets or sets user-defined data associated with the component.
		/// </summary>
		[DefaultValue(null)]
		[Description("Gets or sets user-defined data associated with the component.")]
		[Localizable(false)]
		[TypeConverter(typeof(StringConverter))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public object Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		//===============================================
		/* Errors property */
		[DefaultValue(0)]
		[Description("Gets the number of communications errors that have occurred since the component was loaded.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public long Errors
		{
			get { return errors; }
			// Written only by assembly code; like Transactions it is a plain long with no
			// interlocked update.
			internal set { errors = value; }
		}

		//===============================================
		/* ClearCounters method */
		public void ClearCounters()
		{
			// Both counters are reset together; a concurrent increment between the two writes can
			// survive the reset.
			errors = transactions = 0;
		}

		//===============================================
		private void InvokeHandler(
			Delegate handler,
			params object[] args)
		{
			// Guards against a null entry so that a failed invocation list lookup cannot throw
			// here.
			if (handler == null)
			{
				return;
			}
			// Subscribers whose target is a UI-style synchronizer are marshalled to their own
			// thread; all others run on the caller's thread.
			var synchronizer = handler.Target as ISynchronizeInvoke;
			if (synchronizer == null || !synchronizer.InvokeRequired)
			{
				// Exceptions thrown by a handler are only traced, so one failing subscriber never
				// stops the others or the calling transaction.
				try
				{
					handler.DynamicInvoke(args);
				}
				catch (Exception ex1)
				{
					Trace.WriteLine(ex1.Message);
				}
			}
			else
			{
				try
				{
					// BeginInvoke returns at once, so handlers on another thread run
					// asynchronously and may see the event after FireError has returned.
					synchronizer.BeginInvoke(handler, args);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine(ex2.Message);
				}
			}
		}

		//===============================================
		/* FireError method */
		protected internal void FireError(ChannelEventArgs e)
		{
			// After Dispose no notifications are raised, even if subscribers remain attached.
			if (IsDisposed)
			{
				return;
			}

			// Reads the backing event once; a subscriber removed on another thread after this
			// check can still be called from the list taken next.
			if (errorRaised == null)										return;

			// Each delegate is invoked separately so that each one gets its own thread marshalling
			// and its own exception trap.
			foreach (Delegate o in errorRaised.GetInvocationList())			InvokeHandler(o, this, e);
		}

		//Public Events
		/* Error event */
		/// <summary>
		/// Event to indicate that a channel error has occurred
		/// </summary>
		[Description("Event to indicate that a channel error has occurred")]
		public event ErrorEventHandler Error 
		{add{errorRaised+=value;}remove{errorRaised-=value;}}
		/// <summary>
		/// Private backing event behind the public Error accessors, so FireError can walk the
		/// invocation list directly.
		/// </summary>
		private event ErrorEventHandler errorRaised;

		//===============================================
		/* GetObjectData method */
		public virtual void GetObjectData(
			SerializationInfo info,
			StreamingContext context)
		{
			// Keys written here differ from the lookup keys the deserialization constructor reads,
			// so a round trip depends on both lookups resolving to the same names.
			info.AddValue(	ResourceStrings2.Lookup(2942),		_label);
			info.AddValue(	ResourceStrings2.Lookup(2863),		_description);
			// Tag is stored as object, so its runtime type must itself be serializable or
			// serialization fails.
			info.AddValue(	ResourceStrings2.Lookup(1129),		_tag);
		}

		//===============================================
		/* Dispose method */
		/// <summary>
		/// Dispose this Channel instance.
		/// </summary>
		protected virtual void Dispose(
			bool disposing)
		{
			// Guards against repeated Dispose calls; the flag is set before any cleanup so
			// re-entry during cleanup also returns.
			if (disposed)
			{
				return;
			}
			disposed = true;
			// Managed resources are touched only on the explicit path; the finalizer path leaves
			// devices and session alone.
			if (disposing)
			{
				// Every device is disposed before the list is emptied, so removed devices cannot
				// outlive the channel's resources.
				foreach (Device o in Devices)
				{
					o.Dispose();
				}
				Devices.Clear();
				// The session is nulled after disposal so later code sees no session instead of a
				// disposed one.
				if (session != null)
				{
					session.Dispose();
					session = null;
				}
			}
		}

		//===============================================
		/* Dispose method */
		public void Dispose()
		{
			Dispose(true);
			// Cleanup is done, so the finalizer need not run.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Represents a collection of <see cref="Device">Device</see> classes.
		/// </summary>
		public class DeviceCollection : IList, ICollection, IEnumerable
		{
			/// <summary>
			/// The collection keeps no list of its own; every operation goes through the owner's
			/// deviceList.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)] private Channel owner;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal ArrayList DeviceList
			{
				get { return owner.deviceList; }
			}

			public DeviceCollection(Channel owner)
			{
				this.owner	= owner;
			}
			/// <summary>
			/// Gets or sets the element with the specified index. For the set accessor, the passed in value
			/// must derive from <see cref="Device">Device</see> class.
			/// </summary>
			/// <param name="index">The index of the element to get or set.</param>
			/// <returns>The element at the specified index.</returns>
			public Device this[int index]
			{
				get
				{
					// Bounds check is made outside the lock, so a concurrent removal can still
					// make the access fail.
					if (index < 0 || index >= DeviceList.Count)
					{
						throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(5518), ResourceStrings2.Lookup(5279));
					}
					return (Device) DeviceList[index];
				}
				set
				{
					if (index < 0 || index >= DeviceList.Count)
					{
						throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(15338), ResourceStrings2.Lookup(15128));
					}
					// Replacing an entry skips the type, label and parent checks that Add makes,
					// and the old device keeps its Parent.
					DeviceList[index] = value ?? throw new ArgumentNullException(ResourceStrings2.Lookup(9354));
				}
			}

			/// <summary>
			/// Adds a Device class to the collection.
			/// </summary>
			/// <param name="device">The <see cref="Device">Device</see> to add.</param>
			/// <returns>The position into which the new element was inserted.</returns>
			public int Add(Device device)
			{
				// Each known channel type only accepts its own device type; a channel of any other
				// type accepts any Device.
				if (owner is AB.Legacy.Net.Channel)
				{
					if (!(device is AB.Legacy.Device))
					{
						throw new ArgumentException(ResourceStrings2.Lookup(5158));
					}
				}
				else if (owner is AB.Logix.Net.Channel)
				{
					if (!(device is AB.Logix.Device))
					{
						throw new ArgumentException(ResourceStrings2.Lookup(5158));
					}
				}
				else if (owner is GE.SRTP.Net.Channel)
				{
					if (!(device is GE.SRTP.Device))
					{
						throw new ArgumentException(ResourceStrings2.Lookup(5158));
					}
				}
				else if (owner is MB.Client.Net.Channel)
				{
					if (!(device is MB.Client.Device))
					{
						throw new ArgumentException(ResourceStrings2.Lookup(5158));
					}
				}
				else if (owner is SI.S7.Net.Channel)
				{
					if (!(device is SI.S7.Device))
					{
						throw new ArgumentException(ResourceStrings2.Lookup(5158));
					}
				}

				//don't allow duplicate labels
				lock (DeviceList)
				{
					// Label comparison is ordinal and case-sensitive, so "Dev1" and "dev1" may
					// both be added.
					foreach (Device tmp in DeviceList)
					{
						if (device.Label == tmp.Label)
						{
							throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL));
						}
					}
					// Parent is set only after the duplicate check passes, so a rejected device
					// keeps its old parent.
					device.Parent = owner;
					return DeviceList.Add(device);
				}	
			}

			/// <summary>
			/// Add an array of Device classes to the device collection.
			/// </summary>
			/// <param name="devices">The array of devices to add to the collection.</param>
			public void AddRange(Device[] devices)
			{
				//don't allow duplicate labels
				lock (DeviceList)
				{
					// A duplicate found partway through throws after earlier devices already had
					// Parent set but before any were added, leaving those parents pointing at this
					// channel.
					foreach (Device device in devices)
					{
						// Only existing entries are checked; two devices with the same label
						// inside the array itself are both added. The type check made by Add is
						// also skipped here.
						foreach (Device tmp in DeviceList)
						{
							if (device.Label == tmp.Label)
							{
								throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL));
							}
						}
						device.Parent = owner;
					}
					DeviceList.AddRange(devices); 
				}	
			}

			/// <summary>
			/// Gets a value indicating if the collection is a fixed size.
			/// </summary>
			/// <returns><see langword="true">true</see> if the collection is fixed in size else <see langword="false">false</see>.</returns>
			public bool IsReadOnly
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Removes the element at the specified index.
			/// </summary>
			/// <param name="index">The index of the element to remove</param>
			public void RemoveAt(int index)
			{
				// Bounds are checked before taking the lock, so the index may be stale by the time
				// the removal runs.
				if (index < 0 || index >= DeviceList.Count)
				{
					throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(2982));
				}
				
				lock(DeviceList)
				{
					// The device is taken before removal so its Parent can be cleared afterwards.
					var del = ((Device) DeviceList[index]);
					DeviceList.RemoveAt(index);
					del.Parent		= null;
				}
			}

			/// <summary>
			/// Insert the specified Device class into the collection at the specified index position.
			/// </summary>
			/// <param name="index">The position into which the new element should be inserted.</param>
			/// <param name="device">The Device class to insert into the collection.</param>
			public void Insert(int index, Device device)
			{
				if (device == null)
				{
					throw new ArgumentNullException(ResourceStrings2.Lookup(2932));
				}
				// Index equal to Count is allowed and appends at the end.
				if (index < 0 || index > DeviceList.Count)
				{
					throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(2584));
				}
				
				//don't allow duplicate labels
				lock(DeviceList)
				{
					foreach (Device tmp in DeviceList)
					{
						if (device.Label == tmp.Label)
						{
							throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL));
						}
					}
					// Insert checks labels but not the device type that Add checks.
					device.Parent		= owner;
					DeviceList.Insert(index,	device);
				}
			}

			/// <summary>
			/// Removes the specified device from the collection.
			/// </summary>
			/// <param name="device"></param>
			public void Remove(Device device)
			{
				// The lock is re-entered by RemoveAt on the same thread; Monitor locks are
				// reentrant so this does not deadlock.
				lock(DeviceList)
				{
					var idx	= DeviceList.IndexOf(device);
					if (idx != -1)
					{
						RemoveAt(idx);
						// Repeats what RemoveAt already did; Parent is null either way.
						device.Parent	= null;
					}
				}
			}

			//===============================================
			/* Contains method */
			/// <summary>
			/// Determines whether the collection contains the specified device.
			/// </summary>
			/// <param name="device">The device for which to search.</param>
			/// <returns><see langword="true">true</see> - the specified device is in the collection, otherwise <see langword="false">false</see>.</returns>
			public bool Contains(Device device)
			{
				// A null device throws from IndexOf instead of returning false.
				return (IndexOf(device) != -1);
			}

			//===============================================
			/* Clear method */
			/// <summary>
			/// Removes all elements from the collection.
			/// </summary>
			public void Clear()
			{
				lock(DeviceList)
				{
					// Cleared devices keep their Parent and are not disposed here; Dispose handles
					// the disposal itself.
					DeviceList.Clear();
				}
			}

			//===============================================
			/// <summary>
			/// Gets the position of the specified Device class.
			/// </summary>
			/// <param name="value">The Device class for which to search.</param>
			/// <returns>Index of Device if found in the collection, else -1.</returns>
			public int IndexOf(Device value)
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings2.Lookup(2504));
				}
				lock(DeviceList)
				{
					// Finds by Equals, so a device type that overrides Equals can match a
					// different instance.
					return DeviceList.IndexOf(value, 0);
				}
			}

			//===============================================
			/* IsFixedSize */
			/// <summary>
			/// Gets a value indicating if the collection is a fixed size.
			/// </summary>
			/// <returns><see langword="true">true</see> if the collection is fixed in size else <see langword="false">false</see>.</returns>
			public bool IsFixedSize
			{
				get
				{
					return false;
				}
			}

			//===============================================
			/* IList */
			object IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					this[index] = (Device) value;
				}
			}

			//===============================================
			/* IList.Add method */
			int IList.Add(object a)
			{
				if (a == null)
				{
					throw new ArgumentNullException(ResourceStrings2.Lookup(2555), ResourceStrings2.Lookup(2058));
				}
				var device = (Device) a;
				// An empty label gets the first free name formed by a fixed prefix and a counter
				// starting at 1, for example prefix plus 1, then 2, until no existing label
				// matches. A null label throws here.
				if (device.Label.Length == 0) //no label provided so create one
				{
					for (var i = 1; ;i++)
					{
						var tmp	= ResourceStrings2.Lookup(2086) + i.ToString();
						var found	= false;
						foreach (var t in DeviceList)
						{
							if (tmp == ((Device) t).Label)
							{
								found	= true;
								break;
							}
						}
						if (!found)
						{
							device.Label = tmp; 
							break;
						}
					}
				}
				else //make sure label is unique
				{
					foreach (var t in DeviceList)
					{
						if (((Device) t).Label == device.Label)
						{
							// Duplicate labels through this path throw ApplicationException,
							// unlike the DeviceException that the typed Add throws.
							throw new ApplicationException(ResourceStrings2.Lookup(25104));
						}
					}
				}
				
				//remove device from old parent channel (if any)
				device.Parent?.Devices.Remove(device);

				//set device parent
				device.Parent	= owner;
				// This path skips the channel-type check and takes no lock around the label scan
				// or the add.
				return			DeviceList.Add(a);
			}

			//===============================================
			/* IList.Contains method */
			bool IList.Contains(object a)
			{
				// A non-Device argument fails the cast with InvalidCastException.
				return (IndexOf((Device) a) != -1);
			}

			//===============================================
			/* IList.IndexOf method */
			int IList.IndexOf(object a)
			{
				if (a == null)
				{
					throw new ArgumentNullException(ResourceStrings2.Lookup(24971));
				}
				lock(DeviceList)
				{
					return DeviceList.IndexOf(a, 0);
				}
			}

			//===============================================
			/* IList.Insert method */
			void IList.Insert(int a, object b)
			{
				if (b == null)
				{
					throw new ArgumentNullException(ResourceStrings2.Lookup(24913));
				}
				if (a < 0 || a > DeviceList.Count)
				{
					throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(17861));
				}
				lock(DeviceList)
				{
					// Adds the raw object with no type, label or parent handling, so a non-Device
					// entry makes later casts in this collection throw.
					DeviceList.Insert(a, b);
				}
			}

			//===============================================
			/* IList.Remove method */
			void IList.Remove(object value)
			{
				lock(DeviceList)
				{
					var idx	= DeviceList.IndexOf(value, 0);
					if (idx != -1)
					{
						// Unlike Remove(Device), this path relies on RemoveAt alone to clear the
						// parent.
						RemoveAt(idx);
					}
				}
			}

			//===============================================
			/* IsSynchronized */
			/// <summary>
			/// Gets a value indicating whether the collection is synchronized.
			/// </summary>
			/// <returns><see langword="true">true</see> if access to the collection is synchronized (thread-safe) else <see langword="false">false</see>.</returns>
			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			//===============================================
			/* Count */
			/// <summary>
			/// Gets the number of elements contained in the ICollection.
			/// </summary>
			/// <returns>The number of elements contained in the ICollection.</returns>
			public int Count
			{
				get
				{
					lock(DeviceList)
					{
						return DeviceList.Count;
					}
				}
			}

			/// <summary>
			/// Copies all elements of the collection to an array.
			/// </summary>
			/// <remarks>
			/// The array must be one dimension and its lower bound must be
			/// zero.
			/// </remarks>
			/// <seealso cref="Array"></seealso>
			/// <param name="array"> The target array.</param>
			/// <param name="index">The zero-based index into the target array where copying starts.</param>
			public void CopyTo(Array array, int index)
			{
				lock(DeviceList)
				{
					// The target array must hold Count slots from index onward, otherwise SetValue
					// throws partway through the copy.
					var count	= DeviceList.Count;
					for (var i = 0; i < count; ++i)
					{
						array.SetValue(DeviceList[i], i + index);
					}
				}
			}

			//===============================================
			/* SyncRoot */
			/// <summary>
			/// Gets an object that can be used to synchronize access to the ICollection.
			/// </summary>
			/// <returns>An object that can be used to synchronize access to the ICollection.</returns>
			public object SyncRoot
			{
				get
				{
					// SyncRoot is this wrapper, but internal locking uses the owner's list, so
					// locking on SyncRoot does not exclude the collection's own operations.
					return this;
				}
			}
			/// <summary>
			/// Returns an enumerator that can be used to iterate through the collection.
			/// </summary>
			/// <returns>An <see cref="System.Collections.IEnumerator">IEnumerator</see> instance for this collection.</returns>
			public IEnumerator GetEnumerator()
			{
				// The enumerator is not locked, so a change to the list during enumeration makes
				// ArrayList throw on the next move.
				return DeviceList.GetEnumerator();
			}
		}

		//Delegate Definitions
		/// <summary>
		/// Delegate to process Channel events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">A <see cref="EvtaVel.ChannelEventArgs">ChannelEventArgs</see> containing the error content.</param>
		public delegate void ErrorEventHandler(
			object sender,
			ChannelEventArgs e);

	}
}
