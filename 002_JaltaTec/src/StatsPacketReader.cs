/// <summary>
/// Reader for a statistics response
/// </summary>
internal class StatsPacketReader : ReaderBase
{
    #region constructors

    /// <summary>
    /// Only the base reader handles the response data.
    /// </summary>
    public StatsPacketReader(RawResponse _arrayReturnDataFromAS400) : base(_arrayReturnDataFromAS400)
    {

    }
    #endregion
}
