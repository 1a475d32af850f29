/// <summary>
/// Builds and sends the check-in session request, using either a new ServiceTransport or one
/// supplied by the caller.
/// </summary>
internal class CheckinCall : FloatingServiceCall
{

    public CheckinCall(KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.CheckinSession, new ServiceTransport(), objContext)
    {
    }

    public CheckinCall(ServiceTransport objTransport, KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.CheckinSession, objTransport, objContext)
    {
    }
}
