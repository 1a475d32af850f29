using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reads a list of entries from a response
/// </summary>
internal class EntryListReader : ReaderBase
{
    #region data members

    ArrayList _oOleData = new ArrayList();

    #endregion

    #region constructors

    public EntryListReader()
    {
    }

    public EntryListReader(RawResponse _arrayReturnDataFromAS400, Dictionary<ushort, BlockRecord> _lgtTypes) : base(_arrayReturnDataFromAS400)
    {
        // The first four bytes of the data are skipped before the first entry.
        int _index = 0; _index += 4;

        // Parsing never reads past the shorter of the stated length and the real buffer.
        int _totalLen = System.Math.Min(_arrayReturnDataFromAS400._length, _data.Length);
        // each entry has a fixed header of 22 bytes before its text
        while (_index + 22 <= _totalLen)
        {
            FileRecord _structData = new FileRecord();

            _structData.index = System.BitConverter.ToUInt16(_data, _index);
            _index += 2;

            _structData.reserved = System.BitConverter.ToUInt16(_data, _index);
            _index += 2;

            byte _u1 = _data[_index];
            _index += 1;

            byte _u2 = _data[_index];
            // The two flag bytes form a little-endian value; its low byte selects the type entry.
            _structData.flags = (ushort)((_u2 << 8) | _u1);
            _index += 1;

            ushort _logType = (ushort)(_structData.flags & 0xFF);
            BlockRecord _lc;
            // An unknown type leaves IsActive at its default.
            _lgtTypes.TryGetValue(_logType, out _lc);
            if (_lc != null)
            {
                _structData.IsActive = _lc.IsLongForm;
            }

            _structData.attributes = System.BitConverter.ToUInt16(_data, _index);
            _index += 2;

            uint _u2Int = System.BitConverter.ToUInt32(_data, _index);
            _index += 4;

            uint _u1Int = System.BitConverter.ToUInt32(_data, _index);
            _index += 4;

            uint _u0Int = System.BitConverter.ToUInt32(_data, _index);
            _index += 4;

            // The number of non-zero fields sets the meaning: with all three, the last is size;
            // with two, the middle is size; with one, the first is size. When all are zero, size,
            // offset and position keep their defaults.
            if (_u0Int != 0x00)
            {
                _structData.size = _u0Int;
                _structData.offset = _u1Int;
                _structData.position = _u2Int;
            }
            else if (_u1Int != 0x00)
            {
                _structData.size = _u1Int;
                _structData.offset = _u2Int;
                _structData.position = 0x00;
            }
            else if (_u2Int != 0x00)
            {
                _structData.size = _u2Int;
                _structData.offset = 0x00;
                _structData.position = 0x00;
            }

            ushort _u0Short = System.BitConverter.ToUInt16(_data, _index);
            _index += 2;

            // A name longer than the bytes left ends parsing, and this entry is dropped.
            if (_u0Short > _totalLen - _index)
            {
                break;
            }

            byte[] _b = new byte[_u0Short];
            System.Buffer.BlockCopy(_data, _index, _b, 0, _u0Short);

            _structData.text = System.Text.Encoding.ASCII.GetString(_b, 0, _u0Short);
            _index += _u0Short;

            _oOleData.Add(_structData);
        }
    }

    #endregion

    #region public properties (or getter/setter pairs)

    public FileRecord[] Entries
    {
        get
        {
            // Returns a new array each time, so callers cannot change the stored list.
            FileRecord[] _oReturnValue = new FileRecord[_oOleData.Count];
            _oOleData.CopyTo(_oReturnValue);
            return _oReturnValue;
        }
    }

    #endregion

}
