/*
 * Builds the byte forms of two SRTP request parts: a program-name request that carries a filename
 * after the inherited header buffer, and a name table of serialized TextField entries.
 * ProgramNameRequest.ToBytes sets the four header counters, then copies three parts into one
 * array: the header, a length-prefixed, NUL-terminated Latin-1 filename, and a fixed 10-byte
 * trailer.
 */
using System;
using System.Collections.Generic;

internal class ProgramNameRequest : HeaderBase
{
	internal ProgramNameRequest(string path) : base()
	{
		_fileName = path;
		Type = ErrorCode.WRITE_FILE;
	}

	public override byte[] ToBytes()
	{
		if (_fileName.Length < 1)
		{
			throw (new InvalidOperationException("Filename must be supplied."));
		}

		//body length = 2 flag bytes + 2 bytes stating the length of the filename
		//+ the filename + 1 byte for the filename NULL terminator

		Int32 requestBodyLen = 4 + _fileName.Length + 1;
		// The output size is 63 + filename length, which is also what Length reports; with "PROG"
		// that is 67 bytes, and the body is 1, 0, 5, 0, the four name bytes and a 0.
		UInt32 sremBytesLenBytes = (UInt32)(53 + 10 + _fileName.Length);
		UInt32 totalHeaderLen = 10;
		FirstCounter = totalHeaderLen;
		SecondCounter = sremBytesLenBytes;
		ThirdCounter = (UInt32)buffer.Length;
		FourthCounter = (UInt32)(48 + requestBodyLen);
		Byte[] requestBytes = new Byte[sremBytesLenBytes];
		Byte[] reqBody = new Byte[requestBodyLen];
		UInt16 fileNameLen = (UInt16)_fileName.Length;
		//first two flag bytes
		reqBody[0] = 1;
		reqBody[1] = 0;
		//pack the length of the filename string in the third and fourth bytes of the buffer
		Byte[] datalen = BitConverter.GetBytes(fileNameLen + 1);
		reqBody[2] = datalen[0];
		reqBody[3] = datalen[1];
		//as bytes and then 0 terminate
		System.Buffer.BlockCopy(System.Text.Encoding.GetEncoding(28591).GetBytes(_fileName),
			0,
			reqBody,
			4,
			fileNameLen);
		reqBody[requestBodyLen - 1] = 0;
		Byte[] requestTrailer = new Byte[totalHeaderLen];
		requestTrailer[0] = 1;
		requestTrailer[1] = 0;
		requestTrailer[2] = 4;
		requestTrailer[3] = 0;
		requestTrailer[4] = 0x00;
		requestTrailer[5] = 0x00;
		requestTrailer[6] = 0x00;
		requestTrailer[7] = 0x00;
		requestTrailer[8] = 0x00;
		requestTrailer[9] = 0x00;
		System.Buffer.BlockCopy(buffer, 0, requestBytes, 0, buffer.Length);
		System.Buffer.BlockCopy(reqBody, 0, requestBytes, buffer.Length, requestBodyLen);
		System.Buffer.BlockCopy(requestTrailer, 0, requestBytes, buffer.Length + requestBodyLen, requestTrailer.Length);
		return requestBytes;
	}

	public string ProgramName
	{
		get { return _fileName; }
		set { _fileName = value; }
	}

	public override int Length
	{
		get { return 63 + ProgramName.Length; }
	}

	private string _fileName;
}

internal class NameTable
{
	private UInt16 _type = 1;
	private System.Collections.Generic.List<TextField> _entries = new System.Collections.Generic.List<TextField>();

	internal NameTable()
	{
	}

	public UInt16 Version
	{
		get { return _type; }
	}

	public UInt16 NameCount
	{
		get { return (UInt16)_entries.Count; }
	}

	internal void AddEntry(string name)
	{
		_entries.Add(new TextField(name));
	}

	internal Byte [] BuildBytes()
	{
		// The layout is a 2-byte version, a 2-byte entry count and each entry's serialized bytes
		// back to back; an empty table yields just the 4 header bytes.
		Byte[] bytes = new Byte[ComputeSize()];
		System.Buffer.BlockCopy(BitConverter.GetBytes(_type), 0, bytes, 0, 2);
		System.Buffer.BlockCopy(BitConverter.GetBytes((UInt16)_entries.Count), 0, bytes, 2, 2);

		Int32 Pos = 4;
		foreach (TextField entry in _entries)
		{
			System.Buffer.BlockCopy(entry.Serialize(), 0, bytes, Pos, entry.GetSize());
			Pos += entry.GetSize();
		}
		return bytes;
	}

	internal Int32 ComputeSize()
	{
		int Len = 4;
		foreach (TextField entry in _entries)
		{
			Len += entry.GetSize();
		}
		return Len;
	}
}
