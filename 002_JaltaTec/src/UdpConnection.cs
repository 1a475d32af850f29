using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

internal class UdpConnection : IDisposable
{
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
    private ushort _ListenPort = 0;

    /// <summary>
    /// We have been disposed.
    /// </summary>
    private bool _IsDisposed = false;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private UdpClient _UdpClient = null;

    internal UdpConnection(UInt16 uiListenPort)
    {
        _ListenPort = uiListenPort;
    }

    /// <summary>
    /// Determines whether the UdpClient is created or not.
    /// </summary>
    public Boolean HasSocket()
    {
        // False when no client has been created or Close has already released it.
        if (_UdpClient == null)
            return false;
        if (_UdpClient.Client == null)
            return false;
        // 4-16-2006: If the socket is invalid, return false 
        if (_UdpClient.Client.Handle.ToInt32() == -1)
            return false;
        return true;
    }

    /// <summary>
    /// Close the socket.
    /// </summary>
    public void Close()
    {
        // 4-19-2006: Check if we are attempting to close a null socket.
        if (_UdpClient == null)
        {
            return;
        }
        try
        {
            _UdpClient.Close();
        }
        finally
        {
            // Clearing the reference in finally means a Close that throws still leaves the object
            // reporting no socket.
            _UdpClient = null;
        }
    }

    /// <summary>
    /// Close the given UDP client.
    /// Implementation of Dispose() pattern.
    /// </summary>
    protected virtual void Dispose(bool bDisposing)
    {
        // Only the first call releases the client; _IsDisposed makes repeated calls harmless.
        if (!_IsDisposed)
        {
            if (bDisposing)
            {
                if (_UdpClient != null)
                    _UdpClient.Dispose();
            }
            _IsDisposed = true;
        }
    }

    void IDisposable.Dispose()
    {
        Dispose(true);
    }
}
