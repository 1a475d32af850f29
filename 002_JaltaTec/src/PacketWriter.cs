using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Builder for the byte path of a request
/// </summary>
internal class PacketWriter
{

    /// <summary>
    /// Bytes are appended in call order and never removed, so the order of Add calls is the order
    /// on the wire.
    /// </summary>
    List<byte> _array_content = new List<byte>();
    #region constructors

    internal PacketWriter()
    {

    }

    /// <summary>
    /// Create an array that starts with 0x01, 0x00 and the two given bytes
    /// </summary>
    /// <param name="_append_port"></param>
    /// <param name="_Port_1"></param>
    /// <param name="_Port_2"></param>
    /// <remarks></remarks>
    internal PacketWriter(bool _append_port, byte _Port_1, byte _Port_2)
    {
        // The fixed four-byte prefix makes this path two 16-bit words long; the flag argument is
        // not read.
        _array_content.Add(0x01);
        _array_content.Add(0x00);
        _array_content.Add(_Port_1);
        _array_content.Add(_Port_2);
    }

    #endregion

    #region public methods

    /// <summary>
    /// Add an string to the array
    /// </summary>
    /// <param name="_Str"></param>
    public void AddString(string _Str)
    {
        // 0x91 marks a string segment, and the byte after it holds its length, patched once the
        // bytes are known.
        _array_content.Add(0x91);
        int _length_index = _array_content.Count;
        _array_content.Add(0x00);

        // Non-ASCII characters become '?' under ASCIIEncoding, so the length counts bytes written,
        // not input characters.
        System.Text.ASCIIEncoding _ascii_encoding = new ASCIIEncoding();

        byte[] _bytes = _ascii_encoding.GetBytes(_Str);
        _array_content.AddRange(_bytes);

        // is the length of the string an odd number of characters?
        if ((_bytes.Length & 1) == 1)
        {
            // Pads odd lengths so the path stays a whole number of 16-bit words; "abc" gives 91 03
            // 61 62 63 00.
            _array_content.Add(0x00);
        }

        // write the length of the string behind its 0x91 marker
        _array_content[_length_index] = Convert.ToByte(_bytes.Length);
    }

    /// <summary>
    /// Add a byte to the end of this array
    /// </summary>
    /// <param name="_value"></param>
    public void AddTypedByte(byte _value)
    {
        try
        {
            // 0x20 is followed by a one-byte value, keeping the segment two bytes long.
            _array_content.Add(0x20);
            _array_content.Add(_value);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }

    /// <summary>
    /// Add a short to the end of this array
    /// </summary>
    /// <param name="_value"></param>
    public void AddTypedShort(short _value)
    {
        try
        {
            // 0x21 is followed by a pad byte and the value, four bytes in all.
            _array_content.Add(0x21);
            _array_content.Add(0x00);
            // BitConverter follows machine byte order, which is little-endian on the usual .NET
            // hosts.
            byte[] _v = BitConverter.GetBytes(_value);
            _array_content.AddRange(_v);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }

    /// <summary>
    /// Add an int to the end of this array
    /// </summary>
    /// <param name="_value"></param>
    public void AddTypedInt(int _value)
    {
        try
        {
            // 0x22 is followed by a pad byte and a four-byte value, six bytes in all.
            _array_content.Add(0x22);
            _array_content.Add(0x00);
            byte[] _v = BitConverter.GetBytes(_value);
            _array_content.AddRange(_v);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }


    /// <summary>
    /// Add a byte to the end of this array
    /// 0x24
    /// </summary>
    /// <param name="_value"></param>
    public void AddAltByte(byte _value)
    {
        try
        {
            // 0x24 is followed by a one-byte value, two bytes in all.
            _array_content.Add(0x24);
            _array_content.Add(_value);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }

    /// <summary>
    /// Add a ushort to the end of this array
    /// </summary>
    /// <param name="_value"></param>
    public void AddTypedUShort(ushort _value)
    {
        try
        {
            // 0x25 is followed by a pad byte and a two-byte value, four bytes in all.
            _array_content.Add(0x25);
            _array_content.Add(0x00);
            byte[] _v = BitConverter.GetBytes(_value);
            _array_content.AddRange(_v);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }

    /// <summary>
    /// Add a byte to the end of this array
    /// </summary>
    /// <param name="_value"></param>
    public void AddStatusByte(byte _value)
    {
        try
        {
            // 0x30 is followed by a one-byte value, two bytes in all.
            _array_content.Add(0x30);
            _array_content.Add(_value);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }

    /// <summary>
    /// Add a ushort to the end of this array
    /// </summary>
    /// <param name="_value"></param>
    public void AddStatusUShort(ushort _value)
    {
        try
        {
            // 0x31 is followed by a pad byte and a two-byte value, four bytes in all.
            _array_content.Add(0x31);
            _array_content.Add(0x00);
            byte[] _v = BitConverter.GetBytes(_value);
            _array_content.AddRange(_v);
        }
        catch
        {
            throw new ArgumentOutOfRangeException("_value", _value, "Illegal value");
        }
    }

    /// <summary>
    /// Copy this entire array to a given destination array
    /// </summary>
    /// <param name="_t"></param>
    /// <param name="_index"></param>
    public void CopyTo(byte[] _t, int _index)
    {
        // Throws if the destination lacks ByteCount bytes from _index onward.
        _array_content.CopyTo(0, _t, _index, _array_content.Count);
    }

    #endregion

    #region public properties (or getter/setter pairs)

    /// <summary>
    /// Get the total length of this array
    /// </summary>
    public int ByteCount
    {
        get
        {
            return _array_content.Count;
        }
    }

    /// <summary>
    /// Get a realized copy of this array's contents
    /// </summary>
    /// <returns></returns>
    public byte[] ToArray()
    {
        return _array_content.ToArray();
    }

    #endregion

}
