/*
 * Opens a TCP connection to the controller named by a device's route path, registers a session on
 * it, and runs batched tag transactions for lists of items, with license checks guarding both
 * construction and every transaction. Transact and TransactAsync check the arguments and the
 * license, then hand off to TransactCore or TransactCoreAsync. Inside channelState.Lock(), those
 * methods connect and register, read the firmware revision once per registration, serve
 * hardware-name items and set up the route. They then send the remaining items as slow writes or
 * fast reads. All calls share the connection fields (transport, currentEndPoint,
 * sessionRegistered, needsReroute, lastRoutePath, connectionId2), and ResetConnection clears them
 * together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using JaltaTec.Util;
using JaltaTec.EvtaVel;
using JaltaTec.EvtaVel.AB.Logix.Data;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
    [Serializable()]
    [LicenseProvider(typeof(ProductLicenseProvider))]
    public partial class Channel : EvtaVel.Channel
    {
        #region Public Properties

        /// <summary>
        /// Reads and writes go straight to the transport's NoDelay, so the channel keeps no copy of
        /// its own. The transport is marked NonSerialized and the streaming constructor builds a
        /// new one, so a value set here is not restored after deserialization. The hidden designer
        /// visibility keeps it out of generated designer code.
        /// </summary>
        [DefaultValue(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Determines whether the Channel will use the Nagle algorithm. Default is false.")]
        public bool TcpNoDelay
        {
            get { return transport.NoDelay; }
            set { transport.NoDelay = value; }
        }

        /// <summary>
        /// The flag is stored in isOpen. TransactCore and TransactCoreAsync read it when they find
        /// the transport disconnected, and fire INFO_SOCKET_CLOSED_BY_REMOTE_HOST only when it is
        /// set. The streaming constructor restores it from the "_flagNotifyOnRemoteDisconnect"
        /// entry.
        /// </summary>
        [DefaultValue(false)]
        [Category("Channel Settings")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Gets or sets a flag that indicates whether to notify your application via an event when the remote host disconnects.")]
        [Browsable(true)]
        public bool NotifyOnRemoteDisconnect
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        [Category("Channel Collections")]
        [Description("The device collection for this channel.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public override EvtaVel.Channel.DeviceCollection Devices
        {
            // The collection is created on first read and bound to this channel, so callers never
            // see null. The streaming constructor relies on this when it adds deserialized devices
            // through Devices before any other access.
            get { return _devices ?? (_devices = new EvtaVel.Channel.DeviceCollection(this)); }
        }

        #endregion Public Properties

        /// <summary>
        /// Mirrors the outcome of the latest ValidateLicense call: true after a successful
        /// validation and false after any failure. A trial license that validated but is expired or
        /// not started also leaves it false.
        /// </summary>
        internal bool IsLicenseValid
        {
            get { return _licenseValid; }
        }

        #region Private Attributes

        /// <summary>
        /// Backing field for NotifyOnRemoteDisconnect. It is the one private field in this group
        /// without NonSerialized, and the streaming constructor sets it from the stored flag.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isOpen;

        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort connectionId = DataHelper.LOWORD(DateTime.Now.Millisecond);

        /// <summary>
        /// Port used when the host part of a route path carries no ":port" suffix. It is also the
        /// port the transport is created with, both in the field initializer and in the streaming
        /// constructor.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int DefaultPort = 44818;

        /// <summary>
        /// Starting value of currentConnectionSize, 500. It is internal so other code in the
        /// assembly can use the same figure.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const int DefaultConnectionSize = 500;

        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const int MaxConnectionSize = 4000;

        /// <summary>
        /// Connection size that decides the fast/slow split in both transaction paths, through
        /// PacketWriter.SubtractTwenty and PacketWriter.SubtractEighteen. It starts at
        /// DefaultConnectionSize.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int currentConnectionSize = DefaultConnectionSize;

        /// <summary>
        /// One TCP transport per channel, shared by every device and every call. ResetConnection
        /// closes it, and ConnectToDevice reopens it when it is found disconnected.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TcpTransport transport = new TcpTransport(DefaultPort);

        /// <summary>
        /// Route path compared with the device's RoutePath before each transaction, and
        /// ResetConnection sets it to empty. CloseRoute runs only when needsReroute is set and the
        /// two paths differ.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string lastRoutePath;

        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint requestCounter;

        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort sequenceId;

        /// <summary>
        /// Together with lastRoutePath, decides whether CloseRoute runs before a transaction. It is
        /// cleared on every new TCP connect, in ResetConnection and in UnregisterSession, so right
        /// after a reconnect no CloseRoute is attempted.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool needsReroute;

        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime lastActivity;

        /// <summary>
        /// Session handle taken from the register reply, read as the UInt32 at byte offset 4 of the
        /// 28-byte reply. UnregisterSession sends it back and then sets it to 0.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint connectionId2;

        /// <summary>
        /// True between a successful RegisterSession and the next reset, reconnect or unregister.
        /// RegisterSession returns at once while it is set, so a session is registered only once
        /// per TCP connection.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool sessionRegistered;

        /// <summary>
        /// Endpoint of the current connection. ConnectToDevice stores the first one it resolves,
        /// and when a later device resolves to a different endpoint it resets the connection before
        /// reconnecting.
        /// </summary>
        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IPEndPoint currentEndPoint;

        [NonSerialized()]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool hasPendingRead;

        #endregion Private Attributes

        #region Constructor

        /// <summary>
        /// Validates the license while holding a named system mutex, so constructions in separate
        /// threads or processes take turns. If the platform rejects named mutexes with
        /// NotSupportedException, the same steps run with an unnamed mutex.
        /// </summary>
        public Channel()
        {
            try
            {
                using (Mutex mymutex = new Mutex(false, "7E571A35-700C-4B04-AE45-BDE75EC27BDA"))
                {
                    // lockWasTaken records whether WaitOne returned true, and ReleaseMutex runs
                    // only in that case. The validation sits in the finally block so it still runs
                    // when WaitOne throws AbandonedMutexException.
                    bool lockWasTaken = false;
                    try
                    {
                        lockWasTaken = mymutex.WaitOne();
                    }
                    catch (AbandonedMutexException) { }
                    finally
                    {
                        // The inner try/finally releases the mutex even when ValidateLicense
                        // throws. That LicenseException then leaves the constructor, because the
                        // outer catch handles only NotSupportedException, so an unlicensed Channel
                        // fails to construct.
                        try
                        {
                            #region License Validation

                            ValidateLicense();

                            #endregion License Validation
                        }
                        finally
                        {
                            if (lockWasTaken) mymutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (NotSupportedException) // mono does not support any but local mutexes
            {
                // Same sequence as above with an unnamed mutex. It runs only after creating the
                // named one raised NotSupportedException.
                using (Mutex mymutex = new Mutex())
                {
                    bool lockWasTaken = false;
                    try
                    {
                        lockWasTaken = mymutex.WaitOne();
                    }
                    catch (AbandonedMutexException) { }
                    finally
                    {
                        try
                        {
                            #region License Validation

                            ValidateLicense();

                            #endregion License Validation
                        }
                        finally
                        {
                            if (lockWasTaken) mymutex.ReleaseMutex();
                        }
                    }
                }
            }            

            // Cuts the namespace prefix from the type's full name, which leaves "Channel" for this
            // class. It applies only when no description has been set.
            if (Description.Length == 0)
            {
                Description = GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Logix.Net.".Length);
            }
        }

        // The special streaming constructor added when implementing ISerializable  
        protected Channel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Devices are stored as a count under "deviceCount" plus one entry per device, named
            // "device0", "device1" and so on. With a count of 2 the loop reads "device0" and
            // "device1" and adds each through Devices.
            int deviceCount = info.GetInt32("deviceCount");
            for (int i = 0; i < deviceCount; i++)
            {
                Device dev = (Device)info.GetValue("device" + i.ToString(), typeof(Device));
                Devices.Add(dev);
            }
            // Restores the notify flag, then gives the channel a new transport on the default
            // port. No connection or session state is carried across.
            isOpen = info.GetBoolean("_flagNotifyOnRemoteDisconnect");
            transport = new TcpTransport(DefaultPort);

            // Repeats the constructor's license check under a second named mutex, with the same
            // NotSupportedException fallback, so a deserialized channel is validated too.
            try
            {
                using (Mutex mymutex = new Mutex(false, "61562264-217B-4B6E-8F6E-AE41E3E86A48"))
                {
                    bool lockWasTaken = false;
                    try
                    {
                        lockWasTaken = mymutex.WaitOne();
                    }
                    catch (AbandonedMutexException) { }
                    finally
                    {
                        try
                        {
                            #region License Validation

                            ValidateLicense();

                            #endregion License Validation
                        }
                        finally
                        {
                            if (lockWasTaken) mymutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (NotSupportedException) // mono does not support any but local mutexes
            {
                using (Mutex mymutex = new Mutex())
                {
                    bool lockWasTaken = false;
                    try
                    {
                        lockWasTaken = mymutex.WaitOne();
                    }
                    catch (AbandonedMutexException) { }
                    finally
                    {
                        try
                        {
                            #region License Validation

                            ValidateLicense();

                            #endregion License Validation
                        }
                        finally
                        {
                            if (lockWasTaken) mymutex.ReleaseMutex();
                        }
                    }
                }
            }
        }

        #endregion Constructor

        #region Exposed TCP Functions

        #region License Validation

        /// <summary>
        /// Asks LicenseManager to validate this type through the provider named in the
        /// LicenseProvider attribute, and keeps the returned license in session for the
        /// per-transaction trial checks. _licenseValid is set true before the trial tests, but a
        /// LicenseException they throw is caught by the first catch below, which clears the flag
        /// again and rethrows. For example, an expired trial ends with _licenseValid false and the
        /// "ALLOTTED TIME" message.
        /// </summary>
        private void ValidateLicense()
        {
            try
            {
                session = (ProductLicense)LicenseManager.Validate(typeof(Channel), this);
                _licenseValid = true;
                if (session.IsTrialOnly)
                {
                    if (session.IsExpired)
                    {
                        throw new LicenseException(GetType(), this, "THE ALLOTTED TIME FOR THIS TRIAL VERSION HAS EXPIRED.");
                    }
                    if (!session.HasStarted)
                    {
                        throw new LicenseException(GetType(), this, "NON-RUNTIME EXECUTION OF TRIAL VERSION FORBIDDEN.");
                    }
                }
            }
            catch (LicenseException lex)
            {
                _licenseValid = false;
                // A LicenseException whose message contains the null-argument text is replaced by
                // one that points at the license file. Any other LicenseException is rethrown
                // unchanged.
                if (lex.Message.Contains("Value cannot be null."))
                {
                    throw new LicenseException(GetType(), this, "INVALID LICENSE OR NO EVTAVEL ENTRY IN ..\\BIN\\DEBUG\\LICENSES.LIC (OR ..\\BIN64\\RELEASE\\LICENSES.LIC)");
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as an InvalidCastException from the cast above, is
                // turned into a LicenseException that carries the original message, so
                // ValidateLicense throws only LicenseException.
                _licenseValid = false;
                throw new LicenseException(GetType(), this, "LICENSE VALIDATION FAULT: " + ex.Message);
            }
        }

        #endregion License Validation

        #region TCP Helper Routines

        /// <summary>
        /// Splits the route path on commas and checks its shape per model. Model.ControlLogix needs
        /// an odd number of parts, so "A,1,0" (3 parts) passes and "A,1" (2 parts) fails.
        /// Model.Micro800 needs exactly one part, and other models get no count check.
        /// </summary>
        internal void ConnectToDevice(Device device)
        {
            char[] delims = new char[] { ',' };
            string[] pathParts = device.RoutePath.Split(delims);
            if (device.Model == Model.ControlLogix)
            {
                if ((pathParts.Length & 1) != 1)
                    throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));
            }
            if (device.Model == Model.Micro800)
            {
                if (pathParts.Length != 1)
                    throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));
            }
            // The first part names the host, with an optional ":port" suffix, and an empty first
            // part, as in ",1,0", is rejected. String.Split never returns an empty array, so
            // pathParts[0] always exists.
            string part0 = pathParts[0];
            if (part0.Length < 1)
            {
                throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));
            }
            int port = DefaultPort;
            string ip = part0;
            // UInt16.Parse limits the port to 0 through 65535. "A:70000" overflows and "A:" fails
            // to parse, and both become ERROR_INVALID_ROUTEPATH_FORMAT. ip is shortened only after
            // the parse succeeds.
            int colon = part0.IndexOf(':');
            if (colon != (-1))
            {
                try
                {
                    port = System.UInt16.Parse(part0.Substring(colon + 1));
                    ip = part0.Substring(0, colon);
                }
                catch
                {
                    throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT));
                }
            }
            // Trimming lets spaces around the host pass, as in " A :2222". Literal addresses are
            // parsed directly, and anything else goes through DNS, which keeps the first IPv4
            // address. If DNS returns no IPv4 address, Array.Find yields null and the IPEndPoint
            // constructor throws ArgumentNullException.
            ip = ip.Trim();
            IPEndPoint ep;
            if (SocketHelper.IsValidIPAddress(ip))
            {
                ep = new IPEndPoint(IPAddress.Parse(ip), port);
            }
            else
            {
                ep = new IPEndPoint
                    (
                        Array.Find<IPAddress>(Dns.GetHostEntry(ip).AddressList, match: item => item.AddressFamily == AddressFamily.InterNetwork),
                        port
                    );
            }
            // The first resolved endpoint is recorded. A different endpoint later closes the
            // socket through ResetConnection, so the block below connects to the new one, and
            // currentEndPoint changes only after that connect succeeds.
            if (currentEndPoint == null) currentEndPoint = ep;
            if (!Equals(currentEndPoint, ep)) ResetConnection();
            // A new connection always clears needsReroute and sessionRegistered. This happens in
            // the finally block, so it also happens when Connect throws, and a fresh socket
            // therefore needs a new session and route before any item traffic.
            if (!transport.IsConnected())
            {
                try
                {
                    transport.Connect(ep, device.TimeoutConnect);
                    currentEndPoint = ep;
                }
                finally
                {
                    needsReroute = false;
                    sessionRegistered = false;
                }
            }
        }

        /// <summary>
        /// Checks the license on the calling thread first, then runs the blocking ConnectToDevice
        /// on the thread pool. Its exceptions surface at the await.
        /// </summary>
        internal async Task ConnectToDeviceAsync(Device device)
        {
            ValidateLicense();
            await Task.Run(() =>
            {
                ConnectToDevice(device);
            });
        }

        /// <summary>
        /// Clears session and route state and closes the transport, so the next ConnectToDevice
        /// sees a disconnected transport and opens a new socket. The transport failures in
        /// RegisterSession and UnregisterSession call it before rethrowing.
        /// </summary>
        private void ResetConnection()
        {
            sessionRegistered = false;
            needsReroute = false;
            lastRoutePath = "";
            transport.Close();
            /* Allow Open(.) call to change port and ip address, if they are not the same as last connect attempt. */
        }

        /// <summary>
        /// Connects if needed, then returns early when a session already exists on this socket.
        /// Otherwise it sends a register request with a 4-byte body holding 1, 0, 0, 0 and expects
        /// a reply of exactly 28 bytes. In that reply, the UInt32 at offset 8 is the status and the
        /// UInt32 at offset 4 becomes connectionId2.
        /// </summary>
        private void RegisterSession(Device device)
        {
            ConnectToDevice(device);
            if (sessionRegistered) return;
            try
            {
                // If setting the timeout throws, the connection is reset before rethrowing, the
                // same as for the write and read below.
                transport.Timeout = device.TimeoutTransaction;
            }
            catch
            {
                ResetConnection();
                throw;
            }
            int size;
            // The buffer is sized to the one reply length accepted below, and Read2 is asked for
            // at most 28 bytes starting at offset 0.
            byte[] inb = new byte[28];
            CipRequest outb = new CipRequest(new CipService(ServiceCode.RegisterSession));
            outb.AppendByte(1); /* protocol version */
            outb.AppendByte(0);
            outb.AppendByte(0); /* options flags */
            outb.AppendByte(0);
            outb.WriteTable();

            try
            {
                // The whole encoded request is written with the transaction timeout. Any failure
                // resets the connection, so the partly used socket is not reused.
                transport.Write3(outb.GetBytes(), device.TimeoutTransaction);
            }
            catch (Exception)
            {
                ResetConnection();
                throw;
            }

            try
            {
                size = transport.Read2(inb, 0, 28, device.TimeoutTransaction);
            }
            catch
            {
                ResetConnection();
                throw;
            }

            // size is compared as the number of bytes read. A short reply, for example 24 bytes,
            // resets the connection and raises ERROR_SOCKET_RECV.
            if (size != 28)
            {
                ResetConnection();
                throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
            }

            // A nonzero status raises a DeviceException in the AB_CIP category without a reset.
            // The socket stays open with sessionRegistered still false, so the next call sends a
            // new register request.
            uint status = BitConverter.ToUInt32(inb, 8);
            if (status != 0)
            {
                throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, (int)status));
            }

            /* return Session handle (to caller) */
            connectionId2 = BitConverter.ToUInt32(inb, 4);

            sessionRegistered = true;

            // Initialized is true only for Model.ControlLogix, and TransactCore calls SetupRoute
            // only for initialized devices. RouteRevision is zeroed so the next transaction reads
            // the CPU information again for the new session.
            device.Initialized = device.Model == Model.ControlLogix;
            device.RouteRevision = 0;
        }

        /// <summary>
        /// Validates the license again on each call before registering on the thread pool. In
        /// TransactCoreAsync a LicenseException from this check reaches the general Exception catch
        /// there.
        /// </summary>
        private async Task RegisterSessionAsync(Device device)
        {
            ValidateLicense();
            /* register new session with Logix-family controller */
            await Task.Run(() =>
            {
                RegisterSession(device);
            });
        }

        /// <summary>
        /// Does nothing when no session is registered. Otherwise it sends the unregister request
        /// and waits for no reply. A write failure resets the connection and rethrows, and only a
        /// successful write clears the session fields.
        /// </summary>
        private void UnregisterSession(Device device)
        {
            CipRequest outb;

            /* deregister session at Logix-family controller */
            if (!sessionRegistered) return;
            // The request carries connectionId2, the handle returned at registration. WriteTable
            // is called before the bytes are taken, as in RegisterSession.
            outb = new CipRequest(new CipService(ServiceCode.UnregisterSession, connectionId2));
            outb.WriteTable();

            try
            {
                transport.Write2(outb.GetBytes(), 0, outb._nextPosition, device.TimeoutTransaction);
            }
            catch
            {
                ResetConnection();
                throw;
            }
            sessionRegistered = false;
            needsReroute = false;
            connectionId2 = 0;
        }

        /// <summary>
        /// Same pattern as ConnectToDeviceAsync: a license check on the caller's thread, then
        /// UnregisterSession on the thread pool.
        /// </summary>
        private async Task UnregisterSessionAsync(Device device)
        {
            ValidateLicense();
            /* deregister session at Logix-family controller */
            await Task.Run(() =>
            {
                UnregisterSession(device);
            });
        }

        #endregion TCP Helper Routines

        #endregion Exposed TCP Functions

        /// <exception cref="System.ObjectDisposedException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ComponentModel.LicenseException"></exception>
        /// <exception cref="EvtaVel.ChannelException"></exception>
        /// <exception cref="EvtaVel.DeviceException"></exception>
        internal override void Transact(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
        {
            #region Argument Conditional Exceptions

            // Checks run in a fixed order: disposal, null arguments, an empty list, then the
            // license. The license branches mark every item bad and write the message into results
            // at the same position, so results needs an entry for each item. These branches use
            // the stored _licenseValid flag and session, and do not run ValidateLicense again.
            if (IsDisposed) throw new ObjectDisposedException(Label);

            #region Conditionally Violated Pre-conditions

            if (items == null) throw new ArgumentNullException("items");
            if (results == null) throw new ArgumentNullException("results");
            if (device == null) throw new ArgumentNullException("device");
            if (items.Count == 0) throw new ArgumentException("The collection size cannot be zero (0)", "items");

            if (!_licenseValid)
            {
                int i = 0;
                foreach (EvtaVel.Item item in items)
                {
                    item.MarkBad();
                    item.RaiseError(new ItemEventArgs("FATAL ERROR. UNLICENSED USE."), IsDisposed);
                    results[i++].SetSystemMessage("FATAL ERROR. UNLICENSED USE.");
                }
                throw new LicenseException(this.GetType(), this, "FATAL ERROR. UNLICENSED USE." + Environment.NewLine + Environment.NewLine + "LICENSE VALIDATION: Licensed Channel not found in LICENSES.LIC there in ..\\BIN\\DEBUG\\ (or ..\\BIN64\\RELEASE\\)," + Environment.NewLine + Environment.NewLine + "SEE: Lib/Net45/EvtaVel/Docs/EvtaVel_V4_Net45.chm or Lib/NetCore8/EvtaVel/Docs/EvtaVel_V4_NetCore8.chm or Lib/NetCore9/EvtaVel/Docs/EvtaVel_V4_NetCore9.chm (Lib/Netstandard2/EvtaVel/Docs/EvtaVel_V4_Netstandard2.chm) : Type:JaltaTec.EvtaVel.AB.Logix.Net.Channel for full documentation.");
            }

            // Trial expiry is tested on each call, not only when the channel was built.
            if (session.IsTrialOnly && session.IsExpired)
            {
                int i = 0;
                foreach (Item item in items)
                {
                    item.MarkBad();
                    item.RaiseError(new ItemEventArgs("TRIAL VERSION EXPIRED."), IsDisposed);
                    results[i++].SetSystemMessage("TRIAL VERSION EXPIRED.");
                }
                throw new LicenseException(this.GetType(), this, "TRIAL VERSION EXPIRED.");
            }

            #endregion Conditionally Violated Pre-conditions

            #endregion Argument Conditional Exceptions

            TransactCore(items, results, device);
        }

        /// <summary>
        /// The work of Transact after its argument and licence checks.
        /// </summary>
        internal void TransactCore(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
        {
            // Transactions is counted before any work, so failed transactions count too.
            // Everything below runs inside the scope from channelState.Lock(), and the using
            // statement disposes it on every exit, including exceptions and the early return for
            // hardware-only batches.
            Transactions++;
            using (channelState.Lock())
            {
                // Values are loaded before the work (the getter loads them where none are held),
                // so an item that fails below stays BAD when its Values are read.
                foreach (EvtaVel.Item item in items)
                    _ = item?.Values;

                #region Connect/Register Routines

                #region Connect To Hardware
                // A dropped socket is reset here so the registration below reconnects. The
                // disconnect event fires only when NotifyOnRemoteDisconnect is set.
                if (!transport.IsConnected())
                {
                    ResetConnection();
                    if (isOpen)
                        FireError(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST));
                }
                #endregion Connect To Hardware

                // In the catch blocks below, index walks the items in order, so results[n] gets
                // the message for items[n]. Like the license checks, these catches expect every
                // item to be non-null.
                int index = 0;
                try
                {
                    // RegisterSession also connects. The three catches split failures by kind: a
                    // ChannelException counts against the channel and fires its own event args, a
                    // DeviceException counts against the device, and anything else is wrapped into
                    // new ChannelEventArgs. Each catch marks all items bad and rethrows the
                    // original exception.
                    RegisterSession((Device)device);
                }
                #region Error Handling
                catch (ChannelException cex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                        results[index++].SetSystemMessage(cex.Message);
                    }
                    Errors++;
                    FireError(cex.SourceEventArgs);
                    throw;
                }
                catch (DeviceException dex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                        results[index++].SetSystemMessage(dex.Message);
                    }
                    // Device exceptions go to the device's own Errors counter and error event, not
                    // the channel's.
                    device.Errors++;
                    device.FireError(dex.SourceArgs);
                    throw;
                }
                catch (Exception ex)
                {
                    // An exception that is neither a channel nor a device exception is wrapped in
                    // ChannelEventArgs built from its message, so the channel's error event still
                    // fires for it.
                    var ce = new ChannelEventArgs(ex.Message);
                    foreach (Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
                        results[index++].SetSystemMessage(ex.Message);
                    }
                    Errors++;
                    FireError(ce);
                    throw;
                }
                #endregion Error Handling

                #region Adjust Configurable Timeout
                // The timeout is applied on every transaction, so a changed TimeoutTransaction
                // takes effect on the next call even when the session is reused.
                transport.Timeout = device.TimeoutTransaction;
                #endregion Adjust Configurable Timeout

                #region Get Major Firmware Revision for device
                // RouteRevision is 0 after each new registration, so the CPU information is read
                // once per session. The read uses a throwaway Item built with the current time
                // string and "@@@CPU_INFO@@@", with the same settings as a user CPU-information
                // item. The major firmware version becomes the revision, which is copied into each
                // item's ControllerFamily below. A version above 255 makes Convert.ToByte throw
                // OverflowException, which lands in the general catch.
                if (((Device)device).RouteRevision == 0)
                {
                    var redundantItem = new Item(DateTime.Now.ToString(), "@@@CPU_INFO@@@") { StringLength = 200, StructureId = 2, InternalType = DataKind.BINARY };
                    try
                    {
                        var myresult = new Result();
                        ReadItemSized(redundantItem, myresult, (Device)device);
                        CPU_INFO cpu = new CPU_INFO();
                        redundantItem.GetStructuredValues(cpu);
                        ((Device)device).RouteRevision = System.Convert.ToByte(cpu.MajorFirmwareVersion);
                    }
                    #region Error Handling
                    catch (ChannelException mce)
                    {
                        // index is still 0 here, because the registration catches above always
                        // rethrow, so each failure message again lands at the matching result
                        // position.
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(mce.Message), IsDisposed);
                            results[index++].SetSystemMessage(mce.Message);
                        }
                        Errors++;
                        FireError(mce.SourceEventArgs);
                        throw;
                    }
                    catch (DeviceException mde)
                    {
                        foreach (EvtaVel.Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(mde.Message), IsDisposed);
                            results[index++].SetSystemMessage(mde.Message);
                        }
                        device.Errors++;
                        device.FireError(mde.SourceArgs);
                        throw;
                    }
                    catch (Exception me)
                    {
                        var ce = new ChannelEventArgs(me.Message);
                        foreach (EvtaVel.Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(me.Message), IsDisposed);
                            results[index++].SetSystemMessage(me.Message);
                        }
                        Errors++;
                        FireError(ce);
                        throw;
                    }
                    #endregion Error Handling
                }
                #endregion Get Major Firmware Revision for device
                #endregion Connect/Register Routines

                #region Sort items (HardwareTagName/Non-HardwareTagName)
                // allGood collects per-item failures from every step below. It starts true, and
                // any failed read, lookup or check clears it, which makes the final check throw
                // unless the hardware-only early return is taken.
                bool allGood = true;
                var fastItems = new List<Item>();
                var slowItems = new List<Item>();
                var hardwareItems = new List<Item>();

                // index all items for easy lookup with their corresponding results object.
                index = -1;
                // dataIndex stores each item's position, so later steps that work on split lists
                // still write to the matching results entry. Null items are skipped but still use
                // a position: for [a, null, b], a gets 0 and b gets 2.
                foreach (Item item in items)
                {
                    index++;
                    if (item != null)
                    {
                        item.dataIndex = index;
                        if (item.TagInfo.gotHardwareTagName)
                            hardwareItems.Add(item);
                        item.ControllerFamily = ((Device)device).RouteRevision;
                    }
                }
                // Hardware-name items are matched case-insensitively through ToUpper.
                // "@@@CONTROLLER_NAME@@@" is read with ReadItem as a BINARY structure 1 with
                // length 5, and "@@@CPU_INFO@@@" with ReadItemSized as a BINARY structure 2 with
                // length 200. Any other name is marked HW_TAG_NAME_NOT_RECOGNIZABLE. An exception
                // from either read only clears allGood, because the catch neither marks the item
                // nor writes a result.
                if (hardwareItems.Count != 0)
                {
                    foreach (Item item in hardwareItems)
                    {
                        try
                        {
                            if (item.HWTagName.ToUpper() == "@@@CONTROLLER_NAME@@@")
                            {
                                item.StringLength = 5;
                                item.StructureId = 1;
                                item.InternalType = DataKind.BINARY;
                                allGood &= ReadItem(item, results[item.dataIndex], (Device)device);
                            }
                            else if (item.HWTagName.ToUpper() == "@@@CPU_INFO@@@")
                            {
                                item.StringLength = 200;
                                item.StructureId = 2;
                                item.InternalType = DataKind.BINARY;
                                allGood &= ReadItemSized(item, results[item.dataIndex], (Device)device);
                            }
                            else
                            {
                                item.MarkBad();
                                // The result and the item event each get their own ItemEventArgs
                                // instance, both with the same error code.
                                results[item.dataIndex].SetEvArgs(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
                                item.RaiseError(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE), IsDisposed);
                                allGood = false;
                            }
                        }
                        catch
                        {
                            allGood = false;
                        }
                    }
                }
                // A batch made only of hardware-name items ends here without the final allGood
                // check, so their failures show only on the items and results. A batch such as
                // [hw, null] has a count of 2 against one hardware item and carries on.
                if (hardwareItems.Count == items.Count)
                {
                    //request only, and processed for, HardwareTagName feature items are all removed at this point.
                    return;
                }
                #endregion Sort items (HardwareTagName/Non-HardwareTagName)

                #region Release existing route if it differs from previous connection
                // The old route is closed only when needsReroute is set and the device's RoutePath
                // differs from lastRoutePath. Only ChannelException is caught here, so any other
                // exception from CloseRoute propagates without marking items.
                if (needsReroute && lastRoutePath != device.RoutePath)
                {
                    try
                    {
                        CloseRoute((Device)device);
                    }
                    catch (ChannelException cex)
                    {
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                            // The result gets a fixed message here, while the item's error event
                            // carries the exception text.
                            results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the Logix session when it was attempted."));
                        }
                        Errors++;
                        FireError(cex.SourceEventArgs);
                        throw;
                    }
                }
                #endregion Release existing route if it differs from previous connection

                #region Route setup
                try
                {
                    // SetupRoute runs only for devices whose Initialized flag is set, and
                    // RegisterSession sets it only for Model.ControlLogix. Errors mark all items
                    // bad under the same counter and event rules as registration, then rethrow.
                    if (((Device)device).Initialized)
                    {
                        SetupRoute((Device)device);
                    }
                }
                #region Error Handling
                catch (ChannelException cex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the Logix session when it was attempted."));
                    }
                    Errors++;
                    FireError(cex.SourceEventArgs);
                    throw;
                }
                catch (DeviceException dex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the Logix session when it was attempted."));
                    }
                    device.Errors++;
                    device.FireError(dex.SourceArgs);
                    throw;
                }
                catch (Exception ex)
                {
                    var ce = new ChannelEventArgs(ex.Message);
                    foreach (Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Unknown exception thrown when releasing the Logix session: " + ex.Message));
                    }
                    Errors++;
                    FireError(ce);
                    throw;
                }
                #endregion Error Handling

                try
                {
                    // ForwardOpen runs for every model once route setup has succeeded or been
                    // skipped, and its failures follow the same three-way handling.
                    ForwardOpen((Device)device);
                }
                #region Error Handling
                catch (ChannelException cex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the Logix session when it was attempted."));
                    }
                    Errors++;
                    FireError(cex.SourceEventArgs);
                    throw;
                }
                catch (DeviceException dex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the Logix session when it was attempted."));
                    }
                    device.Errors++;
                    device.FireError(dex.SourceArgs);
                    throw;
                }
                catch (Exception ex)
                {
                    var ce = new ChannelEventArgs(ex.Message);
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Unknown exception thrown when releasing the Logix session: " + ex.Message));
                    }
                    Errors++;
                    FireError(ce);
                    throw;
                }
                #endregion Error Handling
                #endregion Route setup

                #region Determine if any item tags are in need of recalculation of tag parameters
                // Types declared through HWTagType are mapped to a DataKind. A HWTagType not
                // listed leaves InternalType as it was, which may be 0, and a 0 forces the tag
                // lookup below. For example, TagType.DINT becomes DataKind.DINT and skips the
                // lookup.
                foreach (Item item in items)
                {
                    if (item != null && !item.TagInfo.gotHardwareTagName)
                    {
                        #region Determine data type (by user configured HWTagType)
                        switch (item.HWTagType)
                        {
                            #region Supported Atomic CIP types
                            case TagType.BOOL:
                                item.InternalType = DataKind.BOOL;
                                break;
                            case TagType.SINT:
                                item.InternalType = DataKind.SINT;
                                break;
                            case TagType.INT:
                                item.InternalType = DataKind.INT;
                                break;
                            case TagType.DINT:
                                item.InternalType = DataKind.DINT;
                                break;
                            case TagType.LINT:
                                item.InternalType = DataKind.LINT;
                                break;
                            case TagType.REAL:
                                item.InternalType = DataKind.REAL;
                                break;
                            case TagType.STRING:
                                // ControlLogix strings use the STRING kind, which may then trigger
                                // a tag lookup below. Other models use STRINGASCII, which never
                                // does.
                                item.InternalType = (((Device)device).Model == Model.ControlLogix) ? DataKind.STRING : DataKind.STRINGASCII;
                                break;
                            case TagType.USINT:
                                item.InternalType = DataKind.USINT;
                                break;
                            case TagType.UINT:
                                item.InternalType = DataKind.UINT;
                                break;
                            case TagType.UDINT:
                                item.InternalType = DataKind.UDINT;
                                break;
                            case TagType.ULINT:
                                item.InternalType = DataKind.ULINT;
                                break;
                            case TagType.LREAL:
                                item.InternalType = DataKind.LREAL;
                                break;
                            case TagType.DWORD:
                                item.InternalType = DataKind.DWORD;
                                break;
                            #endregion Supported Atomic CIP types
                        }
                        #endregion Determine data type (by user configured HWTagType)

                        // A tag lookup is needed when the type is still unknown (InternalType 0),
                        // or when a BINARY item, or a STRING item on ControlLogix, has no
                        // StructureId yet. Other typed atomic items skip the round trip.
                        if ((((Device)device).Model == Model.ControlLogix && item.InternalType == DataKind.STRING && item.StructureId == 0) || (item.InternalType == DataKind.BINARY && item.StructureId == 0) || (item.InternalType == 0))
                        {
                            // Only a ChannelException from the lookup aborts the whole batch.
                            // Device, item and other exceptions mark just this item bad, clear
                            // allGood and move on to the next item, so one failed lookup does not
                            // stop the rest.
                            try
                            {
                                GetItemTag(item, (Device)device);
                            }
                            #region Error Handling
                            catch (ChannelException cex)
                            {
                                foreach (EvtaVel.Item i in items)
                                {
                                    i.MarkBad();
                                    i.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                                    results[i.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the Logix session when it was attempted."));
                                }
                                Errors++;
                                FireError(cex.SourceEventArgs);
                                throw;
                            }
                            catch (DeviceException dex)
                            {
                                allGood = false;
                                item.MarkBad();
                                item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                                device.Errors++;
                                device.FireError(dex.SourceArgs);
                                // The result takes the message from the exception's SourceArgs,
                                // while the item's event uses the exception's own Message.
                                results[item.dataIndex].SetSystemMessage(dex.SourceArgs.Message);
                                continue;
                            }
                            catch (ItemException iex)
                            {
                                allGood = false;
                                // The ItemException's category and code are rebuilt into one set
                                // of event args, which the item event and the result share.
                                var ie = new ItemEventArgs(iex.Category, iex.ErrorCode);
                                item.MarkBad();
                                item.RaiseError(ie, IsDisposed);
                                results[item.dataIndex].SetEvArgs(ie);
                                continue;
                            }
                            catch (Exception ex)
                            {
                                allGood = false;
                                var ie = new ItemEventArgs(ex.Message);
                                item.MarkBad();
                                item.RaiseError(ie, IsDisposed);
                                results[item.dataIndex].SetSystemMessage(ie.Message);
                                continue;
                            }
                            #endregion Error Handling
                        }

                        // A bit index is refused on BOOL, the floating-point kinds, the text kinds
                        // and BINARY, while integer kinds such as DINT pass through. A refused
                        // item gets BIT_NOT_SUPPORTED and is left out of both lists.
                        if (item.TagInfo.hasBitIndex)
                        {
                            switch (item.InternalType)
                            {
                                case DataKind.BOOL:
                                case DataKind.REAL:
                                case DataKind.STRING:
                                case DataKind.BINARY:
                                case DataKind.LREAL:
                                case DataKind.STRINGASCII:
                                    var ie = new ItemEventArgs(ItemEventArgs.ErrorCodes.BIT_NOT_SUPPORTED);
                                    item.MarkBad();
                                    item.RaiseError(ie, IsDisposed);
                                    results[item.dataIndex].SetEvArgs(ie);
                                    allGood = false;
                                    continue;
                            }
                        }
                        /* determine total size and size per offset, and routine */
                        if (((Device)device).Model == Model.ControlLogix)
                        {
                            try
                            {
                                // Both sizes come from ItemRequest. If either calculation throws,
                                // only this item is marked bad and dropped from both lists.
                                int b1 = ItemRequest.CalculateTotalBytes(item);
                                int b2 = ItemRequest.CalculateBytesPerOffsetPromise(item);
                                // An item takes the fast path only when its total size is at most
                                // SubtractTwenty(currentConnectionSize) and its per-offset size is
                                // strictly below SubtractEighteen(currentConnectionSize). The first test
                                // is inclusive and the second is exclusive, so an item sitting
                                // exactly on the second limit goes to the slow list.
                                if ((b1 <= PacketWriter.SubtractTwenty(currentConnectionSize)) && (b2 < PacketWriter.SubtractEighteen(currentConnectionSize)))
                                {
                                    // A fast item is sent through ExecuteItems in the read step
                                    // below, and a slow item through DoWriteTransaction in the
                                    // write step.
                                    fastItems.Add(item);
                                }
                                else
                                {
                                    slowItems.Add(item);
                                }
                                // ControlLogix items are always placed in exactly one list here.
                                // The continue skips the fall-through slowItems.Add below, which
                                // would otherwise add the item a second time.
                                continue;
                            }
                            catch (Exception ex)
                            {
                                allGood = false;
                                var ie = new ItemEventArgs(ex.Message);
                                item.MarkBad();
                                item.RaiseError(ie, IsDisposed);
                                results[item.dataIndex].SetSystemMessage(ie.Message);
                                continue;
                            }
                        }
                        // Every non-ControlLogix item that survived the checks above ends up in
                        // the slow list.
                        slowItems.Add(item);
                    }
                }
                #endregion Determine if any item tags are in need of recalculation of tag parameters

                #region Write Items
                if (slowItems.Count != 0)
                {
                    try
                    {
                        // Items that are not ControlLogix-sized for the fast path go here,
                        // including every item on other models. A ChannelException marks the whole
                        // batch bad and is rethrown as a DeviceException. Any other exception is
                        // swallowed into allGood = false, so the read step below still runs.
                        allGood &= DoWriteTransaction(slowItems, results, (Device)device);
                    }
                    #region Error Handling
                    catch (ChannelException cex)
                    {
                        // Every item in the batch is marked bad here, including ones placed in the
                        // fast list or already failed earlier.
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                            results[item.dataIndex].SetSystemMessage(cex.Message);
                        }
                        Errors++;
                        FireError(cex.SourceEventArgs);
                        // The original channel error still reaches FireError and each item's
                        // message before the wrapping DeviceException replaces it for the caller.
                        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
                    }
                    catch
                    {
                        allGood = false;
                    }
                    #endregion Error Handling
                }
                #endregion Write Items

                #region Read Items
                // The read step runs after the write step, so in a mixed batch the slow items are
                // handled first.
                if (fastItems.Count != 0)
                {
                    try
                    {
                        // Fast items are only ever ControlLogix items that passed both size
                        // limits. Failure handling matches the write step, except that a
                        // ChannelException becomes ERROR_READ_ONE_OR_MORE_ITEMS.
                        allGood &= ExecuteItems(fastItems, results, (Device)device);
                    }
                    #region Error Handling
                    catch (ChannelException cex)
                    {
                        // As in the write step, the whole batch is marked bad, not only the fast
                        // items.
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                            results[item.dataIndex].SetSystemMessage(cex.Message);
                        }
                        Errors++;
                        FireError(cex.SourceEventArgs);
                        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
                    }
                    catch
                    {
                        allGood = false;
                    }
                    #endregion Error Handling
                }
                #endregion Read Items

                // Any item-level failure from any step ends in ERROR_READ_ONE_OR_MORE_ITEMS,
                // including failures from the write step or from the type checks. Each affected
                // item already carries its own message in results.
                if (!allGood)
                    throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
            }
        }

        /// <summary>
        /// Same checks in the same order as Transact, before awaiting TransactCoreAsync. Because
        /// this is an async method, an exception thrown here is carried by the returned task.
        /// </summary>
        internal override async Task TransactAsync(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
        {
            #region Argument Conditional Exceptions

            if (IsDisposed) throw new ObjectDisposedException(Label);

            #region Conditionally Violated Pre-conditions

            if (items == null) throw new ArgumentNullException("items");
            if (results == null) throw new ArgumentNullException("results");
            if (device == null) throw new ArgumentNullException("device");

            if (items.Count == 0) throw new ArgumentException("The collection size cannot be zero (0)", "items");

            if (!_licenseValid)
            {
                int i = 0;
                foreach (EvtaVel.Item item in items)
                {
                    item.MarkBad();
                    item.RaiseError(new ItemEventArgs("FATAL ERROR. UNLICENSED USE."), IsDisposed);
                    results[i++].SetSystemMessage("FATAL ERROR. UNLICENSED USE.");
                }
                throw new LicenseException(this.GetType(), this, "FATAL ERROR. UNLICENSED USE." + Environment.NewLine + Environment.NewLine + "LICENSE VALIDATION: Licensed Channel not found in LICENSES.LIC there in ..\\BIN\\DEBUG\\ (or ..\\BIN64\\RELEASE\\)," + Environment.NewLine + Environment.NewLine + "SEE: Lib/Net45/EvtaVel/Docs/EvtaVel_V4_Net45.chm or Lib/NetCore8/EvtaVel/Docs/EvtaVel_V4_NetCore8.chm or Lib/NetCore9/EvtaVel/Docs/EvtaVel_V4_NetCore9.chm (Lib/Netstandard2/EvtaVel/Docs/EvtaVel_V4_Netstandard2.chm) : Type:JaltaTec.EvtaVel.AB.Logix.Net.Channel for full documentation.");
            }

            if (session.IsTrialOnly && session.IsExpired)
            {
                int i = 0;
                foreach (Item item in items)
                {
                    item.MarkBad();
                    item.RaiseError(new ItemEventArgs("TRIAL VERSION EXPIRED."), IsDisposed);
                    results[i++].SetSystemMessage("TRIAL VERSION EXPIRED.");
                }
                throw new LicenseException(this.GetType(), this, "TRIAL VERSION EXPIRED.");
            }

            #endregion Conditionally Violated Pre-conditions

            #endregion Argument Conditional Exceptions

            await TransactCoreAsync(items, results, device);
        }

        /// <summary>
        /// The work of TransactAsync after its argument and licence checks.
        /// </summary>
        internal async Task TransactCoreAsync(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
        {
            // mie is reused by every per-item catch and by the bit check in this method, where the
            // synchronous version declares a local in each place.
            ItemEventArgs mie;
            Transactions++;
            // Mirrors TransactCore step for step, with awaited variants for registration, the CPU
            // information read, hardware reads, route setup, forward open, tag lookup, writes and
            // reads, while CloseRoute stays synchronous. The locked scope stays open across each
            // await, so it is released only when the whole method finishes or throws.
            using (channelState.Lock())
            {
                // Values first, as in TransactCore, so a failed item stays BAD when they are read.
                foreach (EvtaVel.Item item in items)
                    _ = item?.Values;

                #region Connect/Register Routines

                #region Connect To Hardware
                if (!transport.IsConnected())
                {
                    ResetConnection();
                    if (isOpen)
                        FireError(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST));
                }
                #endregion Connect To Hardware

                int index = 0;
                try
                {
                    // RegisterSessionAsync validates the license again first. A LicenseException
                    // from that check is neither a ChannelException nor a DeviceException, so the
                    // general catch wraps it and marks every item bad.
                    await RegisterSessionAsync((Device)device);
                }
                #region Error Handling
                catch (ChannelException cex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                        results[index++].SetSystemMessage(cex.Message);
                    }
                    Errors++;
                    FireError(cex.SourceEventArgs);
                    throw;
                }
                catch (DeviceException dex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                        results[index++].SetSystemMessage(dex.Message);
                    }
                    device.Errors++;
                    device.FireError(dex.SourceArgs);
                    throw;
                }
                catch (Exception ex)
                {
                    var ce = new ChannelEventArgs(ex.Message);
                    foreach (Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
                        results[index++].SetSystemMessage(ex.Message);
                    }
                    Errors++;
                    FireError(ce);
                    throw;
                }
                #endregion Error Handling

                #region Adjust Configurable Timeout
                transport.Timeout = device.TimeoutTransaction;
                #endregion Adjust Configurable Timeout

                #region Get Major Firmware Revision for device
                // As in the synchronous path, the CPU information is read only while RouteRevision
                // is 0, and each new registration resets it to 0.
                if (((Device)device).RouteRevision == 0)
                {
                    var redundantItem = new Item(DateTime.Now.ToString(), "@@@CPU_INFO@@@") { StringLength = 200, StructureId = 2, InternalType = DataKind.BINARY };
                    try
                    {
                        var myresult = new Result();
                        await ReadItemSizedAsync(redundantItem, myresult, (Device)device);
                        CPU_INFO cpu = new CPU_INFO();
                        redundantItem.GetStructuredValues(cpu);
                        ((Device)device).RouteRevision = System.Convert.ToByte(cpu.MajorFirmwareVersion);
                    }
                    #region Error Handling
                    catch (ChannelException mce)
                    {
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(mce.Message), IsDisposed);
                            results[index++].SetSystemMessage(mce.Message);
                        }
                        Errors++;
                        FireError(mce.SourceEventArgs);
                        throw;
                    }
                    catch (DeviceException mde)
                    {
                        foreach (EvtaVel.Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(mde.Message), IsDisposed);
                            results[index++].SetSystemMessage(mde.Message);
                        }
                        device.Errors++;
                        device.FireError(mde.SourceArgs);
                        throw;
                    }
                    catch (Exception me)
                    {
                        var ce = new ChannelEventArgs(me.Message);
                        foreach (EvtaVel.Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(me.Message), IsDisposed);
                            results[index++].SetSystemMessage(me.Message);
                        }
                        Errors++;
                        FireError(ce);
                        throw;
                    }
                    #endregion Error Handling
                }
                #endregion Get Major Firmware Revision for device
                #endregion Connect/Register Routines

                #region Sort items (HardwareTagName/Non-HardwareTagName)
                bool allGood = true;
                var fastItems = new List<Item>();
                var slowItems = new List<Item>();
                var hardwareItems = new List<Item>();

                // index all items for easy lookup with their corresponding results object.
                index = -1;
                foreach (Item item in items)
                {
                    index++;
                    if (item != null)
                    {
                        item.dataIndex = index;
                        if (item.TagInfo.gotHardwareTagName)
                            hardwareItems.Add(item);
                        item.ControllerFamily = ((Device)device).RouteRevision;
                    }
                }
                // Hardware-name reads are awaited one at a time in list order, with the same
                // failure rules as TransactCore.
                if (hardwareItems.Count != 0)
                {
                    foreach (Item item in hardwareItems)
                    {
                        try
                        {
                            if (item.HWTagName.ToUpper() == "@@@CONTROLLER_NAME@@@")
                            {
                                item.StringLength = 5;
                                item.StructureId = 1;
                                item.InternalType = DataKind.BINARY;
                                allGood &= await ReadItemAsync(item, results[item.dataIndex], (Device)device);
                            }
                            else if (item.HWTagName.ToUpper() == "@@@CPU_INFO@@@")
                            {
                                item.StringLength = 200;
                                item.StructureId = 2;
                                item.InternalType = DataKind.BINARY;
                                allGood &= await ReadItemSizedAsync(item, results[item.dataIndex], (Device)device);
                            }
                            else
                            {
                                item.MarkBad();
                                results[item.dataIndex].SetEvArgs(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
                                item.RaiseError(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE), IsDisposed);
                                allGood = false;
                            }
                        }
                        catch
                        {
                            allGood = false;
                        }
                    }
                }
                // Same early return as the synchronous path: a batch of only hardware-name items
                // skips the final allGood check.
                if (hardwareItems.Count == items.Count)
                {
                    //request only, and processed for, HardwareTagName feature items are all removed at this point.
                    return;
                }
                #endregion Sort items (HardwareTagName/Non-HardwareTagName)

                #region Release existing route if it differs from previous connection
                // CloseRoute is called synchronously here, and only ChannelException is caught.
                if (needsReroute && lastRoutePath != device.RoutePath)
                {
                    try
                    {
                        CloseRoute((Device)device);
                    }
                    catch (ChannelException cex)
                    {
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                            results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the CompactLogix session when it was attempted."));
                        }
                        Errors++;
                        FireError(cex.SourceEventArgs);
                        throw;
                    }
                }
                #endregion Release existing route if it differs from previous connection

                #region Route setup
                try
                {
                    // SetupRouteAsync runs only for an Initialized device, and ForwardOpenAsync
                    // runs for every model afterwards, the same as the synchronous path.
                    if (((Device)device).Initialized)
                    {
                        await SetupRouteAsync((Device)device);
                    }
                }
                #region Error Handling
                catch (ChannelException cex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the CompactLogix session when it was attempted."));
                    }
                    Errors++;
                    FireError(cex.SourceEventArgs);
                    throw;
                }
                catch (DeviceException dex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the CompactLogix session when it was attempted."));
                    }
                    device.Errors++;
                    device.FireError(dex.SourceArgs);
                    throw;
                }
                catch (Exception ex)
                {
                    var ce = new ChannelEventArgs(ex.Message);
                    foreach (Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Unknown exception thrown when releasing the CompactLogix session: " + ex.Message));
                    }
                    Errors++;
                    FireError(ce);
                    throw;
                }
                #endregion Error Handling

                try
                {
                    await ForwardOpenAsync((Device)device);
                }
                #region Error Handling
                catch (ChannelException cex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the CompactLogix session when it was attempted."));
                    }
                    Errors++;
                    FireError(cex.SourceEventArgs);
                    throw;
                }
                catch (DeviceException dex)
                {
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the CompactLogix session when it was attempted."));
                    }
                    device.Errors++;
                    device.FireError(dex.SourceArgs);
                    throw;
                }
                catch (Exception ex)
                {
                    var ce = new ChannelEventArgs(ex.Message);
                    foreach (EvtaVel.Item item in items)
                    {
                        item.MarkBad();
                        item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
                        results[item.dataIndex].SetEvArgs(new ItemEventArgs("Unknown exception thrown when releasing the CompactLogix session: " + ex.Message));
                    }
                    Errors++;
                    FireError(ce);
                    throw;
                }
                #endregion Error Handling
                #endregion Route setup

                #region Determine if any item tags are in need of recalculation of tag parameters

                foreach (Item item in items)
                {
                    if (item != null && !item.TagInfo.gotHardwareTagName)
                    {
                        #region Determine data type (by user configured HWTagType)
                        // Same HWTagType mapping as the synchronous path, with the STRING case
                        // depending on the model in the same way.
                        switch (item.HWTagType)
                        {
                            #region Supported Atomic CIP types
                            case TagType.BOOL:
                                item.InternalType = DataKind.BOOL;
                                break;
                            case TagType.SINT:
                                item.InternalType = DataKind.SINT;
                                break;
                            case TagType.INT:
                                item.InternalType = DataKind.INT;
                                break;
                            case TagType.DINT:
                                item.InternalType = DataKind.DINT;
                                break;
                            case TagType.LINT:
                                item.InternalType = DataKind.LINT;
                                break;
                            case TagType.REAL:
                                item.InternalType = DataKind.REAL;
                                break;
                            case TagType.STRING:
                                item.InternalType = (((Device)device).Model == Model.ControlLogix) ? DataKind.STRING : DataKind.STRINGASCII;
                                break;
                            case TagType.USINT:
                                item.InternalType = DataKind.USINT;
                                break;
                            case TagType.UINT:
                                item.InternalType = DataKind.UINT;
                                break;
                            case TagType.UDINT:
                                item.InternalType = DataKind.UDINT;
                                break;
                            case TagType.ULINT:
                                item.InternalType = DataKind.ULINT;
                                break;
                            case TagType.LREAL:
                                item.InternalType = DataKind.LREAL;
                                break;
                            case TagType.DWORD:
                                item.InternalType = DataKind.DWORD;
                                break;
                            #endregion Supported Atomic CIP types
                        }
                        #endregion Determine data type (by user configured HWTagType)

                        // Same tag-lookup rule as the synchronous path: unknown type, or
                        // BINARY/ControlLogix STRING without a StructureId.
                        if ((((Device)device).Model == Model.ControlLogix && item.InternalType == DataKind.STRING && item.StructureId == 0) || (item.InternalType == DataKind.BINARY && item.StructureId == 0) || (item.InternalType == 0))
                        {
                            try
                            {
                                // As in TransactCore, only a ChannelException aborts the batch
                                // here, and every other failure drops just this item.
                                await GetItemTagAsync(item, (Device)device);
                            }
                            #region Error Handling
                            catch (ChannelException cex)
                            {
                                foreach (EvtaVel.Item i in items)
                                {
                                    i.MarkBad();
                                    i.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                                    results[i.dataIndex].SetEvArgs(new ItemEventArgs("Failed to release the CompactLogix session when it was attempted."));
                                }
                                Errors++;
                                FireError(cex.SourceEventArgs);
                                throw;
                            }
                            catch (DeviceException dex)
                            {
                                allGood = false;
                                item.MarkBad();
                                item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
                                device.Errors++;
                                device.FireError(dex.SourceArgs);
                                results[item.dataIndex].SetSystemMessage(dex.SourceArgs.Message);
                                continue;
                            }
                            catch (ItemException iex)
                            {
                                allGood = false;
                                mie = new ItemEventArgs(iex.Category, iex.ErrorCode);
                                item.MarkBad();
                                item.RaiseError(mie, IsDisposed);
                                results[item.dataIndex].SetEvArgs(mie);
                                continue;
                            }
                            catch (Exception ex)
                            {
                                allGood = false;
                                mie = new ItemEventArgs(ex.Message);
                                item.MarkBad();
                                item.RaiseError(mie, IsDisposed);
                                results[item.dataIndex].SetSystemMessage(mie.Message);
                                continue;
                            }
                            #endregion Error Handling
                        }

                        // Same bit-index rule as the synchronous path, with the refusal stored in
                        // the shared mie.
                        if (item.TagInfo.hasBitIndex)
                        {
                            switch (item.InternalType)
                            {
                                case DataKind.BOOL:
                                case DataKind.REAL:
                                case DataKind.STRING:
                                case DataKind.BINARY:
                                case DataKind.LREAL:
                                case DataKind.STRINGASCII:
                                    mie = new ItemEventArgs(ItemEventArgs.ErrorCodes.BIT_NOT_SUPPORTED);
                                    item.MarkBad();
                                    item.RaiseError(mie, IsDisposed);
                                    results[item.dataIndex].SetEvArgs(mie);
                                    allGood = false;
                                    continue;
                            }
                        }
                        /* determine total size and size per offset, and routine */
                        if (((Device)device).Model == Model.ControlLogix)
                        {
                            try
                            {
                                int b1 = ItemRequest.CalculateTotalBytes(item);
                                int b2 = ItemRequest.CalculateBytesPerOffsetPromise(item);
                                // Same fast/slow split as the synchronous path: total bytes
                                // inclusive against SubtractTwenty, per-offset bytes exclusive
                                // against SubtractEighteen, both derived from currentConnectionSize.
                                if ((b1 <= PacketWriter.SubtractTwenty(currentConnectionSize)) && (b2 < PacketWriter.SubtractEighteen(currentConnectionSize)))
                                {
                                    fastItems.Add(item);
                                }
                                else
                                {
                                    slowItems.Add(item);
                                }
                                continue;
                            }
                            catch (Exception ex)
                            {
                                allGood = false;
                                mie = new ItemEventArgs(ex.Message);
                                item.MarkBad();
                                item.RaiseError(mie, IsDisposed);
                                results[item.dataIndex].SetSystemMessage(mie.Message);
                                continue;
                            }
                        }
                        slowItems.Add(item);
                    }
                }
                #endregion Determine if any item tags are in need of recalculation of tag parameters

                #region Write Items
                if (slowItems.Count != 0)
                {
                    try
                    {
                        // Slow items are awaited before fast items. A ChannelException is turned
                        // into ERROR_WRITE_ONE_OR_MORE_ITEMS after the whole batch is marked bad,
                        // and other exceptions only clear allGood.
                        allGood &= await DoWriteTransactionAsync(slowItems, results, (Device)device);
                    }
                    #region Error Handling
                    catch (ChannelException cex)
                    {
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                            results[item.dataIndex].SetSystemMessage(cex.Message);
                        }
                        Errors++;
                        FireError(cex.SourceEventArgs);
                        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
                    }
                    catch
                    {
                        allGood = false;
                    }
                    #endregion Error Handling
                }
                #endregion Write Items

                #region Read Items
                if (fastItems.Count != 0)
                {
                    try
                    {
                        // A ChannelException from ExecuteItemsAsync becomes
                        // ERROR_READ_ONE_OR_MORE_ITEMS after every item is marked bad, and other
                        // exceptions only clear allGood.
                        allGood &= await ExecuteItemsAsync(fastItems, results, (Device)device);
                    }
                    #region Error Handling
                    catch (ChannelException cex)
                    {
                        foreach (Item item in items)
                        {
                            item.MarkBad();
                            item.RaiseError(new ItemEventArgs(cex.Message), IsDisposed);
                            results[item.dataIndex].SetSystemMessage(cex.Message);
                        }
                        Errors++;
                        FireError(cex.SourceEventArgs);
                        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
                    }
                    catch
                    {
                        allGood = false;
                    }
                    #endregion Error Handling
                }
                #endregion Read Items

                // Any per-item failure recorded above ends the call with
                // ERROR_READ_ONE_OR_MORE_ITEMS, whichever step it came from.
                if (!allGood)
                    throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));

            }
        }
    }
}
