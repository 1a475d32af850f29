using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// TcpClient session wrapper.
/// </summary>
internal class ClientSession
{
    /// <summary>
    /// Flag which identifies client connection as being alive or not
    /// </summary>
    private bool _Alive = false;

    /// <summary>
    /// Object used to lock flag access
    /// </summary>
    private readonly object _AliveLocker = new object();

    /// <summary>
    /// Flag which identifies client as activated or not
    /// </summary>
    private bool _Activated = false;

    /// <summary>
    /// Object used to lock flag access
    /// </summary>
    private readonly object _ActivatedLocker = new object();

    /// <summary>
    /// Object which maintains TCP network connection
    /// </summary>
    private TcpClient _TcpClient;

    /// <summary>
    /// Date time of last network activity
    /// </summary>
    private DateTime _LastDataTime;

    /// <summary>
    /// Thread which manages this client
    /// </summary>
    private Thread _Thread = null;

    /// <summary>
    /// Encoding used in communicating with this client
    /// </summary>
    private Encoding _CurrentEncoding;

    /// <summary>
    /// Object used to inform parent that the thread is dead and must be disposed
    /// </summary>
    private readonly ManualResetEvent _ThreadExitSignaller = new ManualResetEvent(false);

    public ClientSession(TcpClient NetworkConnection, Encoding CurrentEncoding)
    {
        _TcpClient = NetworkConnection;
        _LastDataTime = DateTime.UtcNow;
        _CurrentEncoding = CurrentEncoding;
    }

    /// <summary>
    /// Determine if network connection is still valid
    /// </summary>
    public bool IsConnected()
    {
        try
        {
            return _TcpClient.Connected;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Determine if network connection is still alive, and record the time of the check
    /// </summary>
    public bool IsAlive()
    {
        // A socket that polls readable with no bytes available has been closed by the peer;
        // pending data always counts as alive.
        var bRetVal = !((_TcpClient.Client.Available == 0) && _TcpClient.Client.Poll(1, SelectMode.SelectRead))
            ||
            (_TcpClient.Client.Available != 0);

        // The timestamp is updated on every check, whether or not the client answered, so
        // LastActivityUtc reflects the last check rather than actual traffic.
        _LastDataTime = DateTime.UtcNow;
        return bRetVal;
    }

    /// <summary>
    /// Close network connection
    /// </summary>
    public void Close()
    {
        // Locking on the client object itself serialises Close with any other code that locks the
        // same instance.
        lock (_TcpClient)
            _TcpClient.Close();
    }

    /// <summary>
    /// Determine whether client-assigned thread is dead or not
    /// </summary>
    private bool IsThreadDead()
    {
        if (_Thread == null)
        {
            return true;
        }

        // Dead means aborted or stopped and also started; a thread that was never started does not
        // count as dead, so it blocks reassignment.
        return ((_Thread.ThreadState & (ThreadState.Aborted | ThreadState.Stopped)) != 0)
                && ((_Thread.ThreadState & ThreadState.Unstarted) == 0);
    }

    /// <summary>
    /// Waitable object used to indicate thread is dead
    /// </summary>
    public ManualResetEvent ShutdownEvent
    {
        get
        {
            return _ThreadExitSignaller;
        }
    }

    /// <summary>
    /// Flag which identifies client connection as being alive or not
    /// </summary>
    public bool IsRunning
    {
        get
        {
            // Reads are not locked; a bool read is atomic, so only writers take the lock.
            return _Alive;
        }
        set
        {
            lock (_AliveLocker)
            {
                _Alive = value;
            }
        }
    }

    /// <summary>
    /// Flag which identifies client as activated or not
    /// </summary>
    public bool IsStopping
    {
        get
        {
            return _Activated;
        }
        set
        {
            lock (_ActivatedLocker)
            {
                _Activated = value;
            }
        }
    }

    /// <summary>
    /// Object which encapsulates network communication
    /// </summary>
    public TcpClient Client
    {
        get
        {
            return _TcpClient;
        }
        set
        {
            _TcpClient = value;
        }
    }

    /// <summary>
    /// Thread which manages client.  It can only be assigned while the current thread is
    /// unassigned, stopped or aborted.
    /// </summary>
    /// <exception cref="System.Exception">Thread is not dead or stopped, and user attempts to assign thread</exception>
    public Thread Worker
    {
        get
        {
            return _Thread;
        }
        set
        {
            // Replacing a live worker would leave two threads serving one client, so assignment is
            // refused until the current one has ended.
            if (!IsThreadDead())
            {
                throw (new Exception("Thread is not stopped or dead, cannot be assigned"));
            }

            _Thread = value;
        }
    }

    /// <summary>
    /// Last time when network activity occurred for this client
    /// </summary>
    public DateTime LastActivityUtc
    {
        get
        {
            return _LastDataTime;
        }
    }

    /// <summary>
    /// The Encoding assigned to this client (set on creation, can be changed by user)
    /// </summary>
    public Encoding Encoding
    {
        get
        {
            return _CurrentEncoding;
        }
        set
        {
            _CurrentEncoding = value;
        }
    }
}
