using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// TCP/IP network communication API.
/// </summary>
internal class TcpConnection : IDisposable
{
    /// <summary>
    /// Socket error code for an operation that would block.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int WouldBlockErrorCode = 10035;

    /// <summary>
    /// Socket error code for a timed out operation.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int TimedOutErrorCode = 10060;

    /// <summary>
    /// The send and receive operation timeout (in milliseconds).
    /// </summary>
    public int Timeout
    {
        get
        {
            return _MillisecondsSendReceiveTimeout;
        }
        set
        {
            _MillisecondsSendReceiveTimeout = value;
        }
    }

    /// <summary>
    /// The send and receive operation timeout (in milliseconds).
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _MillisecondsSendReceiveTimeout = 250;

    /// <summary>
    /// The I/P port on which we listen.
    /// </summary>
    public ushort Port
    {
        get
        {
            return _ListenPort;
        }
        set
        {
            _ListenPort = value;
        }
    }

    /// <summary>
    /// The I/P port on which we listen.
    /// </summary>
    private ushort _ListenPort = 0;

    /// <summary>
    /// We have been disposed.
    /// </summary>
    private bool _IsDisposed = false;

    /// <remarks>Used by TCP/IP communication class.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TcpClient _TcpClient = null;

    /// <summary>
    /// The IP address and port we are connected to.
    /// </summary>
    [NonSerialized]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IPEndPoint _ConnectedIpEndPoint = null;

    internal TcpConnection(UInt16 uiListenPort)
    {
        _ListenPort = uiListenPort;
    }

    /// <summary>
    /// Determines whether the TcpClient is created or not.
    /// </summary>
    public Boolean HasSocket()
    {
        if (_TcpClient == null)
            return false;
        if (_TcpClient.Client == null)
            return false;
        // 4-16-2006: If the socket is invalid, return false 
        if (_TcpClient.Client.Handle.ToInt32() == -1)
            return false;
        return true;
    }

    /// <summary>
    /// Return true if socket is connected to an endpoint and is writeable and not readable
    /// </summary>
    public Boolean IsConnected()
    {
        // 5-3-2004: If the socket is not valid, return false
        if (!HasSocket())
            return false;
        // SelectWrite identifies a wait condition where something is connected to the socket.
        // In other words, the socket is open for writing.
        if (!_TcpClient.Client.Poll(0, SelectMode.SelectWrite))
            return false;
        // A socket that polls as readable is not treated as connected.
        if (_TcpClient.Client.Poll(0, SelectMode.SelectRead))
            return false;
        return true;
    }

    /// <summary>
    /// Close the socket and forget the connected endpoint.
    /// </summary>
    public void Disconnect()
    {
        // 4-19-2006: Check if we are attempting to close a null socket.
        if (_TcpClient == null)
        {
            _ConnectedIpEndPoint = null;
            return;
        }
        try
        {
            _TcpClient.Close();
        }
        finally
        {
            _TcpClient = null;
            _ConnectedIpEndPoint = null;
        }
    }

    /// <summary>
    /// Open a socket to a remote TCP/IP server, waiting until the specified timeout for a response from the server.
    /// </summary>
    public void Connect(IPEndPoint ipEndPoint, int iTimeout)
    {
        // Do not attempt to connect to null endpoint
        if (ipEndPoint == null)
            throw new ArgumentNullException("ipEndPoint");
        // 7-17-2004: We remember the endpoint because if we reconnect to a different
        // endpoint we want to make sure we are starting off fresh.
        if (_ConnectedIpEndPoint == null)
            _ConnectedIpEndPoint = ipEndPoint;
        // When the endpoint differs from the remembered one, the old socket is dropped so a
        // connection to a new endpoint always starts from a fresh TcpClient.
        if (!_ConnectedIpEndPoint.Equals(ipEndPoint))
        {
            Disconnect();
        }
        // An existing connection to the same endpoint is reused, so a repeated Connect call is a
        // no-op.
        if (IsConnected())
            return;
        // A socket that exists but is not connected is stale and is closed before reconnecting.
        if (HasSocket())
            Disconnect();
        // 4-19-2006: If the socket is not valid, create a new socket object.
        if (!HasSocket())
        {
            // Resetting the state ensures that this object will attempt to create
            // a TcpClient instance before attempting a connection.
            try
            {
                _TcpClient = new TcpClient(AddressFamily.InterNetwork);
            }
            catch
            {
                _ConnectedIpEndPoint = null;
                _TcpClient = null;
                throw;
            }
        }
        IAsyncResult res = _TcpClient.BeginConnect(ipEndPoint.Address, ipEndPoint.Port, null, null);
        // WaitOne bounds the wait to iTimeout milliseconds; on expiry the pending attempt is
        // abandoned by closing the client and a TimedOut SocketException is raised.
        if (!res.AsyncWaitHandle.WaitOne(iTimeout))
        {
            Disconnect();
            throw (new SocketException((int)SocketError.TimedOut));
        }
        else
        {
            try
            {
                // EndConnect rethrows any connect failure; the client reference is dropped so the
                // next Connect builds a new socket.
                _TcpClient.EndConnect(res);
            }
            catch
            {
                _ConnectedIpEndPoint = null;
                _TcpClient = null;
                throw;
            }
        }
        // The endpoint is recorded only after a successful connect, so a failed attempt does not
        // leave a stale endpoint behind.
        _ConnectedIpEndPoint = ipEndPoint;
    }

    /// <summary>
    /// Opening a TCP/IP connection to a remote server, timing the connection attempt so as not to
    /// hold up the calling thread for a long time.
    /// </summary>
    public async Task ConnectAsync(IPEndPoint ipEndPoint, Int32 iTimeout)
    {
        if (ipEndPoint == null)
        {
            throw new ArgumentNullException("ipEndPoint");
        }
        if (_ConnectedIpEndPoint == null)
            _ConnectedIpEndPoint = ipEndPoint;
        if (!_ConnectedIpEndPoint.Equals(ipEndPoint))
        {
            Disconnect();
        }
        if (IsConnected())
        {
            return;
        }
        if (!HasSocket())
        {
            // Closing the socket will ensure that this object will attempt to create
            // a TcpClient instance before attempting a connection.
            try
            {
                _TcpClient = new TcpClient(AddressFamily.InterNetwork);
            }
            catch
            {
                Disconnect();
                throw;
            }
        }
        // A fresh TcpClient is raced against a delay; a faulted connect maps to null, as does the
        // timeout, so null means the attempt failed either way.
        if (!_TcpClient.Connected || !_TcpClient.Client.Poll(0, SelectMode.SelectWrite))
        {
            var tcp = new TcpClient();
            var connectTask = tcp.ConnectAsync(ipEndPoint.Address, ipEndPoint.Port).ContinueWith(
                task => task.IsFaulted ? null : tcp,
                TaskContinuationOptions.ExecuteSynchronously);
            var timeoutTask = Task.Delay(iTimeout).ContinueWith<TcpClient>(
                _ => null,
                TaskContinuationOptions.ExecuteSynchronously);

            // Await until either the connection completes or times out.
            var resultTask = await Task.WhenAny(connectTask, timeoutTask).Unwrap().ConfigureAwait(false);

            // Assign the result to the _TcpClient member variable.
            if (_TcpClient != null)
                _TcpClient.Dispose();
            _TcpClient = resultTask;

            // The client created at the top of the method is replaced by the race result and was
            // disposed just before the assignment.
            if (_TcpClient == null)
            {
                // On timeout the attempt may still complete later, so the temporary client is
                // disposed to abort it.
                tcp.Dispose();
                Disconnect();
                throw (new SocketException((int)SocketError.TimedOut));
            }
        }
        _ConnectedIpEndPoint = ipEndPoint;
    }

    public void Send(Byte[] baSendData, int iTimeout)
    {
        // Sends the whole array; a null array throws before any socket access.
        SendWithTimeout(baSendData, 0, baSendData.Length, iTimeout);
    }

    /// <summary>
    /// Send data to a remote server on a TCP/IP network.
    /// </summary>
    public void SendWithTimeout(Byte[] baSendData, int iOffset, int iLength, int iTimeout)
    {
        // Both timeouts are set per call, so the value passed here overrides the Timeout property
        // for this and later operations.
        _TcpClient.SendTimeout = iTimeout;
        _TcpClient.ReceiveTimeout = iTimeout;
        try
        {
            _TcpClient.GetStream().Write(baSendData, iOffset, iLength);
        }
        catch
        {
            // Any write failure closes the connection, so callers must reconnect before the next
            // send.
            Disconnect();
            throw;
        }
    }

    /// <summary>
    /// A version of Send which uses tasks to timeout.
    /// </summary>
    public async Task SendAsync(Byte[] baSendData, int iTimeout)
    {
        await WriteWithTimeoutAsync(baSendData, 0, baSendData.Length, iTimeout).ConfigureAwait(false);
    }

    /// <summary>
    /// A version of SendWithTimeout which uses tasks to timeout.
    /// </summary>
    public async Task WriteWithTimeoutAsync(Byte[] baSendData, int iOffset, int iLength, int iTimeout)
    {
        using (var cts = new CancellationTokenSource())
        {
			var _CancelToken = cts.Token;
			var _Cancelled = false;
			try
			{
				// Continuations that do not run on cancel or fault end up cancelled themselves,
				// and Unwrap then throws from the awaited task, which lands in the catch below.
				var writeTask = _TcpClient.GetStream().WriteAsync(baSendData, iOffset, iLength, _CancelToken)
					.ContinueWith(
						task => false,
						TaskContinuationOptions.ExecuteSynchronously
						| TaskContinuationOptions.NotOnCanceled
						| TaskContinuationOptions.NotOnFaulted);

				var timeoutTask = Task.Delay(iTimeout).ContinueWith(
					task => true,
					TaskContinuationOptions.ExecuteSynchronously
					| TaskContinuationOptions.NotOnCanceled
					| TaskContinuationOptions.NotOnFaulted);

				// The result is true only when the delay wins the race.
				var _Fault = await Task.WhenAny(writeTask, timeoutTask).Unwrap().ConfigureAwait(false);

				_Cancelled = _Fault;
			}
			catch
			{
				Disconnect();
				throw;
			}

			if (_Cancelled) // The timeout finished before the write did
			{
				// Cancelling the token asks the pending write to stop before the socket is closed.
				cts.Cancel();
				// The _TcpClient object must be destroyed if the write timed out.
				Disconnect();
				throw (new SocketException((int)SocketError.TimedOut));
			}
		}
    }

    /// <summary>
    /// Receive a specific number of bytes from the remote host within a specified timeout.
    /// </summary>
    public int Receive(Byte[] baBuffer, int iOffset, int iBytesToReceive, int iTimeout)
    {
        int iTotalBytesReceived = 0;
        _TcpClient.SendTimeout = iTimeout;
        _TcpClient.ReceiveTimeout = iTimeout;
        do
        {
            try
            {
                // Read may return fewer bytes than requested, so the loop keeps filling from the
                // running offset until the count is reached.
                int iBytesReceived = _TcpClient.GetStream().Read(baBuffer, iOffset + iTotalBytesReceived, iBytesToReceive - iTotalBytesReceived);
                // Zero bytes means the peer closed the stream; the partial count is returned
                // instead of an exception, so callers must compare it with iBytesToReceive.
                if (iBytesReceived == 0)
                    break;
                iTotalBytesReceived += iBytesReceived;
            }
            catch
            {
                Disconnect();
                throw;
            }
        }
        while (iTotalBytesReceived < iBytesToReceive);
        return iTotalBytesReceived;
    }

    public async Task<int> ReceiveAsync(Byte[] baBuffer, int iOffset, int iBytesToReceive, int iTimeout, System.Threading.CancellationToken cancelToken)
    {
        int iTotalBytesReceived = 0;
        _TcpClient.SendTimeout = iTimeout;
        _TcpClient.ReceiveTimeout = iTimeout;
        do
        {
            try
            {
                // The ReceiveTimeout set above does not bound ReadAsync; only cancelToken can
                // interrupt this wait.
                int iBytesReceived = await _TcpClient.GetStream().ReadAsync(baBuffer, iOffset + iTotalBytesReceived, iBytesToReceive - iTotalBytesReceived,
                    cancelToken).ConfigureAwait(false);
                if (iBytesReceived == 0)
                    break;
                iTotalBytesReceived += iBytesReceived;
            }
            catch (OperationCanceledException)
            {
                // Cancellation also closes the connection, because a half-read message would leave
                // the stream out of step.
                Disconnect();
                throw;
            }
            catch
            {
                Disconnect();
                throw;
            }
        }
        while (iTotalBytesReceived < iBytesToReceive);
        return iTotalBytesReceived;
    }

    /// <summary>
    /// Close the given TCP client.
    /// Implementation of Dispose() pattern.
    /// </summary>
    protected virtual void Dispose(bool bDisposing)
    {
        // Dispose runs once; later calls do nothing and the client is not set to null.
        if (!_IsDisposed)
        {
            if (bDisposing)
            {
                // Dispose the TcpClient only if it exists.
                if (_TcpClient != null)
                    _TcpClient.Dispose();
            }
            _IsDisposed = true;
        }
    }

    void IDisposable.Dispose()
    {
        Dispose(true);
    }
}
