/// <summary>
/// Builds and sends the open session request, using either a new ServiceTransport or one supplied
/// by the caller.
/// </summary>
internal class OpenCall : FloatingServiceCall
{

    public OpenCall(KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.OpenSession, new ServiceTransport(), objContext)
    {
    }

    public OpenCall(ServiceTransport objTransport, KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.OpenSession, objTransport, objContext)
    {
    }
}
