/*
 * Defines three session call kinds on top of NetworkFloatingServiceCall. Each passes its enum
 * member to the base, which uses it to choose the request layout and uses the member's name (for
 * example "CheckinSession") as the method name. Each class has two constructors: one builds its
 * own FloatingServiceTransport, and the other reuses a transport the caller supplies.
 */
using System.Xml;

internal class CheckinSessionCall: NetworkFloatingServiceCall {
	public CheckinSessionCall(KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.CheckinSession, new FloatingServiceTransport(), keyProtector) {
	}

	public CheckinSessionCall(FloatingServiceTransport transport, KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.CheckinSession, transport, keyProtector) {
	}
}

internal class CheckoutSessionCall: NetworkFloatingServiceCall {
	public CheckoutSessionCall(KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.CheckoutSession, new FloatingServiceTransport(), keyProtector) {
	}

	/// <summary>
	/// Passing a shared transport keeps its ServiceUrl, proxy and credential settings, where the
	/// other constructor starts from the transport's defaults.
	/// </summary>
	public CheckoutSessionCall(FloatingServiceTransport transport, KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.CheckoutSession, transport, keyProtector) {
	}
}

internal class CloseSessionCall: NetworkFloatingServiceCall {
	public CloseSessionCall(KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.CloseSession, new FloatingServiceTransport(), keyProtector) {
	}

	public CloseSessionCall(FloatingServiceTransport transport, KeyProtector keyProtector): base(NetworkFloatingServiceCall.NetworkFloatingServiceCallType.CloseSession, transport, keyProtector) {
	}

	/// <summary>
	/// Returns true for every node, so a close response never fails at the content check.
	/// Processing then goes straight to the inherited ProcessXml.
	/// </summary>
	public override bool ValidateContent(XmlNode node) {
		return true;
	}
}
