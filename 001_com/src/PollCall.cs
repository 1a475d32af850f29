/// <summary>
/// Builds and sends the poll session request, using either a new ServiceTransport or one supplied
/// by the caller.
/// </summary>
internal class PollCall : FloatingServiceCall
{

    public PollCall(KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.PollSession, new ServiceTransport(), objContext)
    {
    }

    public PollCall(ServiceTransport objTransport, KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.PollSession, objTransport, objContext)
    {
    }
}
