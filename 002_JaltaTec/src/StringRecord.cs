using System;

/// <summary>
/// Record with a kind, a status and an ASCII payload
/// </summary>
internal class StringRecord
{

    #region protected data member(s)

    protected ushort kindCode = 0x00;

    protected ushort statusCode = 0x00;

    /// <summary>
    /// Stays empty unless a derived class reads the payload.
    /// </summary>
    protected byte[] rawData = Array.Empty<byte>();
    #endregion

    #region constructors

    /// <summary>
    /// Read the kind and the status of a raw structure
    /// </summary>
    /// <param name="_array_containing_structure"></param>
    /// <param name="_start_of_structure"></param>
    public StringRecord(byte[] _array_containing_structure, int _start_of_structure)
    {
        // Kind and status are two little-endian ushorts; the base reads no payload.
        this.kindCode = BitConverter.ToUInt16(_array_containing_structure, _start_of_structure);
        this.statusCode = BitConverter.ToUInt16(_array_containing_structure, _start_of_structure + 2);
    }

    #endregion

    #region public properties (or getter/setter pairs)

    public ushort Kind
    {
        get
        {
            return this.kindCode;
        }
    }

    public ushort Status
    {
        get
        {
            return this.statusCode;
        }
    }

    public byte[] Payload
    {
        get
        {
            // Payload is returned only when the status is zero, as a copy; on this class, with no
            // payload read, it is empty.
            if (this.statusCode == 0x00)
            {
                return (byte[])this.rawData.Clone();
            }
            return null;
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
        // A non-zero status gives an empty string rather than text.
        if (this.statusCode == 0x0)
        {
            return System.Text.Encoding.ASCII.GetString(this.rawData, 0, this.rawData.Length);
        }
        return "";
    }

    #endregion

}
