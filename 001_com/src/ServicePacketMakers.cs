/*
 * Builds the byte payloads of several service requests and packs flag fields into control words.
 * Each request is a ByteWriterBase started with ProtocolDefaults.DefaultCapacity and filled
 * completely in its constructor. A request writes a leading service code and a pointer list, then
 * any fixed fields. Their Prepare overrides do nothing, so the bytes are final once constructed.
 */
using JaltaTec.EvtaVel.AB.Protocol.CIP;
using JaltaTec.Util;
using System;

internal class ControlWordBuilder
{
    /// <summary>
    /// ORs together fixed bit fields. Bit 15 is rsp, bits 13-14 are ScanMode (Slow 1, Normal 2,
    /// Fast 3), bits 10-11 are LogLevel (Info 1, Warning 2, Error 3) and bit 9 is
    /// Polarity.Inverted; other enum values add nothing. value is ORed in unmasked, so it must stay
    /// within bits 0-8 to leave the flags intact. E.g. true, Normal, Warning, Inverted, 5 gives
    /// 0xCA05.
    /// </summary>
    public static ushort BuildControlWord(bool rsp, ScanMode svcClass, LogLevel svcAttrClass, Polarity specific, ushort value)
    {
        ushort instanceClass = 0;
        if (rsp == true)
            instanceClass |= 0x8000;

        switch (svcClass)
        {
            case ScanMode.Slow:
                instanceClass |= 0x2000;
                break;
            case ScanMode.Normal:
                instanceClass |= 0x4000;
                break;
            case ScanMode.Fast:
                instanceClass |= 0x6000;
                break;
        }
        switch (svcAttrClass)
        {
            case LogLevel.Info:
                instanceClass |= 0x0400;
                break;
            case LogLevel.Warning:
                instanceClass |= 0x0800;
                break;
            case LogLevel.Error:
                instanceClass |= 0x0C00;
                break;
        }
        switch (specific)
        {
            case Polarity.Inverted:
                instanceClass |= 0x0200;
                break;
        }
        return (ushort)(instanceClass | value);
    }

    /// <summary>
    /// Same layout shifted up 16 bits, so the flags sit in bits 25-31 and value is ORed in
    /// unmasked. E.g. true, Fast, Error, a non-inverted polarity and 0 give 0xEC000000.
    /// </summary>
    public static uint BuildControlDword(bool rsp, ScanMode svcClass, LogLevel svcAttrClass, Polarity specific, uint value)
    {
        uint instanceClass = 0;
        if (rsp == true)
            instanceClass |= 0x80000000u;

        switch (svcClass)
        {
            case ScanMode.Slow:
                instanceClass |= 0x20000000u;
                break;
            case ScanMode.Normal:
                instanceClass |= 0x40000000u;
                break;
            case ScanMode.Fast:
                instanceClass |= 0x60000000u;
                break;
        }
        switch (svcAttrClass)
        {
            case LogLevel.Info:
                instanceClass |= 0x04000000u;
                break;
            case LogLevel.Warning:
                instanceClass |= 0x08000000u;
                break;
            case LogLevel.Error:
                instanceClass |= 0x0C000000u;
                break;
        }
        switch (specific)
        {
            case Polarity.Inverted:
                instanceClass |= 0x02000000u;
                break;
        }
        return instanceClass | value;
    }

}

internal class ExtendedServiceRequest : ByteWriterBase
{
    /// <summary>
    /// Set only by the first constructor; the second one leaves it null.
    /// </summary>
    private TableHeader _svcdata;    
    /// <summary>
    /// Writes 0xD4, a zero byte, cmd and numPtrs, then the first numPtrs entries of ptrs. It
    /// follows them with the TableHeader fields in this fixed order and two trailing zeros. ptrs
    /// must hold at least numPtrs entries or the loop throws IndexOutOfRangeException.
    /// </summary>
    public ExtendedServiceRequest(byte cmd, byte numPtrs, ushort[] ptrs, TableHeader svc) : base(ProtocolDefaults.DefaultCapacity)
    {
        _svcdata = svc;

        WriteValue(0xD4);
        WriteValue((byte)0);
        WriteValue(cmd);

        WriteValue(numPtrs);
        if (numPtrs > 0)
        {
            for (int i = 0; i < numPtrs; i++)
            {
                AppendBytes(ptrs[i]);
            }
        }

        AppendBytes(svc.BaseAddress);
        AppendBytes(svc.Size);

        AppendBytes(svc.Flags);
        AppendBytes(svc.Reserved);
        AppendBytes(svc.Offset);
        AppendBytes(svc.Count);

        AppendBytes(svc.Checksum);

        WriteValue(0x00);

        WriteValue(0x00);
    }
    /// <summary>
    /// Same header and pointer list, without the table fields.
    /// </summary>
    public ExtendedServiceRequest(byte cmd, byte numPtrs, ushort[] ptrs) : base(ProtocolDefaults.DefaultCapacity)
    {
        WriteValue(0xD4);
        WriteValue((byte)0);
        WriteValue(cmd);

        WriteValue(numPtrs);

        if (numPtrs > 0)
        {
            for (int i = 0; i < numPtrs; i++)
            {
                AppendBytes(ptrs[i]);
            }
        }
    }
    internal override void Prepare()
    {
    }

}
internal class SymbolRequest : ByteWriterBase
{
    /// <summary>
    /// Writes 0xCE and three zero bytes, then fragmentSize, offset and sizeOfData in that order,
    /// and finally two zero bytes.
    /// </summary>
    public SymbolRequest(ushort fragmentSize, ushort offset, uint sizeOfData) : base(ProtocolDefaults.DefaultCapacity)
    {
        WriteValue(0xCE);

        WriteValue((byte)0);
        WriteValue((byte)0);

        WriteValue((byte)0);

        this.AppendBytes(fragmentSize);
        this.AppendBytes(offset);
        this.AppendBytes(sizeOfData);
        this.WriteValue((byte)0);
        this.WriteValue((byte)0);
    }
    internal override void Prepare()
    {

    }

} 
internal class ReplyRequest : ByteWriterBase
{
    public ReplyRequest(byte svcCode, byte irC, byte numPtrs, ushort[] ptrs) : base(ProtocolDefaults.DefaultCapacity)
    {
        // Setting bit 7 of the service code marks the message as a reply, as CIP replies do; e.g.
        // 0x4C becomes 0xCC.
        WriteValue((byte)(svcCode | 0x80));

        //
        // IOI Word Count Ignored
        //
        WriteValue((byte)0);

        // irC is written unchanged, followed by the pointer count and the first numPtrs pointers.
        WriteValue(irC);

        WriteValue(numPtrs);
        if (numPtrs > 0)
        {
            for (int i = 0; i < numPtrs; i++)
            {
                AppendBytes(ptrs[i]); // Add each Service Ptr
            }
        }
    }
    internal override void Prepare()
    {
    }
}
