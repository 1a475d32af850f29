using System;
using DType = JaltaTec.EvtaVel.AB.Protocol.PCCC.DataType;

/// <summary>
/// Byte 0 of the 28-byte CSP header: 1 for a request, 2 for a reply.
/// </summary>
internal enum CommandCode : byte
{
	Standard = 1,
	Request = 2
}

/// <summary>
/// Byte 1 of the 28-byte CSP header. The listener and the writers name the same functions
/// differently: Register = Connect = Open, ExecutePccc = SendData.
/// </summary>
internal enum CommandCode2 : byte
{
	NoOperation = 0,
	Register = 1,
	Connect = 1,
	Open = 1,
	Unregister = 2,
	Identify = 3,
	ExecutePccc = 7,
	SendData = 7
}

/// <summary>
/// PLC-2 unprotected write (CMD 0x08): CMD, STS, TNS, a 16-bit byte offset, then the words.
/// </summary>
internal class LegacyRequest
{
	public LegacyRequest(byte[] packet)
	{
		ByteOffset = BitConverter.ToUInt16(packet, 4);
		Data = new short[(packet.Length - 6) / 2];
		Buffer.BlockCopy(packet, 6, Data, 0, Data.Length * 2);
	}

	public ushort ByteOffset { get; private set; }

	public short[] Data { get; private set; }
}

/// <summary>
/// PLC-5 logical binary address: a mask byte, then one level for each mask bit (data table,
/// file, element, sub-element), each one byte or 0xFF followed by a 16-bit value.
/// </summary>
internal class DataAddressInfo
{
	public DataAddressInfo(byte[] payload)
	{
		int[] levels = new int[8];
		byte mask = payload[0];
		int p = 1;
		for (int bit = 0; bit < 8; bit++)
		{
			if ((mask & (1 << bit)) != 0)
				levels[bit] = TypedWriteRequest.ReadField(payload, ref p);
		}
		DFSize = p;
		FileType = levels[1];
		FileElement = levels[2];
	}

	/// <summary>Bytes the address takes.</summary>
	public int DFSize { get; private set; }

	/// <summary>The file number.</summary>
	public int FileType { get; private set; }

	public int FileElement { get; private set; }
}

/// <summary>
/// PLC-5 data type/size descriptor. In the flag byte, bit 7 says the type id follows in the
/// number of bytes given by bits 6-4 (else bits 6-4 are the type id), and bit 3 says the size
/// follows in the number of bytes given by bits 2-0 (else bits 2-0 are the size). An array
/// (type 9) is followed by the descriptor of its elements.
/// </summary>
internal class ElementInfo
{
	public ElementInfo(byte[] payload, int index)
	{
		int p = index;
		int typeId, size;
		Read(payload, ref p, out typeId, out size);
		if (typeId == 9)
			Read(payload, ref p, out typeId, out size);
		SubElementType = typeId;
		SESize = size;
		DescriptorSize = p - index;
	}

	private static void Read(byte[] payload, ref int p, out int typeId, out int size)
	{
		byte flag = payload[p++];
		typeId = (flag >> 4) & 7;
		if ((flag & 0x80) != 0)
			typeId = ReadValue(payload, ref p, (flag >> 4) & 7);
		size = flag & 7;
		if ((flag & 0x08) != 0)
			size = ReadValue(payload, ref p, flag & 7);
	}

	private static int ReadValue(byte[] payload, ref int p, int count)
	{
		int value = 0;
		for (int i = 0; i < count; i++)
			value |= payload[p++] << (8 * i);
		return value;
	}

	public int DescriptorSize { get; private set; }

	/// <summary>PLC-5 data type id of one element.</summary>
	public int SubElementType { get; private set; }

	/// <summary>Bytes per element.</summary>
	public int SESize { get; private set; }
}

/// <summary>
/// SLC protected typed logical write with three address fields (CMD 0x0F, FNC 0xAA): byte size,
/// file number, file type, element, sub-element (each number one byte or 0xFF and 16 bits), data.
/// </summary>
internal class TypedWriteRequest
{
	public TypedWriteRequest(byte[] packet)
	{
		int p = 6;
		int size = packet[5];
		FileNumber = ReadField(packet, ref p);
		FileTypeCode = packet[p++];
		Element = ReadField(packet, ref p);
		SubElement = ReadField(packet, ref p);
		Data = new short[size / 2];
		Buffer.BlockCopy(packet, p, Data, 0, Data.Length * 2);
	}

	internal static int ReadField(byte[] packet, ref int p)
	{
		if (packet[p] == 0xFF)
		{
			p += 3;
			return BitConverter.ToUInt16(packet, p - 2);
		}
		return packet[p++];
	}

	public int FileNumber { get; private set; }

	public byte FileTypeCode { get; private set; }

	public int Element { get; private set; }

	public int SubElement { get; private set; }

	public short[] Data { get; private set; }

	public string GetAddress()
	{
		return AddressFormatter.FormatAddress(PcccTypeResolver.GetSlcFileCode(FileTypeCode), FileNumber, Element, SubElement);
	}
}

/// <summary>
/// File letters, .NET types and PCCC file types for the codes found in unsolicited writes.
/// </summary>
internal static class PcccTypeResolver
{
	/// <summary>Letter of the default files 0 to 8.</summary>
	public static string GetFileCode(int fileNumber)
	{
		return new string[] { "O", "I", "S", "B", "T", "C", "R", "N", "F" }[fileNumber];
	}

	/// <summary>File letter of a PLC-5 data type id.</summary>
	public static string GetFileAbrivByType(int plc5Type)
	{
		switch (plc5Type)
		{
			case 1: return "B";
			case 3: return "ST";
			case 4: return "N";
			case 5: return "T";
			case 6: return "C";
			case 7: return "R";
			case 8: return "F";
			case 16: return "D";
			default: return "N";
		}
	}

	/// <summary>
	/// .NET type of a file letter. Timer, counter, control and string files give object: their
	/// values are the raw bytes, read with GetStructuredValues.
	/// </summary>
	public static Type Get(string fileCode)
	{
		switch (fileCode)
		{
			case "F": return typeof(float);
			case "L": return typeof(int);
			case "T":
			case "C":
			case "R":
			case "ST": return typeof(object);
			default: return typeof(short);
		}
	}

	/// <summary>PCCC file type of a PLC-5 data type id.</summary>
	public static DType.FileType GetFileTypeByCode(int plc5Type)
	{
		switch (plc5Type)
		{
			case 1: return DType.FileType.BIT;
			case 3: return DType.FileType.STRING;
			case 4: return DType.FileType.INTEGER;
			case 5: return DType.FileType.TIMER;
			case 6: return DType.FileType.COUNTER;
			case 7: return DType.FileType.CONTROL;
			case 8: return DType.FileType.FLOAT;
			case 16: return DType.FileType.BCD;
			default: return DType.FileType.UNKNOWN;
		}
	}

	/// <summary>File letter of an SLC file type code.</summary>
	public static string GetSlcFileCode(byte code)
	{
		switch (code)
		{
			case 0x84: return "S";
			case 0x85: return "B";
			case 0x86: return "T";
			case 0x87: return "C";
			case 0x88: return "R";
			case 0x8A: return "F";
			case 0x8B: return "O";
			case 0x8C: return "I";
			case 0x8D: return "ST";
			case 0x8E: return "A";
			case 0x8F: return "D";
			case 0x91: return "L";
			default: return "N";
		}
	}

	public static Type GetSlcSystemType(byte code)
	{
		return Get(GetSlcFileCode(code));
	}

	public static DType.FileType GetSlcFileType(byte code)
	{
		return Enum.IsDefined(typeof(DType.FileType), code) ? (DType.FileType)code : DType.FileType.UNKNOWN;
	}

	/// <summary>Words per element of an SLC file type code.</summary>
	public static int GetSlcElementSize(byte code)
	{
		switch (code)
		{
			case 0x8A:
			case 0x91: return 2;
			case 0x86:
			case 0x87:
			case 0x88: return 3;
			case 0x8D: return 42;
			default: return 1;
		}
	}
}
