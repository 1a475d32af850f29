#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Threading;

#endregion

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// The Item class is used to represent items that correspond
	/// to data memory (tags, registers, etc.) in hardware devices
	/// (PLCs, instrumentation, etc.).
	/// </summary>
	[
	Serializable(), 
	ToolboxItem(false), 
	DesignTimeVisible(false), 
	Description("The Item class is used to represent items that correspond to data memory (tags, registers, etc.) in hardware devices (PLCs, instrumentation, etc.).")
	]
	public abstract class Item : IDisposable, ISerializable
	{
		#region Declarations

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Group			_parent;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool			_active = true;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected object		_tag;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string		_label = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string		_hwTagName;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string		_description = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int			_elements = 1;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected SimulationType _simType;

		/// <summary>
		/// This is not serialized, so a deserialized item has it false, not true. The field
		/// initializer does not run during ISerializable construction.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		private bool			_needsRefresh = true;

		[field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[field: NonSerialized()]
		internal int			dataIndex = 0;

		/// <summary>
		/// The initial quality is UNCERTAIN until a device read or a MarkBad, MarkInactive or
		/// MarkGood call sets it.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		private Quality			_quality = Quality.UNCERTAIN;

		[field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[field: NonSerialized()]
		protected bool			disposed = false;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		protected object[]		values;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		private DateTime		_timestamp;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		private List<int>		_simDataChangedIndexList = new List<int>();

		[field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[field: NonSerialized()]
		internal object			cachedValue;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		private bool			_simDataChanged;

		/// <summary>
		/// This is not serialized, and field initializers do not run in the deserialization
		/// constructor, so the lock object is null after deserialization until SyncRoot is
		/// assigned.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[NonSerialized()]
		private object			_syncRoot = new object();

		#endregion

		#region Events

		/// <summary>
		/// Delegate declaration to be used when handling the dataChanged event
		/// </summary>
		public delegate void DataChangedEventHandler(object sender, ItemDataChangedEventArgs e);

		public delegate void ErrorEventHandler(object sender, ItemEventArgs e);

		private DataChangedEventHandler _dataChangedHandler;

		private ErrorEventHandler _errorHandler;

		/// <summary>
		/// Event to indicate that an item's data or quality has changed
		/// </summary>
		[Description("Event to indicate that an item's data or quality has changed")]
		public event DataChangedEventHandler DataChanged
		{
			add
			{
				// Thread safe update of the handler list
				DataChangedEventHandler prev = _dataChangedHandler;
				DataChangedEventHandler current;
				do
				{
					current = prev;
					DataChangedEventHandler value2 = (DataChangedEventHandler)System.Delegate.Combine(current, value);
					// CompareExchange installs the combined list only if no other thread changed
					// the field since it was read. On a race, prev comes back different from
					// current and the loop retries, so no subscription is lost.
					prev = System.Threading.Interlocked.CompareExchange<DataChangedEventHandler>(ref _dataChangedHandler, value2, current);
				} while (prev != current);
			}
			remove
			{
				// Thread safe update of the handler list
				DataChangedEventHandler prev = _dataChangedHandler;
				DataChangedEventHandler current;
				do
				{
					current = prev;
					DataChangedEventHandler value2 = (DataChangedEventHandler)System.Delegate.Remove(current, value);
					// This is the same lock-free retry as in add. Delegate.Remove returns null
					// when the last handler is removed, and RaiseDataChanged checks for that
					// before enumerating.
					prev = System.Threading.Interlocked.CompareExchange<DataChangedEventHandler>(ref _dataChangedHandler, value2, current);
				} while (prev != current);
			}
		}

		/// <summary>
		/// Event to indicate that an item error has occurred
		/// </summary>
		[Description("Event to indicate that item data has changed")]
		public event ErrorEventHandler Error
		{
			add
			{
				// Thread safe update of the handler list
				ErrorEventHandler prev = _errorHandler;
				ErrorEventHandler current;
				do
				{
					current = prev;
					ErrorEventHandler value2 = (ErrorEventHandler)System.Delegate.Combine(current, value);
					prev = System.Threading.Interlocked.CompareExchange<ErrorEventHandler>(ref _errorHandler, value2, current);
				} while (prev != current);
			}
			remove
			{
				// Thread safe update of the handler list
				ErrorEventHandler prev = _errorHandler;
				ErrorEventHandler current;
				do
				{
					current = prev;
					ErrorEventHandler value2 = (ErrorEventHandler)System.Delegate.Remove(current, value);
					prev = System.Threading.Interlocked.CompareExchange<ErrorEventHandler>(ref _errorHandler, value2, current);
				} while (prev != current);
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Default construtor for the Item class - note that creating an Item in 
		/// this manner does not add the item to any Group ItemCollection.
		/// </summary>
		protected Item()
		{

		}

		/// <summary>
		/// Copy constructor for the Item class
		/// </summary>
		/// <param name="item">Reference to Item being copied</param>
		protected Item(Item item)
		{
			_active = item.Active;
			_description = item.Description;
			// This goes through the property rather than the field so that the copy is also
			// flagged for refresh. The source's Elements is already at least 1, so this cannot
			// throw.
			Elements = item.Elements;
			_hwTagName = item.HWTagName;
			_label = item.Label;
			_simType = item.SimType;
			// The user object is shared by reference, not cloned. Parent, quality, values and
			// timestamp are not copied, so the new item starts unattached with UNCERTAIN quality.
			_tag = item._tag;
		}

		/// <summary>
		/// Full constructor for the Item class that takes the item label and
		/// hardware tag name as arguments - note that creating an Item in 
		/// this manner does not add the item to any Group ItemCollection.
		/// </summary>
		/// <param name="label">The user-defined label for this Item instance</param>
		/// <param name="hwTagName">The hardware address for this Item instance</param>
		protected Item(string label, string hwTagName)
		{
			if (label == null)
			{
				// Only the label is validated. A null or empty hwTagName is accepted here.
				throw new ArgumentNullException("Label", "You must supply a Label to use when constructing the Item object");
			}

			if (label.Length == 0)
			{
				throw new ArgumentOutOfRangeException("Label", "You must supply a Label of atleast one character to use when constructing the Item object");
			}

			Label = label;
			HWTagName = hwTagName;
		}

		/// <summary>
		/// Full constructor for the Item class that takes the item label and
		/// hardware tag name as arguments - note that creating an Item in 
		/// this manner does not add the item to any Group ItemCollection.
		/// </summary>
		/// <param name="label">The user-defined label for this Item instance</param>
		/// <param name="hwTagName">The hardware address for this Item instance</param>
		/// <param name="elements">The number of Elements</param>
		protected Item(string label, string hwTagName, int elements)
		{
			if (label == null)
			{
				throw new ArgumentNullException("Label", "You must supply a Label to use when constructing the Item object");
			}

			if (label.Length == 0)
			{
				throw new ArgumentOutOfRangeException("Label", "You must supply a Label of atleast one character to use when constructing the Item object");
			}

			Label = label;
			HWTagName = hwTagName;
			// Elements is assigned after the label checks. A count below 1 throws
			// ArgumentOutOfRangeException from the property setter.
			Elements = elements;
		}

		/// <summary>
		/// Item's deserialization Constructor
		/// </summary>
		/// <param name="info">Serialization information</param>
		/// <param name="context">Streaming context</param>
		protected Item(SerializationInfo info, StreamingContext context)
		{
			// Restore the item label
			_label = info.GetString("Label");

			// Restore the hw tag name
			_hwTagName = info.GetString("HWTagName");

			// Restore the Elements field
			_elements = info.GetInt32("Elements");

			// Restore the Active state
			_active = info.GetBoolean("Active");

			// Restore the item description
			_description = info.GetString("Description");

			// Restore the simulation type
			_simType = (SimulationType) info.GetValue("SimType", typeof(SimulationType));

			// Restore the user object
			try
			{
				// A missing or unreadable Tag entry is ignored and leaves Tag as null, so a stream
				// without that entry still deserializes. The other fields have no such guard and
				// throw if absent.
				_tag = info.GetValue("Tag", typeof(object));
			}
			catch
			{
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the parent Group object.
		/// </summary>
		[
		Browsable(false), 
		Category("JaltaTec"), 
		ReadOnly(true), 
		Description("Set by adding the Item to the parent Group's ItemCollection. This property is read-only.")
		]
		public Group Parent
		{
			get { return _parent; }
			internal set { _parent = value; }
		}

		/// <summary>
		/// Indicates whether the item is active or inactive
		/// </summary>
		[
		Category("Item Settings"), 
		DefaultValue(true), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Indicates whether the Item is active or inactive. If False, item will not be included in group updates; if True, item is updated at group update interval.")
		]
		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}

		/// <summary>
		/// Indicates the user-defined label for this instance of Item
		/// </summary>
		[
		Category("Item Information"), 
		DefaultValue(""), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Indicates the user-supplied label to associate with this Item instance. This property is used for visual purposes and is different than the Item's programmatic name. Any unique alphanumeric string is valid.")
		]
		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		/// <summary>
		/// Indicates whether simulation data has changed
		/// </summary>
		[
		DefaultValue(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Internal property for to indicate whether simulation data has changed")
		]
		internal bool SimDataChanged
		{
			get { return _simDataChanged; }
			set { _simDataChanged = value; }
		}

		/// <summary>
		/// Indicates the user-supplied item description
		/// </summary>
		[
		Category("Item Information"), 
		DefaultValue(""), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Indicates the user-supplied text description to associate with this Item instance. Any alphanumeric string is valid.")
		]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Indicates the address of the hardware tag associated with the Item instance
		/// </summary>
		[
		Category("Item Settings"), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Indicates the hardware tag name to associate with this Item instance. This field should correspond to a valid tag/register in your hardware device.")
		]
		public virtual string HWTagName
		{
			get { return _hwTagName; }
			set
			{
				if (_hwTagName != value)
				{
					_hwTagName = value;
					// Changing the address flags the item so that its storage is rebuilt.
					// Assigning the same value leaves the flag untouched.
					_needsRefresh = true;
				}
			}
		}

		/// <summary>
		/// Indicates how many instances of the tag are required
		/// </summary>
		[
		Category("Item Settings"), 
		DefaultValue(1), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Indicates the number of hardware tag elements represented by this item instance.")
		]
		public virtual int Elements
		{
			get { return _elements; }
			set
			{
				// Elements must be at least 1. The MarkBad and MarkInactive loops, along with any
				// element indexing, rely on this. A failed set leaves the old count in place.
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException("Elements", "The value of Elements must be equal to or greater than 1");
				}

				if (value != _elements)
				{
					_elements = value;
					// A new element count invalidates the current layout, so the item is flagged
					// for refresh.
					_needsRefresh = true;
				}
			}
		}

		/// <summary>
		/// Property to indicate what type of simulated data to generate
		/// </summary>
		[
		Category("Item Settings"), 
		DefaultValue(typeof(SimulationType),"USER"), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Indicates the simulation type to use if this Item belongs to a device set to Simulation mode.")
		]
		public SimulationType SimType
		{
			get { return _simType; }
			set { _simType = value; }
		}

		/// <summary>
		/// Indicates the quality of data
		/// </summary>
		[
		Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		Description("Represents the Quality associated with this item's values")
		]
		public Quality Quality
		{
			get { return _quality; }
			internal set { _quality = value; }
		}

		/// <summary>
		/// Object array of values for this item
		/// </summary>
		[
		Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		Description("Object array of values held by this item.")
		]
		public object[] Values
		{
			get
			{
				// The values array is created lazily under SyncRoot, so LoadValues runs at most
				// once even when several threads read Values together. The returned array is the
				// live one and is not a copy.
				lock (SyncRoot)
				{
					if (values == null)
					{
						LoadValues();
					}
					return values;
				}
			}
		}

		/// <summary>
		/// Gets or sets object that contains data about the component.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
		Description("Gets or sets user-defined data associated with the component."), 
		DefaultValue(null), 
		Localizable(false), 
		TypeConverter(typeof(StringConverter))
		]
		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		/// <summary>
		/// Gets the last change time of this item
		/// </summary>
		[
		Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		Description("Represents the time this item last changed value or quality")
		]
		public DateTime Timestamp
		{
			get { return _timestamp; }
			internal set { _timestamp = value; }
		}

		/// <summary>
		/// Used to protect access to the item's data structure when updating or retrieving data
		/// </summary>
		[
		Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		Description("Use with Lock() to protect access to data structure while updating or retrieving data"),
		DebuggerBrowsable(DebuggerBrowsableState.Never)
		]
		internal object SyncRoot
		{
			get { return _syncRoot; }
			set { _syncRoot = value; }
		}

		internal bool NeedsRefresh
		{
			get { return _needsRefresh; }
			set { _needsRefresh = value; }
		}

		#endregion

		/// <summary>
		/// Gets list of index positions represenging approved data changed indexes for simulation items
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
		]
		protected internal List<int> SimDataChangedIndexList
		{
			get { return _simDataChangedIndexList; }
		}

		/// <summary>
		/// Implemented by derived classes to populate the values array
		/// </summary>
		internal abstract void LoadValues();

		internal void MarkBad()
		{
			List<int> affectedIndexes = new List<int>();
			// When the item is already BAD, the list stays empty, so SetQuality does nothing.
			// Otherwise every element index from 0 to Elements - 1 is reported as affected; with
			// Elements = 3 that is 0, 1 and 2.
			if (Quality != Quality.BAD)
			{
				for (int i = 0; i < Elements; i++)
				{
					affectedIndexes.Add(i);
				}
			}
			SetQuality(Quality.BAD, affectedIndexes);
		}

		internal void MarkInactive()
		{
			List<int> affectedIndexes = new List<int>();
			// This follows the same rule as MarkBad. A transition to INACTIVE reports all
			// elements, and a repeated INACTIVE mark is silent.
			if (Quality != Quality.INACTIVE)
			{
				for (int i = 0; i < Elements; i++)
				{
					affectedIndexes.Add(i);
				}
			}
			SetQuality(Quality.INACTIVE, affectedIndexes);
		}

		/// <summary>
		/// Sets the item's quality to good for the given changed indexes
		/// </summary>
		internal void MarkGood(List<int> indicies)
		{
			// If the quality is already GOOD and the list is empty, no event is raised. Callers
			// must pass the indexes that actually changed in order to be notified.
			SetQuality(Quality.GOOD, indicies);
		}

		private void SetQuality(Quality quality, List<int> affectedIndexes)
		{
			// Once the item is disposed it raises no further quality or data events, though the
			// device may still update it.
			if (disposed)
			{
				return;
			}
			// An event fires when the quality changes or when any index is reported. MarkBad and
			// MarkInactive pass an empty list when the item already has that quality, so repeated
			// marks neither raise events nor move the timestamp.
			if (_quality != quality || affectedIndexes.Count > 0)
			{
				_quality = quality;
				// Local time is recorded whenever a quality event is raised, so Timestamp follows
				// the last notified change.
				_timestamp = DateTime.Now;
				RaiseDataChanged(affectedIndexes);
			}
		}

		/// <summary>
		/// For derived classes to return the type of the item's value
		/// </summary>
		public abstract Type GetValueType();

		internal abstract Type GetStorageType();

		/// <summary>
		/// Instructs the item to read its most recent value from the hardware
		/// without regard for the update-time settings in the parent group.
		/// </summary>
		public void Read()
		{
			// Read, write and their async forms all need both a group and that group's device.
			// Without either, the error event is raised and then an ItemException is thrown.
			if (_parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			if (_parent.Parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			Result result = new Result();
			try
			{
				_parent.Parent.Read(this, result);
			}
			catch (DeviceException ex)
			{
				if (ex.ErrorCode != DeviceEventArgs.ErrorCodes.NONE)
				{
					// Only a DeviceException whose code is NONE is swallowed here; every other
					// code propagates. A failure that the device reports only through the result
					// is turned into an ItemException just below.
					throw;
				}
			}

			if (result != null && !result.IsOK)
			{
				throw new ItemException(result.EvArgs);
			}
		}

		/// <summary>
		/// Asynchronously instructs the item to read its most recent value from the hardware
		/// without regard for the update-time settings in the parent group.
		/// </summary>
		public async Task ReadAsync()
		{
			if (_parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			if (_parent.Parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			Result result = new Result();
			try
			{
				// ConfigureAwait(false) means the rest of this method runs without the caller's
				// context. Events are marshalled per handler in InvokeHandler instead.
				await _parent.Parent.ReadAsync(this, result).ConfigureAwait(false);
			}
			catch (DeviceException ex)
			{
				if (ex.ErrorCode != DeviceEventArgs.ErrorCodes.NONE)
				{
					throw;
				}
			}

			if (result != null && !result.IsOK)
			{
				throw new ItemException(result.EvArgs);
			}
		}

		/// <summary>
		/// Instructs the item to write the specified value to the hardware. Writes are
		/// are performed regardless of the update-time settings for the parent group and
		/// writes are performed synchronously, causing the application to wait for the
		/// operation to complete before proceeding.
		/// </summary>
		public void Write(object val)
		{
			if (_parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			if (_parent.Parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			Result result = new Result();
			try
			{
				_parent.Parent.Write(this, val, result);
			}
			catch (DeviceException ex)
			{
				// A write that fails for one or more items is not rethrown. It is reported through
				// the result instead, so the caller gets an ItemException that carries the
				// result's event args rather than the device-level exception.
				if (ex.ErrorCode != DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS)
				{
					throw;
				}
			}

			if (result != null && !result.IsOK)
			{
				throw new ItemException(result.EvArgs);
			}
		}

		/// <summary>
		/// Instructs the item to write the specified value to the hardware. Writes are
		/// are performed regardless of the update-time settings for the parent group and
		/// writes are performed asynchronously.
		/// </summary>
		public async Task WriteAsync(object val)
		{
			if (_parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			if (_parent.Parent == null)
			{
				ItemEventArgs args = new ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.NULL_PARENT);
				RaiseError(args, false);
				throw new ItemException(args);
			}

			Result result = new Result();
			try
			{
				await _parent.Parent.WriteAsync(this, val, result).ConfigureAwait(false);
			}
			catch (DeviceException ex)
			{
				if (ex.ErrorCode != DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS)
				{
					throw;
				}
			}

			if (result != null && !result.IsOK)
			{
				throw new ItemException(result.EvArgs);
			}
		}

		/// <summary>
		/// Invokes a single event handler, marshalling to the handler's thread when required
		/// </summary>
		/// <param name="eventHandler"></param>
		/// <param name="args"></param>
		private void InvokeHandler(Delegate eventHandler, params object[] args)
		{
			if (eventHandler == null)
				return;
			// Handlers whose target is an ISynchronizeInvoke (for example a WinForms control) are
			// run on that object's thread via BeginInvoke. BeginInvoke does not wait, so an
			// exception thrown inside such a handler is not caught by this try.
			ISynchronizeInvoke target = eventHandler.Target as ISynchronizeInvoke;
			if (target == null || !target.InvokeRequired)
			{
				try
				{
					// Exceptions from a subscriber are only traced, so one failing handler cannot
					// stop the rest of the invocation list or break the caller's read or poll
					// loop.
					eventHandler.DynamicInvoke(args);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.Message);
				}
			}
			else
			{
				try
				{
					target.BeginInvoke(eventHandler, args);
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.Message);
				}
			}
		}

		/// <summary>
		/// For derived classes to trigger data changed event/callback with appropriate EventArgs
		/// </summary>
		internal void RaiseDataChanged(List<int> affectedIndexes)
		{
			// prevent calls after disposal
			if (disposed)
			{
				return;
			}
			if (_dataChangedHandler != null)
			{
				ItemDataChangedEventArgs args = new ItemDataChangedEventArgs(affectedIndexes);
				// Each handler is invoked separately rather than calling the multicast delegate.
				// That lets every target be marshalled to its own thread, and an exception in one
				// handler does not skip the others.
				foreach (Delegate d in _dataChangedHandler.GetInvocationList())
				{
					InvokeHandler(d, this, args);
				}
			}
		}

		/// <summary>
		/// For derived classes to trigger error event/callback with appropriate EventArgs
		/// </summary>
		/// <param name="args"></param>
		internal void RaiseError(ItemEventArgs args, bool supporessNullParentError)
		{
			// When the flag is true, the error is dropped entirely and no handler sees it,
			// whatever the error code.
			if (supporessNullParentError)
			{
				return;
			}

			if (_errorHandler != null)
			{
				foreach (Delegate d in _errorHandler.GetInvocationList())
				{
					InvokeHandler(d, this, args);
				}
			}
		}

		#region Nested type: SimpleCallback

		internal delegate void SimpleCallback();

		#endregion

		#region Nested type: ObjectCallback

		internal delegate void ObjectCallback(object p0);

		#endregion

		public abstract void GetStructuredValues(object o);

		/// <summary>
		/// Used to serialize the current item
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Label", _label);
			info.AddValue("HWTagName", _hwTagName);
			info.AddValue("Elements", _elements);
			info.AddValue("Active", _active);
			info.AddValue("Description", _description);
			info.AddValue("SimType", _simType);
			// The Tag is written as is, so it must itself be serializable or the whole item fails
			// to serialize. The keys here must match those read in the deserialization
			// constructor.
			info.AddValue("Tag", _tag);
		}

		/// <summary>
		/// Method for overriden Dispose method in derived classes to implement
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Disposing only sets the flag. No resources are released here, and calling it
				// more than once has no further effect.
				disposed = true;
			}
		}

		/// <summary>
		/// Initiates disposing of the Item
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
