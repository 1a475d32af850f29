/*
 * Runs a set of items on one shared scan interval, using a background thread that polls them. Each
 * constructor ends in Init, which creates a ScanWorker and starts its thread. The worker waits
 * about UpdateRate milliseconds between passes. When the group is Active, has a Parent and that
 * parent's _inSend is false, the worker calls Refresh, which collects the active items and passes
 * them to the parent Device's Read. The nested ItemCollection keeps no list of its own: it reads
 * and writes the group's _itemList, keeps labels unique and sets or clears an item's Parent as it
 * joins or leaves. Dispose turns scanning off, stops a running worker and disposes the items.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Security.Permissions;
using System.Linq;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// Summary description for Group.
	/// </summary>
	[Serializable]
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	[Description("The Group class is used to logically group Items with a common update rate. The group's Active status can be used to enable/disable scanning of all items in the group.")]
	public abstract class Group : IDisposable, ISerializable
	{
		/// <summary>
		/// The Device this group belongs to. Refresh throws while it is null, and the worker skips
		/// the scan pass while Parent is null.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Device _owner = null;

		/// <summary>
		/// Starting value of _updateRate and the designer default for UpdateRate.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const int DEFAULT_UPD_RATE = 500;	// 500 msec default scan time for this group
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const bool DEFAULT_ACTIVE = true;	// The group is actively scanning by default.
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string _description = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool _active = true;
		/// <summary>
		/// The only storage behind ItemCollection. Refresh, Add, AddRange, Insert and RemoveAt all
		/// lock this list, so a scan snapshot never interleaves with those changes.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ArrayList _itemList = new ArrayList();
		/// <summary>
		/// Wrapper over _itemList. It is created by the constructors, or lazily by the Items
		/// getter.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected Group.ItemCollection _items;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string _label = "";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int _updateRate = DEFAULT_UPD_RATE;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected object _tag;
        [NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed = false;

		/// <summary>
		/// Field initializers already give Active true and a 500 ms rate. Init runs last, so the
		/// new thread sees the finished fields.
		/// </summary>
		public Group()
		{
			if (_items == null) {_items = new ItemCollection( this );}
			Init();
		}

		/// <summary>
		/// These values are set before Init, so the worker's first loop already uses them. The rate
		/// is stored without the non-negative check that the UpdateRate setter applies.
		/// </summary>
		public Group( bool active, int updateRate )
		{
			_active = active;
			_updateRate = updateRate;
			if (_items == null) { _items = new ItemCollection( this ); }
			Init();
		}

		// Required for deserialization (XML, Binary, and .NET).
		protected Group( SerializationInfo info, StreamingContext context )
		{
			if (_items == null) { _items = new ItemCollection( this ); }
			_label = info.GetString( "Label" );
			_description = info.GetString( "Description" );
			_active = info.GetBoolean( "Active" );
			_updateRate = info.GetInt32( "UpdateRate" );
			// GetValue throws when no "Tag" entry exists, so the catch is there to leave _tag null
			// for data saved without one.
			try { _tag = info.GetValue( "Tag", typeof(object) ); }
			catch { /* not essential */ }
			// Init comes after the fields are loaded, so the thread takes its name from the
			// restored label and starts with the restored Active and rate.
			Init();
		}

		[
			Category( "Group Collections" ),
			Description( "Gets the Item collection for this device." ),
			DesignerSerializationVisibility( DesignerSerializationVisibility.Content )
		]
		public virtual ItemCollection Items { get { return _items ?? (_items = new ItemCollection( this )); } }

		[
			Browsable( false ),
			ReadOnly( true ),
			Description( "Parent property, required, read-only. Set by the ASComm component when a Group is added to the parent Device's GroupCollection." )
		]
		public Device Parent { get { return _owner; } internal set { _owner = value; } }

		[
			Category( "Group Information" ),
			Description( "Gets or sets the description for this group. Informational only." ),
			DefaultValue( "" )
		]
		public string Description { get { return _description; } set { _description = value; } }

		[
			Category( "Group Settings" ),
			Description( "Gets or sets the group's active state. If False then items in group will not be scanned; if True then group scans items at group update interval." ),
			DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),
			DefaultValue( true )
		]
		public bool Active
		{
			get { return _active; }
			// Besides storing the flag, this also sets the worker's Enabled. The worker's loop
			// tests _owner.Active directly, and while it is false it waits 200 ms per turn and
			// reports a scan time of 0.
			set
			{
				_active = value;
				// _scanner is always set here, because every constructor calls Init.
				_scanner.Enabled = _active;
			}
		}

		[
			Category( "Group Information" ),
			Description( "Gets or sets the label to associate with this Group instance. This is useful for attaching a label that can be used to indentify a group at runtime. This is different than the group's designtime programmatic name." ),
			DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),
			DefaultValue( "" )
		]
		public string Label { get { return _label; } set { _label = value; } }

		[
			Category( "Group Settings" ),
			Description("Gets or sets the rate at which this group will scan items in its Items collection."),
			DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),
			DefaultValue( DEFAULT_UPD_RATE )
		]
		public int UpdateRate
		{
			get { return _updateRate; }
			set
			{
				// Setting the current value again is a no-op. A negative value throws. Zero is
				// accepted and makes the worker wait only 1 ms between passes.
				if (value == _updateRate) { return; }
				if (value < 0) { throw new ArgumentOutOfRangeException( "_updateRate", "Update Rate MUST be between 0 and " + int.MaxValue.ToString() + "." ); }
				_updateRate = value;
			}
		}

		[
			Description( "Gets or sets user-defined data associated with the component." ),
			DesignerSerializationVisibility( DesignerSerializationVisibility.Visible ),
			DefaultValue( null ),
			Localizable( false ),
			TypeConverter( typeof(StringConverter) )
		]
		public object Tag { get { return _tag; } set { _tag = value; } }

		[NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ScanWorker _scanner = null;
		[NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Thread _theScanner = null;
		/// <summary>
		/// Written by the worker thread after each pass (stopwatch milliseconds) and read by
		/// GetScanTime from other threads.
		/// </summary>
		[NonSerialized, DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long _scanTime = 0;
		internal long ScanTime { get { return _scanTime; } set { _scanTime = value; } }
		/// <summary>
		/// Returns the time in ms used to scan the group of items in the most
		/// recent poll scan.
		/// </summary>
		/// <returns>Time in ms spent scanning the group.</returns>
		public long GetScanTime() { return this.ScanTime; }

		/// <summary>
		/// Builds a snapshot of the active items under the list lock and calls Read outside that
		/// lock. Inactive items are told so through MarkInactive instead of being read. The results
		/// list is sized to the snapshot and handed to Read; Refresh does not return it.
		/// </summary>
		public void Refresh()
		{
			// This assumes all items in collection have same Parent.
			if (_owner == null) {throw new NullReferenceException( "Device Parent is null. Unable to scan items.");}
			// With an empty collection there is nothing to snapshot, so the method returns before
			// taking the lock.
			if (Items.Count < 1) {return;}
			List<Item> items = new List<Item>();
			lock (_itemList) { foreach( Item item in this.Items ) { if (item.Active) { items.Add( item ); } else { item.MarkInactive(); } } }
			// If every item is inactive, Read is not called.
			if (items.Count == 0) {return;}
			List<Result> results = new List<Result>( items.Count );
			_owner.Read( items, results );
		}
        #region ctor helper
        /// <summary>
        /// Start hands the Thread to the worker before starting it, so Stop can join it even before
        /// Run begins. Enabled mirrors _active.
        /// </summary>
        void Init()
        {
            _scanner = new ScanWorker(this);
            _theScanner = new Thread(new ThreadStart(_scanner.Run));
            _theScanner.Name = _label;
            _theScanner.IsBackground = true;
            _scanner.Start(_theScanner);
            _scanner.Enabled = _active;
        }
        #endregion ctor helper

        /// <summary>
        /// Locks the collection object itself, which is also its SyncRoot, rather than _itemList.
        /// Each item is disposed before the list is emptied.
        /// </summary>
        internal void ClearItems()
        {
            lock (Items)
            {
                foreach (Item item in Items) { item.Dispose(); }
                Items.Clear();
            }
        }
		#region ISerializable Members

		// ISerializable method required for serialization (XML, Binary, .NET).
		public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// These keys must match the ones read by the deserialization constructor. Items and
			// the parent are not written, so a restored group starts with an empty collection.
			info.AddValue( "Label", _label );
			info.AddValue( "Description", _description );
			info.AddValue( "Active", _active );
			info.AddValue( "UpdateRate", _updateRate );
			info.AddValue( "Tag", _tag );
		}
		#endregion
		#region IDispose pattern
		/// <summary>
		/// Active is set false first, so the loop stops scanning. If the thread is missing or has
		/// already ended, only the items are cleared. Otherwise Stop sets the exit flag, signals
		/// the wait event so the worker wakes at once instead of waiting out UpdateRate, and joins
		/// the thread.
		/// </summary>
		protected void Dispose( bool disposing )
		{
			if (!_isDisposed)
			{
				Active = false;
				if (disposing)
				{
					if (_theScanner == null) { ClearItems(); _isDisposed = true; return; }
					if (!_theScanner.IsAlive) { ClearItems(); _isDisposed = true; return; }
					if (_scanner != null) { _scanner.Stop(); _scanner.Dispose(); } // Stop the scan thread.
					ClearItems();
				}
			}
			_isDisposed = true;
		}
		public void Dispose()
		{
			Dispose( true );
            GC.SuppressFinalize( this );
		}
		/// <summary>
		/// IList view over the owner's _itemList. The typed members and the explicit IList members
		/// work on that same list.
		/// </summary>
		public class ItemCollection : IList
		{
			[DebuggerBrowsable( DebuggerBrowsableState.Never )]
			private Group _owner;
			public ItemCollection( Group owner )
			{
				_owner = owner;
			}

			/// <summary>
			/// Both accessors check the range 0..Count-1. The setter stores the item directly; the
			/// label and Parent handling done by Add is not applied.
			/// </summary>
			public Item this[int index]
			{
				get
				{
					if (index < 0 || index >= InnerList.Count) { throw new ArgumentOutOfRangeException( "index", "The zero-based index passed to ItemCollection is out of range." ); }
					return (Item)InnerList[index];
				}
				set
				{
					if (index < 0 || index >= InnerList.Count) { throw new ArgumentOutOfRangeException( "index", "The zero-based index passed to ItemCollection is out of range." ); }
					InnerList[index] = value ?? throw new ArgumentNullException( "Item" );
				}
			}

			/// <summary>
			/// Linear search that returns the first item with an equal label. It throws instead of
			/// returning null when nothing matches.
			/// </summary>
			public Item this[string label]
			{
				get
				{
					foreach (Item item in InnerList) { if (item.Label == label) { return item; } }
					throw new ArgumentOutOfRangeException( "item", "No item exists in collection with a label of " + label );
				}
				set
				{
					if (value == null) { throw new ArgumentNullException( "Item" ); }

					for (int i = 0; i < InnerList.Count; i++)
					{
						if (((Item)InnerList[i]).Label == label) { InnerList[i] = value; return; }
					}
					throw new ArgumentOutOfRangeException( "item", "No item exists in collection with a label of " + label );
				}
			}

			internal ArrayList InnerList { get { return _owner._itemList; } }

			/// <summary>
			/// Rejects a label that is already present, detaches the item from its previous group's
			/// list, sets Parent, and returns the new index. For example, adding "C" to a list
			/// holding "A" and "B" returns 2.
			/// </summary>
			public int Add( Item item )
			{
				// Do not allow duplicate labels. For serialization using the name, colliding names causes problems.
				if (item == null) { throw new ArgumentNullException( "item", "The item object that was passed to the Add method was null." ); }
				lock (InnerList)
				{
					if (InnerList.Count > 0)
						foreach (Item i in InnerList)
						{
							if (item.Label == i.Label) { throw new ArgumentException( "ItemCollection already contains an Item with a Label of " + item.Label + ".", "item" ); }
						}
					if (item.Parent != null) { item.Parent._itemList.Remove( item ); }
					item.Parent = _owner;
					return InnerList.Add( item );
				}
			}
			/// <summary>
			/// Checks everything before adding anything. First, HashSet.Add returns false on a
			/// repeated label within the array; for ["X","Y","X"] the third call fails, so this
			/// throws. Second, each label is compared against the existing items.
			/// </summary>
			public void AddRange( Item[] items )
			{
				if (items == null) { throw new ArgumentNullException( "items", "The item objects that were passed to the AddRange method was null." ); }
				// Do not allow duplicate labels. For serialization using the name, colliding names causes problems.
				HashSet<string> labels = new HashSet<string>();
				if (items.Any( item => !labels.Add( item.Label ) )) {throw new ArgumentException( "One or more items contained Item objects with duplicate labels. Labels must be unique.", "items" ); }

				lock (InnerList)
				{
					if (InnerList.Count > 0)
					{
						foreach (Item i in InnerList)
						{
							foreach (Item item in items)
							{
								if (item.Label == i.Label) { throw new ArgumentException( "ItemCollection already contains an Item with a Label of " + item.Label + ".", "items" ); }
							}
						}
					}
					foreach (Item i in items)
					{
						if (i.Parent != null) { i.Parent._itemList.Remove( i ); }
						i.Parent = _owner;
					}
					InnerList.AddRange( items );
				}
			}
			/// <summary>
			/// Empties the list without locking and without resetting each item's Parent, unlike
			/// RemoveAt.
			/// </summary>
			public void Clear()
			{
				InnerList.Clear();
			}
			public bool Contains( Item item )
			{
				if (IndexOf( item ) == -1) { return false; }
				return true;
			}
			public int IndexOf( Item item )
			{
				if (item == null) { throw new ArgumentNullException( "item", "Null passed to ItemCollection::IndexOf" ); }
				return InnerList.IndexOf( item, 0 );
			}

			/// <summary>
			/// index may equal Count, which appends. With 3 items, index 3 puts the new item at the
			/// end.
			/// </summary>
			public void Insert( int index, Item item )
			{
				if (item == null) { throw new ArgumentNullException( "item", "Null passed to ItemCollection::Insert." ); }
				lock (InnerList)
				{
					if (index < 0 || index > InnerList.Count) { throw new ArgumentOutOfRangeException( "index" ); }
					if (item.Parent != null) { item.Parent._itemList.Remove( item ); }
					item.Parent = _owner;
					InnerList.Insert( index, item );
				}
			}


			/// <summary>
			/// An item that is not found is ignored. A found item goes through RemoveAt, so its
			/// Parent is cleared.
			/// </summary>
			public void Remove( Item item )
			{
				int index = InnerList.IndexOf( item, 0 );
				if (index != -1) { RemoveAt( index ); }
			}

			/// <summary>
			/// Parent is cleared only after the item has left the list.
			/// </summary>
			public void RemoveAt( int index )
			{
				lock (InnerList)
				{
					if (index < 0 || index >= InnerList.Count) { throw new ArgumentOutOfRangeException( "index" ); }
					Item item = (Item)InnerList[index];
					InnerList.RemoveAt( index );
					item.Parent = null;
				}
			}

			#region IList Members

			public bool IsFixedSize
			{
				get { return false; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			object IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					this[index] = (Item)value;
				}
			}

			/// <summary>
			/// An empty label is replaced with "New Item n", using the smallest n not already
			/// taken. If "New Item 1" and "New Item 3" exist, the item gets "New Item 2". A
			/// duplicate non-empty label throws ApplicationException.
			/// </summary>
			int IList.Add( object value )
			{
				if (value == null) { throw new ArgumentNullException( "value", "Attempting to add a null item to Device.Items." ); }
				Item item = (Item)value;
				if (item.Label.Length == 0)
				{
					int instanceNumber = 1;
					while (true)
					{
						string newItemLabel = "New Item " + instanceNumber.ToString();
						bool match = false;
						foreach (object o in InnerList) { if (newItemLabel == ((Item)o).Label) { match = true; break; } }
						if (!match)
						{
							item.Label = newItemLabel;
							break;
						}
						else { instanceNumber++; }
					}
				}
				else
				{
					foreach (object o in InnerList) { if (((Item)o).Label == item.Label) { throw new ApplicationException( "Item Label property must be unique." ); } }
				}
				if (item.Parent != null) { item.Parent._itemList.Remove( item ); }
				item.Parent = _owner;
				return InnerList.Add( value );
			}

			bool IList.Contains( object value )
			{
				if (IndexOf( (Item)value ) == -1) { return false; }
				return true;
			}

			int IList.IndexOf( object value )
			{
				if (value == null) { throw new ArgumentNullException( "value" ); }
				return InnerList.IndexOf( value, 0 );
			}

			/// <summary>
			/// Unlike IList.Add, no label check is made here and no lock is taken.
			/// </summary>
			void IList.Insert( int index, object value )
			{
				if (value == null) { throw new ArgumentNullException( "value" ); }
				if (index < 0 || index > InnerList.Count) { throw new ArgumentOutOfRangeException( "index" ); }
				Item item = (Item)value;
				if (item.Parent != null) { item.Parent._itemList.Remove( item ); }
				item.Parent = _owner;
				InnerList.Insert( index, value );
			}


			void IList.Remove( object value )
			{
				int index = InnerList.IndexOf( value, 0 );
				if (index != -1) { RemoveAt( index ); }
			}

			#endregion

			#region ICollection Members

			public int Count
			{
				get { return InnerList.Count; }
			}

			public bool IsSynchronized
			{
				get { return false; }
			}

			/// <summary>
			/// Returns the collection itself, which is the object ClearItems locks. Other mutators
			/// lock _itemList instead.
			/// </summary>
			public object SyncRoot
			{
				get { return this; }
			}

			/// <summary>
			/// Writes the items starting at array[index]. The array needs room for Count elements
			/// from that index on, or SetValue throws.
			/// </summary>
			public void CopyTo( Array array, int index )
			{
				int count = InnerList.Count;
				for (int i = 0; i < count; i++) { array.SetValue( InnerList[i], i + index ); }
			}

			#endregion

			#region IEnumerable Members

			/// <summary>
			/// The ArrayList enumerator throws if the list changes during enumeration, which is why
			/// Refresh enumerates under the list lock.
			/// </summary>
			public IEnumerator GetEnumerator()
			{
				return InnerList.GetEnumerator();
			}

			#endregion
		}
		#endregion
	}
}
