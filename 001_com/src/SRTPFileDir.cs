/*
 * Parses SRTP directory responses and builds the record tables sent in write requests.
 * ResponseDirectory copies the body out of a raw response and hands it to BlockDirectory, which
 * reads a fixed 8-byte header followed by 24-byte BlockEntry records. On the write side,
 * RecordReference packs one 16-byte record, and RecordTable and DataRecordTable lay those records
 * after a 10-byte header, with DataRecordTable adding raw data bytes at the end. Multi-byte fields
 * go through BitConverter, so they follow the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal struct BlockDirectory
{
  private UInt16 _type;
  private UInt32 _numEntries;
  private UInt16 _totalEntries;
  private BlockEntry[] _entries;

  public BlockDirectory(Byte[] b)
  {
    // The array must hold at least 8 bytes for this header and 8 + 24 * EntryCount bytes in all,
    // e.g. 80 bytes for three entries.
    this._type = BitConverter.ToUInt16(b, 0);            // 0 - 1
    this._numEntries = BitConverter.ToUInt32(b, 2);      // 2 - 5
    this._totalEntries = BitConverter.ToUInt16(b, 6);    // 6 - 7

    // The entry array is sized from the 16-bit count at offset 6, not from the 32-bit value at
    // offset 2.
    this._entries = new BlockEntry[_totalEntries];

    //Entries start at 8
    const int record_size = 24; //byte length of each record
    Int32 offset = 8;
    for (int i = 0; i < _totalEntries; i++)
    {
      this._entries[i] = new BlockEntry(b, offset);
      offset += record_size;
    }
  }

  /// <summary>
  /// Returns the 32-bit value read at offset 2 of the body.
  /// </summary>
  public UInt32 Checksum
  {
    get { return _numEntries; }
  }

  public UInt16 EntryCount
  {
    get { return _totalEntries; }
  }

  public BlockEntry GetEntry(Int32 index)
  {
    return this._entries[index];
  }
}

internal class ResponseDirectory : ResponseBase
{
  private BlockDirectory _directory;

  internal ResponseDirectory(Byte[] response) : base(response)
  {
    // Only the body, BodyLength bytes starting at BodyOffset, is passed on, so BlockDirectory
    // offsets count from the start of the body.
    Byte[] body = new Byte[(int)BodyLength];
    System.Buffer.BlockCopy(response, (int)BodyOffset, body, 0, (int)BodyLength);
    this._directory = new BlockDirectory(body);
  }

  public BlockDirectory Directory
  {
    get { return this._directory; }
  }

  public override int DataLength
  {
    get { return data.Length; }
  }
}

internal class RecordReference
{
  private UInt32 _reference;
  private RoutingEntry _address;
  private UInt32 _length;

  internal RecordReference(UInt32 reference, RoutingEntry address, UInt32 length)
  {
    this._reference = reference;
    this._address = address;
    this._length = length;
  }

  public UInt32 Reference
  {
    get { return this._reference; }
    set { this._reference = value; }
  }

  internal RoutingEntry Address
  {
    get { return this._address; }
    set { this._address = value; }
  }

  public UInt32 Length
  {
    get { return this._length; }
    set { this._length = value; }
  }

  /// <summary>
  /// Record layout: bytes 0-3 hold the reference, byte 4 the kind, then the link bytes, then the
  /// 4-byte length right after them. This fits the 16-byte record only while Link.ByteArrayLength
  /// is at most 7; bytes not written stay zero.
  /// </summary>
  internal Byte[] ToRecordBytes()
  {
    Byte[] bytes = new Byte[16];
    //Pack the reference
    System.Buffer.BlockCopy(BitConverter.GetBytes(this._reference),
      0,
      bytes,
      0,
      4);
    //Pack the kind
    bytes[4] = this._address.Kind;
    //Pack the link
    System.Buffer.BlockCopy(this._address.Link.ToByteArray(),
      0,
      bytes,
      5,
      this._address.Link.ByteArrayLength);
    //Pack the length
    System.Buffer.BlockCopy(BitConverter.GetBytes(this._length),
      0,
      bytes,
      5 + this._address.Link.ByteArrayLength,
      4);

    return bytes;
  }
}

internal class RecordTable
{
  private UInt16 _version = 1;
  private List<RecordReference> _records = new List<RecordReference>();

  internal RecordTable()
  {
  }

  public UInt16 FormatVersion
  {
    get { return _version; }
  }

  public UInt32 RecordCount
  {
    get { return (UInt32)_records.Count; }
  }

  internal void AddRecord(UInt32 reference, RoutingEntry address, UInt32 length)
  {
    _records.Add(new RecordReference(reference, address, length));
  }

  /// <summary>
  /// Appends just like AddRecord; records are written out in the order they were added.
  /// </summary>
  internal void InsertRecord(RecordReference record)
  {
    _records.Add(record);
  }

  /// <summary>
  /// The header is 10 bytes: version at 0, the size of the count field plus records (4 + 16 per
  /// record) at 2, and the record count at 6. With two records that is 36 and 2, and the whole
  /// table is 42 bytes.
  /// </summary>
  internal Byte[] BuildRecordTable()
  {
    Byte[] bytes = new Byte[10 + _records.Count * 16];
    System.Buffer.BlockCopy(BitConverter.GetBytes(_version), 0, bytes, 0, 2);
    System.Buffer.BlockCopy(BitConverter.GetBytes(4u + RecordCount * 16u), 0, bytes, 2, 4);
    System.Buffer.BlockCopy(BitConverter.GetBytes(RecordCount), 0, bytes, 6, 4);

    Int32 Pos = 10;
    foreach (RecordReference record in _records)
    {
      System.Buffer.BlockCopy(record.ToRecordBytes(), 0, bytes, Pos, 16);
      Pos += 16;
    }
    return bytes;
  }
}

internal class DataRecordTable
{
  private UInt16 _version = 1;
  private List<RecordReference> _records = new List<RecordReference>();
  private List<Byte> _data = new List<Byte>();

  internal DataRecordTable()
  {
  }

  public UInt16 Version
  {
    get { return _version; }
  }

  public UInt32 RecordCount
  {
    get { return (UInt32)_records.Count; }
  }

  public UInt32 DataLength
  {
    get { return (UInt32)_data.Count; }
  }

  internal void AddRecord(UInt32 reference, RoutingEntry address, UInt32 length)
  {
    _records.Add(new RecordReference(reference, address, length));
  }

  internal void InsertRecord(RecordReference record)
  {
    _records.Add(record);
  }

  internal void AppendData(Byte[] data)
  {
    foreach (Byte b in data)
    {
      _data.Add(b);
    }
  }

  internal Byte[] BuildTable()
  {
    // An empty record list and empty data are both refused with a NullReferenceException, so
    // callers must add at least one record and one data byte before building.
    if (_records.Count == 0)
    {
      throw new NullReferenceException(ResourceStrings2.Lookup(47962));
    }
    if (_data.Count == 0)
    {
      throw new NullReferenceException(ResourceStrings2.Lookup(47827));
    }

    // Same 10-byte header and records as RecordTable, with the data bytes after the last record:
    // one record and 5 data bytes give 10 + 16 + 5 = 31 bytes, while the size field at offset 2
    // still counts only the records (20).
    Byte[] bytes = new Byte[10 + _records.Count * 16 + _data.Count];
    System.Buffer.BlockCopy(BitConverter.GetBytes(_version), 0, bytes, 0, 2);
    System.Buffer.BlockCopy(BitConverter.GetBytes(4u + RecordCount * 16u), 0, bytes, 2, 4);
    System.Buffer.BlockCopy(BitConverter.GetBytes(RecordCount), 0, bytes, 6, 4);

    Int32 Pos = 10;
    foreach (RecordReference record in _records)
    {
      System.Buffer.BlockCopy(record.ToRecordBytes(), 0, bytes, Pos, 16);
      Pos += 16;
    }
    _data.CopyTo(bytes, Pos);
    return bytes;
  }
}
