using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

    class ClientConnection
    {
        readonly object _availableLock = new object();
        readonly object _ownerLock = new object();
        readonly ManualResetEvent _readyEvent = new ManualResetEvent(false);
        bool _available;
        bool _owned;
        TcpClient _client;
        Thread _thread;
        DateTime _timeStamp;
        Encoding _encoding;

        public ClientConnection(TcpClient client, Encoding encoding)
        {
            _client = client;
            _timeStamp = DateTime.UtcNow;
            _encoding = encoding;
        }

        public ManualResetEvent ClosedEvent
        {
            get { return _readyEvent; }
        }

        public bool IsReceiving
        {
            get { return _available; }
            // Only the setters take the locks. The getters read the fields without them.
            set { lock (_availableLock) { _available = value; } }
        }

        public bool IsSending
        {
            get { return _owned; }
            set { lock (_ownerLock) { _owned = value; } }
        }

        public TcpClient Client
        {
            get { return _client; }
            set { _client = value; }
        }

        public Thread Worker
        {
            get { return _thread; }
            set
            {
                // A new thread is accepted only when none is set or the previous one has finished.
                if (!ThreadUnusable())
                    throw new Exception(ResourceStrings2.Lookup(6319));

                _thread = value;
            }
        }

        // The names the unsolicited-message listener uses.
        public TcpClient LocalTcpClient { get { return Client; } set { Client = value; } }
        public Thread LocalTcpThread { get { return Worker; } set { Worker = value; } }
        public ManualResetEvent m_StopEvent { get { return ClosedEvent; } }
        public volatile bool m_StopClient;
        public volatile bool m_InactiveClient;

        public DateTime LastActivity
        {
            get { return _timeStamp; }
        }

        public Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        /// <summary>
        /// Verify connection is still up.
        /// </summary>
        public bool IsConnected()
        {
            // Using the Connected property is not accurate if transmitting data
            // It takes whether the last send or receive operation worked, so it can return false during active communications
            // In addition receiving a FIN segment from the remote end may not change the Connected property either
            try
            {
                return _client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsReadable()
        {
            // TCP local socket is still up and available or TCP local socket has been gracefully closed
            bool isConnectionClosed = _client.Client.Available == 0 && _client.Client.Poll(1, System.Net.Sockets.SelectMode.SelectRead) && _client.Client.Available == 0;

            // Every check updates LastActivity, whether or not the connection is still open.
            _timeStamp = DateTime.UtcNow;

            return !isConnectionClosed;
        }

        /// <summary>
        /// Close the TcpClient
        /// </summary>
        public void Close()
        {
            // The lock is taken on the TcpClient itself, so Close is serialised with any other
            // code that locks the same client.
            lock (_client)
            {
                _client.Close();
            }
        }

        private bool ThreadUnusable()
        {
            if (_thread == null)
                return true;

            // If the thread was started and has exited
            return ((_thread.ThreadState & (ThreadState.Aborted | ThreadState.Stopped)) != 0 &&
                    (_thread.ThreadState & ThreadState.Unstarted) == 0);
        }
    }
