/// <summary>
/// Builds and sends the checkout session request, using either a new ServiceTransport or one
/// supplied by the caller.
/// </summary>
internal class CheckoutCall : FloatingServiceCall
{

    public CheckoutCall(KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.CheckoutSession, new ServiceTransport(), objContext)
    {
    }

    public CheckoutCall(ServiceTransport objTransport, KeyStoreSession objContext) : base(NetworkFloatingServiceCallType.CheckoutSession, objTransport, objContext)
    {
    }
}
