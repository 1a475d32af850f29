using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Sends one explicit message over a DeviceConnection (SendRRData) and returns the Message Router
/// reply. With a route path the message goes inside an Unconnected Send to the Connection Manager.
/// </summary>
internal class CommandTransport
{
    private readonly DeviceConnection session;

    public CommandTransport(DeviceConnection session)
    {
        this.session = session;
    }

    public RawResponse SendReceive(byte priorityTick, byte timeoutTicks, int msgLen, byte[] msg, byte pathWords, byte[] path)
    {
        return ReadReply(session.Exchange(DeviceConnection.SendRRData, BuildRequest(priorityTick, timeoutTicks, msgLen, msg, pathWords, path)));
    }

    public async Task<RawResponse> SendReceiveAsync(byte priorityTick, byte timeoutTicks, int msgLen, byte[] msg, byte pathWords, byte[] path, CancellationToken cancellationToken)
    {
        return ReadReply(await session.ExchangeAsync(DeviceConnection.SendRRData, BuildRequest(priorityTick, timeoutTicks, msgLen, msg, pathWords, path), cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Interface handle 0, timeout, two items: the null address item and the unconnected data
    /// item (0xB2) holding the message.
    /// </summary>
    private byte[] BuildRequest(byte priorityTick, byte timeoutTicks, int msgLen, byte[] msg, byte pathWords, byte[] path)
    {
        byte[] mr;
        if (path != null)
        {
            int pad = msgLen & 1;
            mr = new byte[10 + msgLen + pad + 2 + path.Length];
            new byte[] { 0x52, 0x02, 0x20, 0x06, 0x24, 0x01, priorityTick, timeoutTicks }.CopyTo(mr, 0);
            BitConverter.GetBytes((ushort)msgLen).CopyTo(mr, 8);
            Buffer.BlockCopy(msg, 0, mr, 10, msgLen);
            mr[10 + msgLen + pad] = pathWords;
            Buffer.BlockCopy(path, 0, mr, 12 + msgLen + pad, path.Length);
        }
        else
        {
            mr = new byte[msgLen];
            Buffer.BlockCopy(msg, 0, mr, 0, msgLen);
        }

        byte[] data = new byte[16 + mr.Length];
        BitConverter.GetBytes((ushort)(session.TimeoutTransaction / 1000)).CopyTo(data, 4);
        data[6] = 2;
        data[12] = 0xB2;
        BitConverter.GetBytes((ushort)mr.Length).CopyTo(data, 14);
        Buffer.BlockCopy(mr, 0, data, 16, mr.Length);
        return data;
    }

    /// <summary>
    /// Finds the unconnected data item in the reply and returns its Message Router reply.
    /// </summary>
    private static RawResponse ReadReply(byte[] reply)
    {
        int index = 24 + 6;
        int count = BitConverter.ToUInt16(reply, index);
        index += 2;
        for (int i = 0; i < count; ++i)
        {
            ushort type = BitConverter.ToUInt16(reply, index);
            int length = BitConverter.ToUInt16(reply, index + 2);
            index += 4;
            if (type == 0xB2)
            {
                if (length < 4)
                    break;
                byte[] data = new byte[length];
                Buffer.BlockCopy(reply, index, data, 0, length);
                return new RawResponse(data);
            }
            index += length;
        }
        throw new ApplicationException("The reply holds no message.");
    }
}
