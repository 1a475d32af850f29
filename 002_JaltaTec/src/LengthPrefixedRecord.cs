using System;

/// <summary>
/// Record whose payload is preceded by its length
/// </summary>
internal class LengthPrefixedRecord : StringRecord
{

    #region constructors

    /// <summary>
    /// Read a raw structure and, when its status is zero, its payload
    /// </summary>
    /// <param name="_array_containing_structure"></param>
    /// <param name="_start_of_structure"></param>
    public LengthPrefixedRecord(byte[] _array_containing_structure, int _start_of_structure) : base(_array_containing_structure, _start_of_structure)
    {
        if (this.statusCode == 0x00)
        {
            // The layout is kind (2), status (2), length (2), then the payload bytes.
            int _payload_start = _start_of_structure + 6;
            // The check accepts a start equal to the array length; if fewer than two bytes follow
            // the status, reading the length throws ArgumentException.
            if (_payload_start <= _array_containing_structure.Length)
            {
                ushort _length = (BitConverter.ToUInt16(_array_containing_structure, _start_of_structure + 4));
                // A length past the end is cut short: length 10 with 4 bytes left copies 4.
                int _count = Math.Min((int)_length, _array_containing_structure.Length - _payload_start);
                rawData = new byte[_count];
                Buffer.BlockCopy(_array_containing_structure, _payload_start, rawData, 0, _count);
            }
            else
            {
                rawData = Array.Empty<byte>();
            }
        }
    }
    #endregion

    #region public override string methods

    /// <summary>
    /// Write the payload as ASCII text
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        if (this.statusCode == 0x0)
        {
            return System.Text.Encoding.ASCII.GetString(this.rawData, 0, this.rawData.Length);
        }
        return "";
    }

    #endregion

    #region private void method(s)

    private int GetStructureLength()
    {
        // Counts 4 header bytes plus the payload; the two length bytes are not counted.
        return this.rawData == null ? 4 : 4 + this.rawData.Length;
    }

    #endregion

}
