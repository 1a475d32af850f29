/*
 * Wraps a RecordTable in a write-records request; records collect through AddRecord and are
 * serialized only when ToBytes runs, which sets the header counters from the current table first.
 */
using System;

internal class RecordTablePacket : HeaderBase
{
	private RecordTable _table = new RecordTable();

	internal RecordTablePacket() : base()
	{
		Type = ErrorCode.WRITE_RECORDS;
	}

	public override Byte[] ToBytes()
	{
		// The first counter is the table size, e.g. 10 + 2 * 16 = 42 for two records, which
		// matches what BuildRecordTable returns.
		FirstCounter = 10u + _table.RecordCount * 16u;
		Byte[] tableBytes = _table.BuildRecordTable();
		UInt32 totalLen = (UInt32)(buffer.Length + tableBytes.Length);
		SecondCounter = totalLen;
		ThirdCounter = 0u;
		FourthCounter = (UInt32)buffer.Length;
		Byte[] requestBytes = new Byte[totalLen];
		System.Buffer.BlockCopy(buffer, 0, requestBytes, 0, buffer.Length);
		System.Buffer.BlockCopy(tableBytes, 0, requestBytes, buffer.Length, tableBytes.Length);
		return requestBytes;
	}

	public void AddRecord(RecordReference record)
	{
		_table.InsertRecord(record);
	}

	public override int Length
	{
		get { return 58 + (int)_table.RecordCount * 16; }
	}
}
