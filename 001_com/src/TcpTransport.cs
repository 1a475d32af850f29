/*
 * Keeps one TCP connection to a single remote IPv4 end point and offers blocking and task-based
 * connect, write and read over it. Two fields carry the state: socketClient holds the live
 * TcpClient and ipEndPoint holds the end point it was opened for, and Close resets both to null.
 * Connect or ConnectAsync must run first, because the read and write methods use socketClient
 * directly. A failed or timed-out read or write closes the socket before it rethrows as
 * ChannelException, so the caller has to connect again. The read methods loop until the requested
 * byte count arrives or the peer ends the stream.
 */
using JaltaTec.EvtaVel;
using JaltaTec.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

internal class TcpTransport : IDisposable
    {
        /// <summary>
        /// Passed to SocketException on each timeout path in this class, so callers see a socket
        /// timeout error code and not a custom one.
        /// </summary>
        [NonSerializedAttribute]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public const int TimeoutErrorCode = 10060;

        [NonSerializedAttribute]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        const int WSAEWOULDBLOCK = 10035;

        #region properties

        /// <summary>
        /// Null until Connect or ConnectAsync creates it, and set back to null by Close.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TcpClient socketClient;

        /// <summary>
        /// End point of the last successful or pending connect; Connect compares against it to
        /// decide whether the old socket must be dropped.
        /// </summary>
        [NonSerializedAttribute]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IPEndPoint ipEndPoint;

        /// <summary>
        /// Stored by the constructor and Port; Connect and ConnectAsync take the port from their
        /// IPEndPoint argument instead.
        /// </summary>
        ushort port;

        /// <summary>
        /// Copied into TcpClient.NoDelay when Connect creates a socket, so a change here affects
        /// only sockets created after it.
        /// </summary>
        [NonSerializedAttribute]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool disableNagle;

        /// <summary>
        /// Makes Dispose(bool) run its body at most once.
        /// </summary>
        bool disposed;

        /// <summary>
        /// Defaults to 250 and is exposed through Timeout.
        /// </summary>
        int pollingDelay = 250;
        public int Timeout
        {
            get
            {
                return pollingDelay;
            }
            set
            {
                pollingDelay = value;
            }
        }

        public ushort Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        public bool NoDelay
        {
            get
            {
                return disableNagle;
            }
            set
            {
                disableNagle = value;
            }
        }
        #endregion

        /// <summary>
        /// Only records the port; no socket exists until a connect call.
        /// </summary>
        internal TcpTransport(ushort port)
        {
            this.port = port;
        }

        /// <summary>
        /// For Tcp sockets works only on connected sockets
        /// </summary>
        public int BytesAvailable()
        {
            // Bytes received and not yet read; throws NullReferenceException if no connect has run
            // yet or Close has run since.
            return this.socketClient.Available;
        }

        /// <summary>
        /// Verify that the underlying system provided object is not already disposed or invalid.
        /// </summary>
        public static bool IsClientValid(TcpClient tcpClient)
        {
            // Static form of HasValidSocket for any TcpClient; a null client or a null inner
            // socket both count as invalid.
            if (tcpClient == null)
                return false;

            if (tcpClient.Client == null)
                return false;

            // A handle value of -1 marks the socket as unusable.
            if (tcpClient.Client.Handle.ToInt32() == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Verify that the underlying system provided object is not already disposed or invalid.
        /// </summary>
        public bool HasValidSocket()
        {
            // Connect and ConnectAsync call this to decide whether a fresh TcpClient must be built
            // before connecting.
            if (this.socketClient == null)
                return false;

            if (this.socketClient.Client == null)
                return false;

            if (this.socketClient.Client.Handle.ToInt32() == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Verify that the underlying connection is connected and not closed or errored out while verify via polling.
        /// </summary>
        public bool IsConnected()
        {
            if (!HasValidSocket())
                return false;

            // Connected only reflects the last send or receive, so a peer that has gone away can
            // still pass here; the poll below catches that case.
            if (!this.socketClient.Connected)
                return false;

            try
            {
                Socket socket = this.socketClient.Client;
                // Poll reports a socket readable when data is waiting or when the connection has
                // been closed or reset. With nothing to read, only the second case is left, so the
                // method returns false, as it does for any exception from the poll.
                if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves the given address the way a connect would and reports whether it differs from
        /// the recorded end point; it returns true when nothing is recorded. A resolution error is
        /// wrapped in ChannelException, and the socket is left as it was.
        /// </summary>
        public bool HasEndPointChanged(string remoteAddress, int port)
        {
            if (ipEndPoint == null)
                return true;

            IPEndPoint ipep;
            try
            {
                if (SocketHelper.IsValidIPAddress(remoteAddress))
                {
                    ipep = new IPEndPoint(IPAddress.Parse(remoteAddress), port);
                }
                else
                {
                    // Only the first DNS address is compared; an empty address list throws, which
                    // the catch below wraps.
                    ipep = new IPEndPoint(Dns.GetHostEntry(remoteAddress).AddressList[0], port);
                }
            }
            catch(Exception e)
            {
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            return !ipEndPoint.Equals(ipep);
        }

        /// <summary>
        /// No resolution here; a null argument with an end point recorded returns true, since
        /// Equals(null) is false.
        /// </summary>
        public bool HasEndPointChanged(IPEndPoint ipep)
        {
            if (ipEndPoint == null)
                return true;

            return !ipEndPoint.Equals(ipep);
        }

        public void Close()
        {
            // Can be called repeatedly; with no socket it still clears the end point so the next
            // comparison reports a change.
            if(socketClient == null)
            {
                ipEndPoint = null;
                return;
            }

            try
            {
                socketClient.Close();
            }
            finally
            {
                // Done in finally so the fields are reset even when TcpClient.Close throws, and
                // the next connect builds a new socket.
                this.socketClient = null;
                this.ipEndPoint = null;
            }
        }

        /// <summary>
        /// Opens the connection to the given end point within the connect timeout.
        /// </summary>
        /// <param name="ipEndPoint"></param>
        /// <param name="connectTimeOut"></param>
        public void Connect(IPEndPoint ipEndPoint, int connectTimeOut)
        {
            // A null end point is rejected before any state is touched.
            if (ipEndPoint == null)
                throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));

            // Every time the routepath changes, we need to force close the socket
            if (this.ipEndPoint == null)
            {
                // With nothing recorded, the new end point is taken as current, so the comparison
                // below finds no change and nothing is closed.
                this.ipEndPoint = ipEndPoint;
            }
            // A different end point closes the old socket, which makes HasValidSocket false and
            // forces a new client below.
            if (!this.ipEndPoint.Equals(ipEndPoint))
            {
                // Force Close the existing connection
                Close();
            }

            // Create new connection
            if (!HasValidSocket())
            {
                try
                {
                    // Creates an IPv4 client and applies the stored NoDelay setting before
                    // connecting.
                    socketClient = new TcpClient(AddressFamily.InterNetwork);
                    socketClient.NoDelay = disableNagle;
                }
                catch (Exception e)
                {
                    // Close is needed here, because the creation failure may leave the socket
                    // field unset or half-built.
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
            }

            // Connect
            if (!IsConnected())
            {
                try
                {
                    // BeginConnect plus WaitOne bounds the wait: with connectTimeOut 3000 the call
                    // waits up to three seconds. On timeout the socket is closed, the pending
                    // connect is abandoned, and a timeout SocketException is wrapped.
                    IAsyncResult iasyncResult = socketClient.BeginConnect(ipEndPoint.Address, ipEndPoint.Port, null, null);
                    if (iasyncResult.AsyncWaitHandle.WaitOne(connectTimeOut))
                    {
                        // EndConnect rethrows any connect failure, such as a refused connection,
                        // into the catch blocks below.
                        socketClient.EndConnect(iasyncResult);
                    }
                    else
                    {
                        Close();
                        SocketException socketException = new SocketException(TimeoutErrorCode);
                        throw new ChannelException(new ChannelEventArgs(socketException.Message), socketException);
                    }
                }
                catch (SocketException ex)
                {
                    // A socket that reports it is already connected is discarded, and one more
                    // attempt is made on a fresh client with the same timeout.
                    if (ex.SocketErrorCode == SocketError.IsConnected)
                    {
                        //Completed the connect operation so socket seems to be already connected, so close and restart
                        Close();
                    
                        socketClient = new TcpClient(AddressFamily.InterNetwork);
                        socketClient.NoDelay = disableNagle;
                        IAsyncResult iasyncResult2 = socketClient.BeginConnect(ipEndPoint.Address, ipEndPoint.Port, null, null);
                        if (iasyncResult2.AsyncWaitHandle.WaitOne(connectTimeOut))
                        {
                            socketClient.EndConnect(iasyncResult2);
                        }
                        else
                        {
                            Close();
                            SocketException socketException = new SocketException(TimeoutErrorCode);
                            throw new ChannelException(new ChannelEventArgs(socketException.Message), socketException);
                        }
                    }
                    else
                    {
                        // Every other socket error closes the socket so the next call starts
                        // clean.
                        Close();
                        throw new ChannelException(new ChannelEventArgs(ex.Message), ex);
                    }
                }
                catch (Exception e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
            }

            // Recorded only after a successful connect, or when the socket was already connected
            // to this same end point.
            this.ipEndPoint = ipEndPoint;
        }

        /// <summary>
        /// Opens the connection to the given end point within the connect timeout, retrying once if the socket reports it is already connected.
        /// </summary>
        /// <param name="ipEndPoint"></param>
        /// <param name="connectTimeOut"></param>
        public async Task ConnectAsync(IPEndPoint ipEndPoint, int connectTimeOut)
        {
            // Same steps as Connect, but the connect is awaited against a Task.Delay timer instead
            // of a blocking wait handle.
            if (ipEndPoint == null)
                throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));

            // Every time the routepath changes, we need to force close the socket
            if (this.ipEndPoint == null)
            {
                this.ipEndPoint = ipEndPoint;
            }
            if (!this.ipEndPoint.Equals(ipEndPoint))
            {
                // Force Close the existing connection
                Close();
            }

            // Create new connection
            if (!HasValidSocket())
            {
                try
                {
                    socketClient = new TcpClient(AddressFamily.InterNetwork);
                    socketClient.NoDelay = disableNagle;
                }
                catch (Exception e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
            }
            
            // Connect
            if (!IsConnected())
            {
                // At most two passes; a second pass only runs after the already-connected case
                // below.
                for (var numTries = 0; numTries < 2; numTries++) // 2 tries such as the legacy code above
                {
                    var cancellationToken = new CancellationTokenSource();
                    try
                    {
                        // The connect task and the timer race; whichever finishes first decides
                        // the outcome.
                        Task connect = socketClient.ConnectAsync(ipEndPoint.Address, ipEndPoint.Port);
                        Task connectTimeOutMillisecTask = Task.Delay(connectTimeOut, cancellationToken.Token);

                        var completedTask = await Task.WhenAny(connect, connectTimeOutMillisecTask).ConfigureAwait(false);
                        if (completedTask == connectTimeOutMillisecTask)
                        {
                            // Stops the timer before the socket is closed; the timeout
                            // ChannelException is not a SocketException, so it leaves the loop at
                            // once.
                            cancellationToken.Cancel();

                            Close();
                            SocketException socketException = new SocketException(TimeoutErrorCode);
                            throw new ChannelException(new ChannelEventArgs(socketException.Message), socketException);
                        }

                        // Awaiting the finished connect task rethrows its failure, so a refused
                        // connection surfaces here and not as a timeout.
                        await connect.ConfigureAwait(false);

                        // The end point is set only after the await succeeds.
                        this.ipEndPoint = ipEndPoint; // If connection is successful we set the endpoint

                        return; // connection was successful
                    }
                    catch (SocketException se) when (se.SocketErrorCode == SocketError.IsConnected)
                    {
                        // Completed the connect operation so socket seems to be already connected, so close and restart
                        // Cancel cancellation token since already connected state will cause a timeout
                        cancellationToken.Cancel();
                        Close();

                        // Fresh client for the second pass of the loop.
                        socketClient = new TcpClient();
                        // if second attempt succeeds, we carry on, if not this time we throw an exception
                    }
                    finally
                    {
                        // Each pass creates its own token source and disposes it here, whether the
                        // pass succeeds, times out or fails.
                        cancellationToken.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the whole array, from offset 0 to data.Length.
        /// </summary>
        public void Write3(byte[] data, int timeout)
        {
            Write2(data, 0, data.Length, timeout);
        }

        /// <summary>
        /// Sends data over connected TCP socket
        /// </summary>
        /// <param name="writeBuffer"></param>
        /// <param name="writeOffset"></param>
        /// <param name="writeLength"></param>
        /// <param name="writeTimeout"></param>
        public void Write2(byte[] writeBuffer, int writeOffset, int writeLength, int writeTimeout)
        {
            // Both socket timeouts take the same value, so a blocking Write that runs past it
            // fails with IOException. Any failure closes the socket and is rethrown as
            // ChannelException; with no socket, the NullReferenceException goes to the general
            // catch in the same way.
            socketClient.SendTimeout = writeTimeout;
            socketClient.ReceiveTimeout = writeTimeout;

            try
            {
                socketClient.GetStream().Write(writeBuffer, writeOffset, writeLength);
            }
            catch (ObjectDisposedException e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            catch (InvalidOperationException e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            catch (IOException e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            catch (Exception e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
        }

        /// <summary>
        /// Sends the whole array through WriteAsync2.
        /// </summary>
        public async Task WriteAsync3(byte[] data, int timeout)
        {
            await WriteAsync2(data, 0, data.Length, timeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends data over connected TCP socket
        /// </summary>
        /// <param name="writeBuffer"></param>
        /// <param name="writeOffset"></param>
        /// <param name="writeLength"></param>
        /// <param name="writeTimeout"></param>
        public async Task WriteAsync2(byte[] writeBuffer, int writeOffset, int writeLength, int writeTimeout)
        {
            // One token serves both the write and the timer, so cancelling it on timeout stops the
            // timer and asks the write to stop.
            var cancellationToken = new CancellationTokenSource();
            try
            {
                Task write = socketClient.GetStream().WriteAsync(writeBuffer, writeOffset, writeLength, cancellationToken.Token);
                Task sendTimeOutMillisecTask = Task.Delay(writeTimeout, cancellationToken.Token);

                // With writeTimeout 500, a write still pending after half a second loses the race
                // and is reported as a timeout.
                var completedTask = await Task.WhenAny(write, sendTimeOutMillisecTask).ConfigureAwait(false);
                if (completedTask == sendTimeOutMillisecTask)
                {
                    cancellationToken.Cancel();
                    Close();
                    throw new ChannelException(new ChannelEventArgs(new SocketException(TimeoutErrorCode)));
                }

                // Awaiting the finished write surfaces its exception, if any, to the catch blocks
                // below.
                await write.ConfigureAwait(false);
            }
            catch (ObjectDisposedException e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            catch (InvalidOperationException e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            catch (IOException e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(new SocketException(TimeoutErrorCode)));
            }
            catch (Exception e)
            {
                Close();
                throw new ChannelException(new ChannelEventArgs(e.Message), e);
            }
            finally
            {
                cancellationToken.Dispose();
            }
        }

        /// <summary>
        /// Asks for data.Length bytes from offset 0 and returns how many actually arrived.
        /// </summary>
        public int Read3(byte[] data, int timeout)
        {
            return Read2(data, 0, data.Length, timeout);
        }

        /// <summary>
        /// Receives data over connected TCP socket
        /// </summary>
        /// <param name="readBuffer"></param>
        /// <param name="readOffset"></param>
        /// <param name="readLength"></param>
        /// <param name="readTimeout"></param>
        public int Read2(byte[] readBuffer, int readOffset, int readLength, int readTimeout)
        {
            // Keeps reading until readLength bytes are in the buffer or the peer ends the stream.
            // With readLength 10, reads of 4 and then 6 return 10, while a close after the first 4
            // returns 4. ReceiveTimeout applies to each Read, so the whole call can take longer
            // than readTimeout. With readLength 0, Read returns 0 at once and the result is 0.
            int totalBytesReceived = 0;

            socketClient.SendTimeout = readTimeout;
            socketClient.ReceiveTimeout = readTimeout;

            do
            {
                try
                {
                    // Each pass writes after the bytes already received and asks only for the
                    // remainder.
                    int receivedBytes =  socketClient.GetStream().Read(readBuffer, readOffset + totalBytesReceived, readLength - totalBytesReceived);

                    // A zero-byte read means the remote end closed the stream, so the partial
                    // count is returned instead of looping forever.
                    if (receivedBytes == 0)
                        break;

                    totalBytesReceived += receivedBytes;
                }
                catch (ObjectDisposedException e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                catch (InvalidOperationException e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                catch (IOException e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                catch (Exception e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }

            } while (totalBytesReceived < readLength);

            return totalBytesReceived;
        }

        /// <summary>
        /// Reads up to data.Length bytes from offset 0 through ReadAsync2.
        /// </summary>
        public async Task<int> ReadAsync3(byte[] data, int timeout)
        {
            return await ReadAsync2(data, 0, data.Length, timeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Receives data over connected TCP socket
        /// </summary>
        /// <param name="readBuffer"></param>
        /// <param name="readOffset"></param>
        /// <param name="readLength"></param>
        /// <param name="readTimeout"></param>
        public async Task<int> ReadAsync2(byte[] readBuffer, int readOffset, int readLength, int readTimeout)
        {
            // Works like Read2, but each pass races the read against a fresh readTimeout timer, so
            // the limit applies to each read, not to the whole call.
            int totalBytesReceived = 0;

            socketClient.SendTimeout = readTimeout;
            socketClient.ReceiveTimeout = readTimeout;
            // Also sets the stream's own timeouts, so any blocking stream call made later uses the
            // same limit.
            socketClient.GetStream().ReadTimeout = readTimeout;
            socketClient.GetStream().WriteTimeout = readTimeout;

            do
            {
                var cancellationToken = new CancellationTokenSource();
                try
                {
                    Task<int> read = socketClient.GetStream().ReadAsync(readBuffer, readOffset + totalBytesReceived, readLength - totalBytesReceived, cancellationToken.Token);
                    Task receiveTimeOutMillisecTask = Task.Delay(readTimeout, cancellationToken.Token);

                    var completedTask = await Task.WhenAny(read, receiveTimeOutMillisecTask).ConfigureAwait(false);
                    if (completedTask == receiveTimeOutMillisecTask)
                    {
                        // On timeout the timer is cancelled and the socket closed, which ends the
                        // pending read, and a timeout error is thrown.
                        cancellationToken.Cancel();

                        Close();
                        SocketException socketException = new SocketException(TimeoutErrorCode);
                        throw new ChannelException(new ChannelEventArgs(socketException.Message), socketException);
                    }

                    // The read has already finished when it wins the race, so Result does not
                    // block; a failed read throws AggregateException here, which the general catch
                    // wraps.
                    int receivedBytes = read.Result;

                    // Zero bytes means the peer closed the stream; the partial count is returned.
                    if (receivedBytes == 0)
                        break;

                    totalBytesReceived += receivedBytes;
                }
                catch (ObjectDisposedException e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                catch (InvalidOperationException e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                catch (IOException e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(new SocketException(TimeoutErrorCode)));
                }
                catch (Exception e)
                {
                    Close();
                    throw new ChannelException(new ChannelEventArgs(e.Message), e);
                }
                finally
                {
                    // Each pass disposes its own token source.
                    cancellationToken.Dispose();
                }

            } while (totalBytesReceived < readLength);

            return totalBytesReceived;
        }

        #region IDisposable
        /// <summary>
        /// Disposes the socket but leaves both fields set; the disposed flag keeps repeated calls
        /// from doing the work twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (socketClient != null)
                    {
                        socketClient.Dispose();
                    }
                }
                disposed = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so Dispose is reached only through an IDisposable reference or
        /// a using statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion
        #endregion
    }
