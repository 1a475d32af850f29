/// <summary>
/// Close-session request, built the same way as the other session calls but with its own reply
/// check.
/// </summary>
internal class CloseCall : FloatingServiceCall
{

    public CloseCall(KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.CloseSession, new ServiceTransport(), objContext)
    {
    }

    public CloseCall(ServiceTransport objTransport, KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.CloseSession, objTransport, objContext)
    {
    }

    /// <summary>
    /// Always returns true. A close reply with no node at the path the base ValidateResponseNode
    /// looks up, or with empty text there, is therefore not rejected with 9026 and still goes on to
    /// the result-code and checksum checks.
    /// </summary>
    public override bool ValidateResponseNode(System.Xml.XmlNode xmlResult)
    {
        return true;
    }
}
