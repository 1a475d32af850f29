using System;
using System.Text;
using JaltaTec.EvtaVel;

/// <summary>
/// The 24-byte EtherNet/IP encapsulation header of a received frame (little-endian).
/// </summary>
internal class EipRequest
{
	private byte[] header;

	public EipRequest(byte[] data)
	{
		header = new byte[24];
		Buffer.BlockCopy(data, 0, header, 0, 24);
	}

	public ServiceCode Command
	{
		get { return (ServiceCode)BitConverter.ToUInt16(header, 0); }
	}

	public ushort Length
	{
		get { return BitConverter.ToUInt16(header, 2); }
	}

	public uint SessionHandle
	{
		get { return BitConverter.ToUInt32(header, 4); }
	}

	public byte[] SenderContext
	{
		get
		{
			byte[] context = new byte[8];
			Buffer.BlockCopy(header, 12, context, 0, 8);
			return context;
		}
	}
}

/// <summary>
/// Writes the 24-byte encapsulation header; the length is the byte count written after it.
/// </summary>
internal abstract class EipFrame : ByteWriterBase
{
	protected void WriteHeader(ServiceCode command, int length, uint session, byte[] senderContext)
	{
		AppendBytes((ushort)command);
		AppendBytes((ushort)length);
		AppendBytes(session);
		AppendBytes(0u);
		WriteBytes(senderContext);
		AppendBytes(0u);
	}
}

/// <summary>
/// Reply to List Services: one Communications item (version 1, flags 0x0120).
/// </summary>
internal class EipResponse : EipFrame
{
	public EipResponse(byte[] senderContext)
	{
		byte[] name = new byte[16];
		Encoding.ASCII.GetBytes("Communications", 0, 14, name, 0);
		WriteHeader(ServiceCode.ListServices, 2 + 4 + 4 + name.Length, 0u, senderContext);
		AppendBytes((ushort)1);
		AppendBytes((ushort)0x0100);
		AppendBytes((ushort)(4 + name.Length));
		AppendBytes((ushort)1);
		AppendBytes((ushort)0x0120);
		WriteBytes(name);
	}
}

/// <summary>
/// Reply to Register Session: the new session handle, protocol version 1, options 0.
/// </summary>
internal class SessionReply : EipFrame
{
	public SessionReply(byte[] senderContext, uint sessionHandle)
	{
		WriteHeader(ServiceCode.RegisterSession, 4, sessionHandle, senderContext);
		AppendBytes((ushort)1);
		AppendBytes((ushort)0);
	}
}

/// <summary>
/// One item of a common packet format list.
/// </summary>
internal class CpfItem
{
	public ushort TypeId;
	public byte[] Data;
}

/// <summary>
/// The body of a Send RR Data frame: interface handle (4), timeout (2), item count (2), then the
/// items, each a type id, a length and that many bytes.
/// </summary>
internal class CipRequestPacket
{
	private CpfItem[] items;

	public CipRequestPacket(byte[] data)
	{
		int count = BitConverter.ToUInt16(data, 6);
		items = new CpfItem[count];
		int position = 8;
		for (int i = 0; i < count; i++)
		{
			CpfItem item = new CpfItem();
			item.TypeId = BitConverter.ToUInt16(data, position);
			int length = BitConverter.ToUInt16(data, position + 2);
			item.Data = new byte[length];
			Buffer.BlockCopy(data, position + 4, item.Data, 0, length);
			items[i] = item;
			position += 4 + length;
		}
	}

	public CpfItem GetItem(int index)
	{
		return items[index];
	}
}

/// <summary>
/// The body of a Send Unit Data frame, laid out as a Send RR Data body.
/// </summary>
internal class CipConnectedPacket : CipRequestPacket
{
	public CipConnectedPacket(byte[] data) : base(data)
	{
	}
}

/// <summary>
/// The Message Router request carried in an unconnected data item (0xB2).
/// </summary>
internal class CipServiceData
{
	public CipServiceData(CpfItem item)
	{
		Data = item.Data;
	}

	public byte[] Data { get; private set; }
}

/// <summary>
/// A Forward Open request (service 0x54): the fields after the request path.
/// </summary>
internal class CipStateQuery
{
	public CipStateQuery(byte[] request)
	{
		int p = 2 + request[1] * 2 + 2;
		OtConnectionId = BitConverter.ToUInt32(request, p);
		ToConnectionId = BitConverter.ToUInt32(request, p + 4);
		ConnectionSerial = BitConverter.ToUInt16(request, p + 8);
		VendorId = BitConverter.ToUInt16(request, p + 10);
		OriginatorSerial = BitConverter.ToUInt32(request, p + 12);
		OtRpi = BitConverter.ToUInt32(request, p + 20);
		ToRpi = BitConverter.ToUInt32(request, p + 26);
	}

	public uint OtConnectionId { get; private set; }
	public uint ToConnectionId { get; private set; }
	public ushort ConnectionSerial { get; private set; }
	public ushort VendorId { get; private set; }
	public uint OriginatorSerial { get; private set; }
	public uint OtRpi { get; private set; }
	public uint ToRpi { get; private set; }
}

/// <summary>
/// A Forward Close request (service 0x4E): the connection triad after the request path.
/// </summary>
internal class TagRequest
{
	public TagRequest(byte[] request)
	{
		int p = 2 + request[1] * 2 + 2;
		ConnectionSerial = BitConverter.ToUInt16(request, p);
		VendorId = BitConverter.ToUInt16(request, p + 2);
		OriginatorSerial = BitConverter.ToUInt32(request, p + 4);
	}

	public ushort ConnectionSerial { get; private set; }
	public ushort VendorId { get; private set; }
	public uint OriginatorSerial { get; private set; }
}

/// <summary>
/// Send RR Data reply: a null address item and an unconnected data item (0xB2) holding the reply.
/// </summary>
internal class CipReplyEnvelope : EipFrame
{
	private uint session;
	private byte[] senderContext;
	private ByteWriterBase reply;

	public CipReplyEnvelope(uint session, byte[] senderContext, ByteWriterBase reply)
	{
		this.session = session;
		this.senderContext = senderContext;
		this.reply = reply;
	}

	public void WriteBody()
	{
		byte[] data = reply.ToArray();
		WriteHeader(ServiceCode.SendRRData, 16 + data.Length, session, senderContext);
		AppendBytes(0u);
		AppendBytes((ushort)0);
		AppendBytes((ushort)2);
		AppendBytes((ushort)0);
		AppendBytes((ushort)0);
		AppendBytes((ushort)0xB2);
		AppendBytes((ushort)data.Length);
		WriteBytes(data);
	}
}

/// <summary>
/// Send Unit Data reply: a connected address item (0xA1) with the connection id and a connected
/// data item (0xB1) holding the sequence count and the reply.
/// </summary>
internal class CipReplyWithId : EipFrame
{
	private uint session;
	private byte[] senderContext;
	private uint connectionId;
	private ushort sequence;
	private ByteWriterBase reply;

	public CipReplyWithId(uint session, byte[] senderContext, uint connectionId, ushort sequence, ByteWriterBase reply)
	{
		this.session = session;
		this.senderContext = senderContext;
		this.connectionId = connectionId;
		this.sequence = sequence;
		this.reply = reply;
	}

	public void WriteBody()
	{
		byte[] data = reply.ToArray();
		WriteHeader(ServiceCode.SendUnitData, 22 + data.Length, session, senderContext);
		AppendBytes(0u);
		AppendBytes((ushort)0);
		AppendBytes((ushort)2);
		AppendBytes((ushort)0xA1);
		AppendBytes((ushort)4);
		AppendBytes(connectionId);
		AppendBytes((ushort)0xB1);
		AppendBytes((ushort)(2 + data.Length));
		AppendBytes(sequence);
		WriteBytes(data);
	}
}

/// <summary>
/// Connected address item (0xA1): the connection id.
/// </summary>
internal class CipSegmentA
{
	public CipSegmentA(CpfItem item)
	{
		ConnectionId = BitConverter.ToUInt32(item.Data, 0);
	}

	public uint ConnectionId { get; private set; }
}

/// <summary>
/// Connected data item (0xB1): the sequence count, then the Message Router request.
/// </summary>
internal class CipSegmentB
{
	public CipSegmentB(CpfItem item)
	{
		SequenceNumber = BitConverter.ToUInt16(item.Data, 0);
		Data = new byte[item.Data.Length - 2];
		Buffer.BlockCopy(item.Data, 2, Data, 0, Data.Length);
	}

	public ushort SequenceNumber { get; private set; }

	public byte[] Data { get; private set; }

	public byte[] GetPayload()
	{
		return Data;
	}
}

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// Decoder for a port segment at the start of a request path; the listener only needs its kind.
	/// </summary>
	internal class PortSegmentDecoder : RawBlock
	{
		public PortSegmentDecoder(byte[] path) : base(path)
		{
		}
	}
}
