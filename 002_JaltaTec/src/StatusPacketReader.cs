/// <summary>
/// Reader for a status response
/// </summary>
internal class StatusPacketReader : ReaderBase
{
    #region constructors

    /// <summary>
    /// Only the base reader handles the response data.
    /// </summary>
    public StatusPacketReader(RawResponse _arrayReturnDataFromAS400) : base(_arrayReturnDataFromAS400)
    {

    }

    #endregion
}
