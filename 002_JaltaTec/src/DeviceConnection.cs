using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using JaltaTec.DalveRa.AB.Logix.Net;

/// <summary>
/// An EtherNet/IP session with a controller over TcpConnection: RegisterSession on open,
/// UnregisterSession on dispose. The host is the first field of the route path ("host[:port],1,0");
/// the port defaults to 44818.
/// </summary>
internal class DeviceConnection : IDisposable
{
    internal const ushort RegisterSession = 0x65;
    internal const ushort UnregisterSession = 0x66;
    internal const ushort SendRRData = 0x6F;
    private const int DefaultPort = 44818;

    private readonly TcpConnection connection = new TcpConnection(0);
    private readonly IPEndPoint endPoint;
    private readonly int timeoutConnect;
    private readonly int timeoutTransaction;
    private uint sessionHandle;

    public DeviceConnection(LogixDevice device)
        : this(device.RoutePath, device.TimeoutConnect, device.TimeoutTransaction)
    {
    }

    public DeviceConnection(string routePath, int timeoutConnect, int timeoutTransaction)
    {
        endPoint = IPEndPoint.Parse(routePath.Split(',')[0].Trim());
        if (endPoint.Port == 0)
            endPoint.Port = DefaultPort;
        this.timeoutConnect = timeoutConnect;
        this.timeoutTransaction = timeoutTransaction;
    }

    internal int TimeoutTransaction
    {
        get { return timeoutTransaction; }
    }

    public void Open()
    {
        connection.Connect(endPoint, timeoutConnect);
        sessionHandle = BitConverter.ToUInt32(Exchange(RegisterSession, new byte[] { 1, 0, 0, 0 }), 4);
    }

    public async Task OpenAsync(CancellationToken cancellationToken)
    {
        await connection.ConnectAsync(endPoint, timeoutConnect).ConfigureAwait(false);
        sessionHandle = BitConverter.ToUInt32(await ExchangeAsync(RegisterSession, new byte[] { 1, 0, 0, 0 }, cancellationToken).ConfigureAwait(false), 4);
    }

    /// <summary>
    /// Sends one encapsulation command and returns the whole reply, its 24-byte header included.
    /// </summary>
    internal byte[] Exchange(ushort command, byte[] data)
    {
        connection.Send(BuildHeader(command, data), timeoutTransaction);
        byte[] header = new byte[24];
        CheckLength(connection.Receive(header, 0, 24, timeoutTransaction), 24);
        byte[] reply = new byte[24 + BitConverter.ToUInt16(header, 2)];
        Buffer.BlockCopy(header, 0, reply, 0, 24);
        CheckLength(connection.Receive(reply, 24, reply.Length - 24, timeoutTransaction), reply.Length - 24);
        return CheckReply(command, reply);
    }

    internal async Task<byte[]> ExchangeAsync(ushort command, byte[] data, CancellationToken cancellationToken)
    {
        using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
        {
            timeout.CancelAfter(timeoutTransaction);
            try
            {
                await connection.SendAsync(BuildHeader(command, data), timeoutTransaction).ConfigureAwait(false);
                byte[] header = new byte[24];
                CheckLength(await connection.ReceiveAsync(header, 0, 24, timeoutTransaction, timeout.Token).ConfigureAwait(false), 24);
                byte[] reply = new byte[24 + BitConverter.ToUInt16(header, 2)];
                Buffer.BlockCopy(header, 0, reply, 0, 24);
                CheckLength(await connection.ReceiveAsync(reply, 24, reply.Length - 24, timeoutTransaction, timeout.Token).ConfigureAwait(false), reply.Length - 24);
                return CheckReply(command, reply);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException("No reply from the controller within " + timeoutTransaction + " ms.");
            }
        }
    }

    private byte[] BuildHeader(ushort command, byte[] data)
    {
        byte[] frame = new byte[24 + data.Length];
        BitConverter.GetBytes(command).CopyTo(frame, 0);
        BitConverter.GetBytes((ushort)data.Length).CopyTo(frame, 2);
        BitConverter.GetBytes(sessionHandle).CopyTo(frame, 4);
        Buffer.BlockCopy(data, 0, frame, 24, data.Length);
        return frame;
    }

    private static void CheckLength(int received, int expected)
    {
        if (received < expected)
            throw new ApplicationException("The controller closed the connection.");
    }

    private byte[] CheckReply(ushort command, byte[] reply)
    {
        uint status = BitConverter.ToUInt32(reply, 8);
        if (BitConverter.ToUInt16(reply, 0) != command || status != 0)
            throw new ApplicationException("Encapsulation command 0x" + command.ToString("X2") + " failed, status 0x" + status.ToString("X8") + ".");
        if (command != RegisterSession && BitConverter.ToUInt32(reply, 4) != sessionHandle)
            throw new ApplicationException("The reply belongs to another session.");
        return reply;
    }

    /// <summary>
    /// Unregisters the session and closes the connection; later calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (sessionHandle != 0)
        {
            try
            {
                connection.Send(BuildHeader(UnregisterSession, new byte[0]), timeoutTransaction);
            }
            catch (Exception)
            {
            }
            sessionHandle = 0;
        }
        connection.Disconnect();
    }
}
