/*
 * Builds outgoing request frames in a ByteWriterBase, each starting with the bytes of a
 * RequestHeader built with the Request code, a command code, the transaction id and a 16-byte
 * sender context. Session registration writes only that header. A data send also records the
 * combined body length in the header and then appends command data and payload.
 */
using System;

internal class RegisterSessionRequest : ByteWriterBase
{
    public RegisterSessionRequest(uint transactionId, byte[] senderContext)
    {
        // Any sender context other than exactly 16 bytes is rejected before anything is written.
        if (senderContext.Length != 16)
            throw new ArgumentException(ResourceStrings2.Lookup(56345), ResourceStrings2.Lookup(54208));
        RequestHeader header = new RequestHeader(CommandCode.Request, CommandCode2.Connect, transactionId, 0u, senderContext);
        header.TransactionId = transactionId;
        WriteBytes(header.Bytes);
    }
}

internal class SendDataRequest : ByteWriterBase
{
    public SendDataRequest(uint transactionId, byte[] senderContext, byte[] commandData, byte[] payload)
    {
        if (senderContext.Length != 16)
            throw new ArgumentException(ResourceStrings2.Lookup(52730), ResourceStrings2.Lookup(52634));
        RequestHeader header = new RequestHeader(CommandCode.Request, CommandCode2.SendData, transactionId, 0u, senderContext);
        header.TransactionId = transactionId;
        // Holds the byte count of both bodies, e.g. 6 command bytes plus 10 payload bytes gives
        // 16.
        header.Offset = (ushort)(commandData.Length + payload.Length);
        // The header goes first, then command data, then payload, so that the count above covers
        // the bytes that follow it.
        WriteBytes(header.Bytes);
        WriteBytes(commandData);
        WriteBytes(payload);
    }
}
