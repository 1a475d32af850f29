// The part that the device stand-ins in stubs/ share: a listener on 127.0.0.1 that serves each client on
// its own thread, and reading an exact count of bytes. It is not a device.
using System.Net;
using System.Net.Sockets;

namespace Stubs;

/// <summary>Listens on 127.0.0.1 (port 0: a free port) and serves each client on its own thread until disposed.</summary>
public abstract class StandIn : IDisposable
{
    private readonly TcpListener listener;
    private readonly List<TcpClient> clients = new();
    protected volatile bool disposed;

    public int Port { get; }

    protected StandIn(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(AcceptLoop) { IsBackground = true, Name = GetType().Name }.Start();
    }

    /// <summary>Answers one client until it closes or the stand-in is disposed.</summary>
    protected abstract void Serve(TcpClient client);

    private void AcceptLoop()
    {
        while (!disposed)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch { return; }
            lock (clients) clients.Add(client);
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    /// <summary>Reads count bytes into buffer from offset on; false when the client closed first.</summary>
    protected static bool ReadExactly(Stream stream, byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            int n = stream.Read(buffer, offset, count);
            if (n <= 0) return false;
            offset += n;
            count -= n;
        }
        return true;
    }

    /// <summary>Closes the connections served so far and goes on listening, as a device that drops its clients does.</summary>
    public void DropClients()
    {
        lock (clients) { foreach (TcpClient c in clients) c.Close(); clients.Clear(); }
    }

    public void Dispose()
    {
        disposed = true;
        listener.Stop();
        lock (clients) foreach (TcpClient c in clients) c.Close();
    }
}
