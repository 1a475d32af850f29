/// <summary>
/// Base of the readers of a Message Router reply (see RawResponse).
/// </summary>
internal abstract class ReaderBase
{
    protected byte[] _data;

    public ReaderBase()
    {
    }

    public ReaderBase(RawResponse _arrayReturnDataFromAS400)
    {
        _data = _arrayReturnDataFromAS400._data;
    }

    /// <summary>
    /// The whole reply, its four header bytes included.
    /// </summary>
    public byte[] ReturnData
    {
        get { return _data; }
    }

    public byte GeneralStatusCode
    {
        get { return _data[2]; }
    }

    /// <summary>
    /// The first extended status word, 0 when the reply carries none.
    /// </summary>
    public ushort ExtendedStatusCode
    {
        get { return _data[3] > 0 ? System.BitConverter.ToUInt16(_data, 4) : (ushort)0; }
    }

    public bool IsSendAnsweredPositive
    {
        get { return GeneralStatusCode == 0x00; }
    }

    /// <summary>
    /// An error that carries an extended status.
    /// </summary>
    public bool IsSendAnsweredNegative
    {
        get { return GeneralStatusCode != 0x00 && _data[3] > 0; }
    }

    /// <summary>
    /// Status 0x06: the reply holds part of the data and more is to come.
    /// </summary>
    public bool IsMoreData
    {
        get { return GeneralStatusCode == 0x06; }
    }
}
