/*
 * Defines the event argument objects raised for unsolicited messages: one carries a received tag
 * payload and the other carries an error text. The received variant copies the route bytes and the
 * raw payload at construction. It decodes the payload only on demand. GetValues copies the bytes
 * into an array of DotNetType, and GetStructuredValues hands them to a StructEncoding<T> when
 * DotNetType is Object. Both return a read-only wrapper, and the internal setters mean only this
 * assembly fills these objects.
 */
using JaltaTec.EvtaVel.AB.Logix;
using JaltaTec.EvtaVel.AB.Logix.Data;
using static JaltaTec.EvtaVel.AB.Protocol.CIP.DataType;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
    public class UnsolicitedMessageReceivedEventArgs : EventArgs
    {
        private string m_IPSender;
        private string m_IPLocal;
        private List<byte> m_RoutePathBytes = new List<byte>();
        private string m_HwTagName;
        private int m_Elements;
        private TagType m_HWTagType;
        private Type m_DotNetType;
        private string m_StructTypeHint;
        private DateTime m_Timestamp;
        private byte[] m_RawValues;
        private UnsolicitedMessage.MessageType m_MsgType;

        public string IPSender { get { return m_IPSender; } internal set { m_IPSender = value; } }
        public string IPLocal { get { return m_IPLocal; } internal set { m_IPLocal = value; } }
        /// <summary>
        /// Joins the route bytes as decimal numbers with no separator; e.g. bytes {1, 0, 18} give
        /// "1018".
        /// </summary>
        public string Routing { get { return string.Join("", this.m_RoutePathBytes); } }
        public string HwTagName { get { return m_HwTagName; } internal set { m_HwTagName = value; } }
        public int Elements { get { return m_Elements; } internal set { m_Elements = value; } }
        public TagType HWTagType { get { return m_HWTagType; } internal set { m_HWTagType = value; } }
        public Type DotNetType { get { return m_DotNetType; } internal set { m_DotNetType = value; } }
        public string StructTypeHint { get { return m_StructTypeHint; } internal set { m_StructTypeHint = value; } }
        public DateTime Timestamp { get { return m_Timestamp; } internal set { m_Timestamp = value; } }
        public UnsolicitedMessage.MessageType MsgType { get { return m_MsgType; } internal set { m_MsgType = value; } }
        public List<byte> RoutePathBytes { get { return m_RoutePathBytes; } internal set { m_RoutePathBytes = value; } }

        /// <summary>
        /// routeBytes and rawValues may be null. Route bytes are appended to this object's own
        /// list, and raw values are copied into a new array, so later changes to the caller's
        /// buffers don't reach this object. With null rawValues, m_RawValues stays null.
        /// </summary>
        internal UnsolicitedMessageReceivedEventArgs(string ipSender, string ipLocal, byte[] routeBytes, string hwTagName, int elements, TagType hwTagType, Type dotNetType, string structTypeHint, DateTime timestamp, UnsolicitedMessage.MessageType msgType, byte[] rawValues)
        {
            m_IPSender = ipSender;
            m_IPLocal = ipLocal;
            if(routeBytes!=null)
                m_RoutePathBytes.AddRange(routeBytes);
            m_HwTagName = hwTagName;
            m_Elements = elements;
            m_HWTagType = hwTagType;
            m_DotNetType = dotNetType;
            m_StructTypeHint = structTypeHint;
            m_Timestamp = timestamp;
            m_MsgType = msgType;
            if (rawValues != null)
            {
                m_RawValues = new byte[rawValues.Length];
                Buffer.BlockCopy(rawValues, 0, m_RawValues, 0, rawValues.Length);
            }
        }
        
        /// <summary>
        /// Works only when DotNetType is Object, which is the value DataType.ToSystemType gives for
        /// structure and unrecognized codes. It creates m_Elements fresh T instances, then lets
        /// encStruct.LoadFrom fill them from the raw bytes; e.g. Elements 4 yields four T values.
        /// </summary>
        public ReadOnlyCollection<T> GetStructuredValues<T>(StructEncoding<T> encStruct) where T : new()
        {
            if (this.DotNetType != typeof(Object)) 
                throw new InvalidOperationException("T value from StructEncoding<T> must match DotNetType (only valid for struct tags!) [eg: StructEncoding.Get(tag.DotNetType) ]");

            List<T> vals = new List<T>(m_Elements);
            for (int i = 0; i < m_Elements; i++)
            {
                vals.Add((T)System.Activator.CreateInstance(typeof(T)));
            }
            encStruct.LoadFrom(vals, m_RawValues);
            return vals.AsReadOnly();
        }

        /// <summary>
        /// For plain types it allocates a DotNetType array of m_Elements slots and copies the raw
        /// bytes in byte for byte, so the raw length must not exceed Elements times the element
        /// size; e.g. 3 DINT elements make an int[3] filled from 12 bytes. When DotNetType is
        /// Object, the raw bytes come back as a byte array.
        /// </summary>
        public ReadOnlyCollection GetValues()
        {
            Array buffer;
            if (DotNetType == typeof(Object))
                buffer = Array.CreateInstance(typeof(byte), m_RawValues.Length);
            else
                buffer = Array.CreateInstance(DotNetType, m_Elements);

            Buffer.BlockCopy(m_RawValues, 0, buffer, 0, m_RawValues.Length);
            return new ReadOnlyCollection(buffer);
        }

        /// <summary>
        /// Untyped read-only wrapper: the constructor copies every element of the given list into
        /// InnerList, and the indexer returns elements as object.
        /// </summary>
        public class ReadOnlyCollection : System.Collections.ReadOnlyCollectionBase
        {
            internal ReadOnlyCollection(System.Collections.IList values)
            {
                InnerList.AddRange(values);
            }

            public object this[int index]
            {
                get { return InnerList[index]; }
            }
        }
    }

    /// <summary>
    /// Error counterpart of the received event; its internal constructor sets the sender and local
    /// addresses, the timestamp and a message text.
    /// </summary>
    public class UnsolicitedMessageErrorEventArgs : EventArgs
    {
        private string m_IPSender;
        private string m_IPLocal;
        private DateTime m_Timestamp;
        private string m_Message;

        public string IPSender { get { return m_IPSender; } internal set { m_IPSender = value; } }
        public string IPLocal { get { return m_IPLocal; } internal set { m_IPLocal = value; } }
        public DateTime Timestamp { get { return m_Timestamp; } internal set { m_Timestamp = value; } }
        public string Message { get { return m_Message; } internal set { m_Message = value; } }
        
        internal UnsolicitedMessageErrorEventArgs(string ipSender, string ipLocal, DateTime timestamp, string message)
        {
            m_IPSender = ipSender;
            m_IPLocal = ipLocal;
            m_Timestamp = timestamp;
            m_Message = message;
        }
    }
}
