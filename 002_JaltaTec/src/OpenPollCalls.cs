/// <summary>
/// Defines the open and poll session calls. Each fixes its call type for NetworkFloatingServiceCall
/// and offers a constructor that builds a new transport and one that reuses a transport the caller
/// supplies.
/// </summary>
internal class OpenSessionCall: NetworkFloatingServiceCall {
	public OpenSessionCall(KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.OpenSession, new FloatingServiceTransport(), keyProtector) {
	}

	public OpenSessionCall(FloatingServiceTransport transport, KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.OpenSession, transport, keyProtector) {
	}
}
	
internal class PollSessionCall: NetworkFloatingServiceCall {
	public PollSessionCall(KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.PollSession, new FloatingServiceTransport(), keyProtector) {
	}

	public PollSessionCall(FloatingServiceTransport transport, KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.PollSession, transport, keyProtector) {
	}
}
