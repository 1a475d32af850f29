/// <summary>
/// Reader for a raw response
/// </summary>
internal class AuthPacketReader : ReaderBase
{

    #region constructors

    public AuthPacketReader()
    {

    }

    /// <summary>
    /// Only the base reader handles the response data.
    /// </summary>
    public AuthPacketReader(RawResponse _arrayReturnDataFromAS400) : base(_arrayReturnDataFromAS400)
    {
    }

    #endregion
}
