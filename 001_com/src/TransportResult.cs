/// <summary>
/// Carries the outcome of one PostRequest: a success flag, the exception on failure, and the reply
/// text. On success Failure is null. A failure during proxy setup has null text, and a failure
/// during sending or reading has an empty string. ServiceTransport reads Succeeded first, then
/// either ResponseText or Failure.
/// </summary>
internal class TransportResult
{
    private bool m_bSucceeded;
    private System.Exception m_objFailure;
    private string m_strResponseText;

    internal TransportResult(bool bSucceeded, System.Exception objFailure, string strResponseText)
    {
        Succeeded = bSucceeded;
        Failure = objFailure;
        ResponseText = strResponseText;
    }
    /// <summary>Property Succeeded (System.Boolean) </summary>

    public bool Succeeded
    {
        get
        {
            return m_bSucceeded;
        }

        set
        {
            m_bSucceeded = value;
        }
    }
    /// <summary>Property Failure (System.Exception) </summary>

    public System.Exception Failure
    {
        get
        {
            return m_objFailure;
        }

        set
        {
            m_objFailure = value;
        }
    }
    /// <summary>Property ResponseText (System.String) </summary>

    public string ResponseText
    {
        get
        {
            return m_strResponseText;
        }

        set
        {
            m_strResponseText = value;
        }
    }
}
