using System;
using System.Collections;
using System.Timers;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.Serialization;
using JaltaTec.EvtaVel.AB.Legacy.Net;
using JaltaTec.EvtaVel.AB.Logix.Net;
using JaltaTec.EvtaVel.GE.SRTP.Net;
using JaltaTec.EvtaVel.MB.Client.Net;
using JaltaTec.EvtaVel.SI.S7.Net;

namespace JaltaTec.EvtaVel {
    /// <summary>
    /// Represents the ASCommIot master component compatible with IIoT protocols.
    /// </summary>
    [Serializable]
    [DesignTimeVisible(false)]
    public class ASCommIot: Component, ISerializable {

        /// <summary>
        /// Initializes a new instance of the <see cref="ASCommIot" /> class with no container.
        /// </summary>
        public ASCommIot() {}
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ASCommIot" /> class from serialization data with context.
        /// </summary>
        /// <param name="info">The SerializationInfo object containing the serialized data to read into this instance.</param>
        /// <param name="context">The StreamingContext object identifying the source of the serialized data.</param>
        protected ASCommIot(SerializationInfo info, StreamingContext context) {
            // The count read here decides how many indexed channel entries are read. Each entry is
            // looked up by a key prefix plus its index, counting from 0.
            int count = info.GetInt32(ResourceStrings.Lookup(15327));
            for (int i = 0; i < count; i++) {
                Channel value = (Channel)info.GetValue(ResourceStrings.Lookup(15224) + i.ToString(), typeof(Channel));
                // Channels are added through Channels.Add, so the duplicate-label check applies
                // and Parent is set. A stream holding two equal labels throws here.
                Channels.Add(value);
            }
            // The tag entry is optional. If it is missing or cannot be read, the tag stays null.
            try {
                tag = info.GetValue(ResourceStrings.Lookup(15523), typeof(object));
            } catch {}
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        object tag;
        /// <summary>
        /// The wrapper is not serialized. The Channels getter creates it again on demand, and it
        /// holds no state of its own.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ChannelCollection channelCollection;
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool disposed = false;
        /// <summary>
        /// This is the backing list for ChannelCollection, and it is the list that actually gets
        /// serialized.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ArrayList deviceCollection = new ArrayList();

        /// <summary>
        /// Gets or sets user-defined data associated with the component.
        /// </summary>
        /// <value>
        /// An object containing the data to associate with this control. The default is <b>null</b>.
        /// </value>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Description(@"Gets or sets user-defined data associated with the component."),
        Localizable(false),
        DefaultValue(null),
        TypeConverter(typeof(StringConverter))
        ]
        public object Tag {
            get {
                return tag;
            }
            set {
                tag = value;
            }
        }

        /// <summary>
        /// Gets the channels served by a <see cref="JaltaTec.EvtaVel.ASCommIot">ASCommIot</see> component.
        /// </summary>
        /// <value>
        /// A collection containing instances of <see cref="JaltaTec.EvtaVel.Channel">Channel</see> derived classes. 
        /// </value> 
        [
        Category(@"ASComm Collections"),
        Description(@"The channel collection for this component."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
        ]
        public ChannelCollection Channels {
            get {
                // The collection is created on first use, which also covers instances restored by
                // the serialization constructor.
                if (channelCollection == null) {
                    channelCollection = new ChannelCollection(this);
                }
                return channelCollection;
            }
        }

        /// <summary>
        /// Gets the file version of the EvtaVel library.
        /// </summary>
        /// <value>
        /// A string containing the file version of the EvtaVel library.
        /// </value>
        public static string Version {
            get {
                AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute), false);
                return attribute.Version;
            }
        }

        /// <summary>
        /// Returns an array of data types derived from the <see cref="JaltaTec.EvtaVel.Channel">Channel</see> class.
        /// </summary>
        public static Type[] GetChannelTypes() {
            // The order of the five entries is fixed. Each ChannelTypeInfo is stored into a
            // Type[], so it must be assignable to Type.
            Type[] result = new Type[5];
            result[0] = new ChannelTypeInfo(ResourceStrings.Lookup(15371), typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel));
            result[1] = new ChannelTypeInfo(ResourceStrings.Lookup(13134), typeof(JaltaTec.EvtaVel.AB.Logix.Net.Channel));
            result[2] = new ChannelTypeInfo(ResourceStrings.Lookup(13059), typeof(JaltaTec.EvtaVel.GE.SRTP.Net.Channel));
            result[3] = new ChannelTypeInfo(ResourceStrings.Lookup(13101), typeof(JaltaTec.EvtaVel.MB.Client.Net.Channel));
            result[4] = new ChannelTypeInfo(ResourceStrings.Lookup(13001), typeof(JaltaTec.EvtaVel.SI.S7.Net.Channel));

            return result;
        }

        /// <summary>
        /// Disposes of the resources (other than memory) used by the <see cref="JaltaTec.EvtaVel.ASCommIot">ASCommIot</see>. 
        /// </summary>
        /// <param name="disposing">If true, it is safe to call methods belonging to other objects.</param>
        protected override void Dispose(bool disposing) {
            // The flag is set before any cleanup, so a repeated or re-entrant Dispose does
            // nothing.
            if(!disposed) {
                disposed = true;
                try {
                    if(disposing) {

                        // Channels are disposed one by one before the list is cleared, because
                        // Clear itself never disposes them.
                        foreach(Channel c in Channels) {
                            c.Dispose();
                        }

                        Channels.Clear();

                    }
                }
                finally {
                    // The base component is disposed even if disposing a channel throws.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Called by the system during serialization operations.
        /// </summary>
        /// <param name="info">The SerializationInfo object containing the serialized data to read into this instance.</param>
        /// <param name="context">The StreamingContext object identifying the source of the serialized data.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            int writeCount = 0;
            info.AddValue(ResourceStrings.Lookup(12943), deviceCollection.Count);
            // Null entries are skipped. The key numbers count only the channels actually written,
            // so they stay consecutive.
            foreach (Channel c in deviceCollection) {
                if (c != null) {
                    // Each channel is written with its concrete type as the declared type. A
                    // Channel subclass not listed here writes no entry, yet still advances
                    // writeCount.
                    if (c is JaltaTec.EvtaVel.AB.Legacy.Net.Channel) {
                        info.AddValue(ResourceStrings.Lookup(12777) + writeCount.ToString(), c, typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel));
                    }
                    else if (c is JaltaTec.EvtaVel.AB.Logix.Net.Channel) {
                        info.AddValue(ResourceStrings.Lookup(12777) + writeCount.ToString(), c, typeof(JaltaTec.EvtaVel.AB.Logix.Net.Channel));
                    }
                    else if (c is JaltaTec.EvtaVel.GE.SRTP.Net.Channel) {
                        info.AddValue(ResourceStrings.Lookup(12777) + writeCount.ToString(), c, typeof(JaltaTec.EvtaVel.GE.SRTP.Net.Channel));
                    }
                    else if (c is JaltaTec.EvtaVel.MB.Client.Net.Channel) {
                        info.AddValue(ResourceStrings.Lookup(12777) + writeCount.ToString(), c, typeof(JaltaTec.EvtaVel.MB.Client.Net.Channel));
                    }
                    else if (c is JaltaTec.EvtaVel.SI.S7.Net.Channel) {
                        info.AddValue(ResourceStrings.Lookup(12777) + writeCount.ToString(), c, typeof(JaltaTec.EvtaVel.SI.S7.Net.Channel));
                    }
                    writeCount++;
                }
            }
            // The tag is written last and may be null.
            info.AddValue(ResourceStrings.Lookup(12772), tag);
        }


        /// <summary>
        /// Represents a collection of <see cref="JaltaTec.EvtaVel.Channel">Channel</see> objects.
        /// </summary>
        /// <seealso cref="JaltaTec.EvtaVel.ASCommIot" />
        public sealed class ChannelCollection : IList {
            /// <summary>
            /// The collection keeps no items itself. All storage lives in the owner's
            /// deviceCollection.
            /// </summary>
            private ASCommIot owner;

            /// <summary>
            /// Initializes a new instance of the <see cref="ChannelCollection" /> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public ChannelCollection(ASCommIot owner) {
                this.owner = owner;
            }

            /// <summary>
            /// Returns the <see cref="JaltaTec.EvtaVel.Channel">Channel</see> at the specified index.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <exception cref="ArgumentOutOfRangeException">Index  + index +  is outside the bounds of the channel collection.</exception>
            public Channel this[int index] {
                get {
                    // Valid indexes run from 0 to Count - 1.
                    if (index < 0 || index >= InnerList.Count) {
                        throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(6542), ResourceStrings.Lookup(6544));
                    }
                    return (Channel)InnerList[index];
                }
                set {
                    if (index < 0 || index >= InnerList.Count) {
                        throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(15246), ResourceStrings.Lookup(15794));
                    }
                    // Null is rejected. The setter neither checks for a duplicate label nor sets
                    // Parent.
                    InnerList[index] = value ?? throw new ArgumentNullException(ResourceStrings.Lookup(15712));
                }
            }

            internal ArrayList InnerList {
                get {
                    return owner.deviceCollection;
                }
            }

            /// <summary>
            /// Adds an instance of type <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to the collection.
            /// </summary>
            /// <param name="item">The <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to add to the collection.</param>
            /// <exception cref="EvtaVel.ChannelException">Channel Label already exists.</exception>
            public int Add(Channel item) {

                // Labels are compared with ordinal string equality. Parent is set only after the
                // whole check passes.
                lock(InnerList) {

                    foreach(Channel existingItem in InnerList) {
                        if(item.Label == existingItem.Label) {
                            throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL));
                        }
                    }
                    item.Parent = owner;
                    return InnerList.Add(item);

                }
            }
            
            /// <summary>
            /// Adds the elements of an array of type <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to the end of the collection.
            /// </summary>
            /// <param name="items">The array whose elements should be added to the end of the collection.</param>
            /// <exception cref="EvtaVel.ChannelException">Channel Label already exists.</exception>
            public void AddRange(Channel[] items) {
                lock(InnerList) {
                    // Each new item is checked against existing channels only, not against the
                    // other items in the same array. If a later item fails, earlier items already
                    // have Parent set, but none of them are added.
                    foreach(Channel item in items) {
                        foreach(Channel existingItem in InnerList) {
                            if(item.Label == existingItem.Label) {
                                throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL));
                            }
                        }
                        item.Parent = owner;
                    }
                    InnerList.AddRange(items);
                }
            }
            
            /// <summary>
            /// Gets a value indicating whether the collection is read-only.
            /// </summary>
            /// <returns>This property always returns <b>false</b>.</returns>
            public bool IsReadOnly {
                get { return false; }
            }

            /// <summary>
            /// Removes the <see cref="JaltaTec.EvtaVel.Channel">Channel</see>s at the specified index.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <exception cref="ArgumentOutOfRangeException">index parameter is outside the bounds of the driver collection.</exception>
            public void RemoveAt(int index) {
                // Removing a channel also disposes it, so the caller must not use that channel
                // afterwards.
                if (index < 0 || index >= InnerList.Count) {
                    throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(6478));
                }
                ((Channel)InnerList[index]).Dispose();
                InnerList.RemoveAt(index);
            }

            /// <summary>
            /// Inserts an instance of type <see cref="JaltaTec.EvtaVel.Channel">Channel</see> into the 
            /// collection at the specified location.
            /// </summary>
            /// <param name="index">The zero-based index at which value should be inserted.</param>
            /// <param name="value">The <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to insert.</param>
            /// <exception cref="ArgumentNullException"><paramref>value</paramref>  is a null reference in the driver.</exception>
            /// <exception cref="ArgumentOutOfRangeException">index parameter is outside the bounds of the device collection.</exception> 
            public void Insert(int index, Channel value) {
                if (value == null) {
                    throw new ArgumentNullException(ResourceStrings.Lookup(6468));
                }
                // An index equal to Count is allowed and appends. Insert checks no label and sets
                // no Parent.
                if (index < 0 || index > InnerList.Count) {
                    throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(6500));
                }

                lock(InnerList) {
                    InnerList.Insert(index, value);
                }
            }
            
            /// <summary>
            /// Removes the specified <see cref="JaltaTec.EvtaVel.Channel">Channel</see> from the collection.
            /// </summary>
            /// <param name="value">The <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to remove from the collection.</param>
            public void Remove(Channel value) {
                // RemoveAt is called while this lock is held. Monitor locks are re-entrant, so
                // this cannot deadlock on the same thread.
                lock(InnerList) {
                    // This will find the first occurrence
                    int index = InnerList.IndexOf(value, 0);
                    if (index != -1) {
                        RemoveAt(index);
                    }
                }
            }

            /// <summary>
            /// Returns a value indicating whether the collection contains the specified <see cref="JaltaTec.EvtaVel.Channel">Channel</see>.
            /// </summary>
            /// <param name="value">The <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to locate in the collection.</param>
            /// <exception cref="ArgumentNullException"><paramref>value</paramref> is a null reference in the driver.</exception>
            public bool Contains(Channel value) {
                // This will return -1 if the value is not found.
                return (IndexOf(value) != -1);
            }

            /// <summary>
            /// Removes all <see cref="JaltaTec.EvtaVel.Channel">Channel</see>s from the collection.
            /// </summary>
            public void Clear() {
                lock(InnerList) {
                    // Channels are dropped without being disposed.
                    InnerList.Clear();
                }
            }

            /// <summary>
            /// Searches for the specified <see cref="JaltaTec.EvtaVel.Channel">Channel</see>  and returns the zero-based index of the first
            /// occurrence within the collection.
            /// </summary>
            /// <param name="value">The <see cref="JaltaTec.EvtaVel.Channel">Channel</see> to locate in the collection.</param>
            /// <exception cref="ArgumentNullException"><paramref>value</paramref> is a null reference in the driver.</exception>
            public int IndexOf(Channel value) {
                // Null is rejected rather than searched for.
                if (value == null) {
                    throw new ArgumentNullException(ResourceStrings.Lookup(6512));
                }
                lock(InnerList) {
                    // This will return the first occurrence of the object, or -1 if the
                    // object is not found in the collection.
                    return InnerList.IndexOf(value, 0);
                }
            }

            #region IList members.

            object IList.this[int index] {
                get {
                    return this[index];
                }
                set {
                    this[index] = (Channel)value;
                }
            }


            int IList.Add(object item) {
                if (item == null) {
                    throw new ArgumentNullException(ResourceStrings.Lookup(6412), ResourceStrings.Lookup(6458));
                }

                Channel chanItem = (Channel)item;
                
                // A channel with an empty label gets the prefix plus the lowest number not yet
                // used, starting at 1. For example, if the prefix plus 1 and plus 2 exist, the
                // channel is named with 3.
                if (chanItem.Label.Length == 0) {
                    int i = 1;
                    while (true) {
                        string deviceKey = ResourceStrings.Lookup(6285) + i;
                        bool hasKey = false;

                        foreach (Channel existingItem in InnerList) {
                            if (deviceKey == existingItem.Label) {
                                hasKey = true;
                                break;
                            }
                        }

                        if (!hasKey) {
                            chanItem.Label = deviceKey;
                            break;
                        }
                        i++;
                    }


                } else {
                    // A channel that arrives with an explicit label must not match any existing
                    // label.
                    foreach (Channel existingItem in InnerList) {
                        if (existingItem.Label == chanItem.Label) {
                            throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_DUPLICATE_LABEL));
                        }
                    }
                }

                // A channel that already belongs to a component is removed from that component
                // first, so it is held by only one owner.
                if (chanItem.Parent != null) {
                    chanItem.Parent.Channels.InnerList.Remove(chanItem);
                }
                chanItem.Parent = owner;
                // The object is added as given. It was cast to Channel above, so a non-Channel
                // object throws before reaching this point.
                return InnerList.Add(item);
            }

            bool IList.Contains(object item) {
                // This will return -1 if the value is not found.
                return (IndexOf((Channel)item) != -1);
            }

            int IList.IndexOf(object item) {
                if (item == null) {
                    throw new ArgumentNullException(ResourceStrings.Lookup(8171));
                }

                lock(InnerList) {
                    // This will return the first occurrence of the object, or -1 if the
                    // object is not found in the collection.
                    return InnerList.IndexOf(item, 0);
                }
            }

            void IList.Insert(int index, object item) {
                if (item == null) {
                    throw new ArgumentNullException(ResourceStrings.Lookup(2452));
                }
                if (index < 0 || index > InnerList.Count) {
                    throw new ArgumentOutOfRangeException(ResourceStrings.Lookup(4061));
                }

                lock(InnerList) {
                    InnerList.Insert(index, item);
                }
            }

            void IList.Remove(object item) {

                lock(InnerList) {
                    // This will find the first occurrence
                    int index = InnerList.IndexOf(item, 0);
                    if (index != -1) {
                        RemoveAt(index);
                    }
                }
            }

            public bool IsFixedSize {
                get { return false; }
            }

            public bool IsSynchronized {
                get { return false; }
            }

            public int Count {
                get {
                    lock(InnerList) {
                        return InnerList.Count;
                    }
                }
            }

            public void CopyTo(Array array, int index) {
                lock(InnerList) {
                    // Elements are written starting at array[index], and the array must have room
                    // for Count elements from that position.
                    int Count = InnerList.Count;
                    for (int i = 0; i < Count; i++) {
                        array.SetValue(InnerList[i], i + index); 
                    }
                }
            }

            public object SyncRoot {
                get {
                    // The object returned here is the wrapper, not the list that the methods lock
                    // on internally.
                    return this;
                }
            }

            #endregion IList members.


            #region IEnumerable members.

            public IEnumerator GetEnumerator() {
                // The enumerator walks the live list, so changing the collection during a foreach
                // throws.
                return InnerList.GetEnumerator();
            }

            #endregion IEnumerable members.

        }
    }

}
