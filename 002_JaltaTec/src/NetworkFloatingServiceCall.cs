/*
 * Acts as the shared base for the five floating session calls, which differ only in the call type
 * they pass in. GetRawXml checks the inputs that type needs and builds an envelope holding the
 * method name, the context key name and a body. The body carries a UTC timestamp, then either the
 * session number and access key for an open, or the session token with optional amount and
 * reference. ProcessXml keeps a copy of the raw response before handing off to the base, so
 * ResponseDocument and ResponseResult can be read afterwards. Inputs must be set before GetRawXml,
 * and ResponseResult is only meaningful after ProcessXml.
 */
using System;
using System.Xml;

internal abstract class NetworkFloatingServiceCall: XmlRequestBase {
	public enum NetworkFloatingServiceCallType {
		OpenSession = 0,
		PollSession,
		CloseSession,
		CheckinSession,
		CheckoutSession
	}

	/// <summary>
	/// The PollSession default is always replaced by the constructor's argument.
	/// </summary>
	private NetworkFloatingServiceCallType callType = NetworkFloatingServiceCallType.PollSession;

	private int sessionNumber;
	public int SessionNumber {
		get {
			return sessionNumber;
		}
		set {
			sessionNumber = value;
		}
	}

	private string accessKey = "";
	public string AccessKey {
		get {
			return accessKey;
		}
		set {
			accessKey = value;
		}
	}

	private string sessionToken = "";
	public string SessionToken {
		get {
			return sessionToken;
		}
		set {
			sessionToken = value;
		}
	}

	private string extraData = string.Empty;
	public string ExtraData {
		get {
			return extraData;
		}
		set {
			extraData = value;
		}
	}

	private decimal amount;
	public decimal Amount {
		get {
			return amount;
		}
		set {
			amount = value;
		}
	}

	private string reference = "";
	public string Reference {
		get {
			return reference;
		}
		set {
			reference = value;
		}
	}

	private XmlDocument requestDocument;
	public XmlDocument RequestDocument {
		get {
			return requestDocument;
		}
		set {
			requestDocument = value;
		}
	}

	private bool includeReference;
	public bool IncludeReference {
		get {
			return includeReference;
		}
		set {
			includeReference = value;
		}
	}

	private XmlDocument responseDocument;
	public XmlDocument ResponseDocument {
		get {
			return responseDocument;
		}
	}

	/// <summary>
	/// Builds a new LicenseData on each access from the stored response. Before ProcessXml runs, it
	/// receives a null document.
	/// </summary>
	public LicenseData ResponseResult {
		get {
			return new LicenseData(Context, ResponseDocument, UseEncryption, true);
		}
	}

	public NetworkFloatingServiceCall(NetworkFloatingServiceCallType type, FloatingServiceTransport transport, KeyProtector keyProtector): base(Strings.GetString(1707), type.ToString(), transport, keyProtector) {
		callType = type;
	}

	public override string GetRawXml() {
		// && binds tighter than ||, so an open needs a non-zero SessionNumber and a non-empty
		// AccessKey, while every other type needs only SessionToken. For example, an open with
		// SessionNumber 5 and AccessKey "" fails, as does a poll with an empty token whatever its
		// number.
		if (callType != NetworkFloatingServiceCallType.OpenSession && string.IsNullOrEmpty(SessionToken) || callType == NetworkFloatingServiceCallType.OpenSession && (SessionNumber == 0 || string.IsNullOrEmpty(AccessKey))) {
            LastError = new ServiceException(9001);
			return "";
		}

		try {
			XmlDocument document = XmlHelper.CreateDocument(Strings.GetString(1741));
			XmlHelper.AddElement(ref document, Strings.GetString(1759), MethodName);
			XmlHelper.AddElement(ref document, Strings.GetString(1773), Context.KeyName);

			XmlElement body = document.CreateElement(Strings.GetString(1789));
			document.DocumentElement.AppendChild(body);

			DateTime timestamp = DateTime.Now;
			// The timestamp is converted to UTC before formatting, and a fixed suffix is appended
			// to the formatted text.
			timestamp = timestamp.ToUniversalTime();

			XmlHelper.AddChildElement(ref document, ref body, Strings.GetString(1777), timestamp.ToString(Strings.GetString(1542)) + Strings.GetString(1536));

			if (callType == NetworkFloatingServiceCallType.OpenSession) {
				XmlHelper.AddIntChild(ref document, ref body, Strings.GetString(1538), SessionNumber);
				XmlHelper.AddChildElement(ref document, ref body, Strings.GetString(1556), AccessKey);
				if (!string.IsNullOrEmpty(ExtraData)) XmlHelper.AddChildElement(ref document, ref body, Strings.GetString(1583), ExtraData);
			} else {
				XmlHelper.AddChildElement(ref document, ref body, Strings.GetString(1570), SessionToken);
				if (NetworkFloatingServiceCallType.CheckoutSession == callType) XmlHelper.AddDecimalChild(ref document, ref body, Strings.GetString(1588), Amount);
				// Checkout and poll always write the reference element, even when empty. Checkin
				// writes it only when IncludeReference is true and the reference is non-empty.
				// Close never writes it, and only checkout adds Amount.
				if (NetworkFloatingServiceCallType.CheckoutSession == callType || NetworkFloatingServiceCallType.PollSession == callType || NetworkFloatingServiceCallType.CloseSession != callType && !string.IsNullOrEmpty(reference) && includeReference) XmlHelper.AddChildElement(ref document, ref body, Strings.GetString(1630), reference);
			}

			// An optional caller-supplied document is nested inside the body after the fixed
			// fields.
			if (RequestDocument != null) XmlHelper.AppendDocumentTo(ref document, ref body, RequestDocument);

			return document.InnerXml;
		} catch (Exception ex) {
            // Any exception while building is folded into a 9001 error with the cause attached,
            // and the empty string signals failure as in the validation branch.
            LastError = new ServiceException(9001, ex);
			return "";
		}
	}

	public override bool ProcessXml(ref XmlNode node) {
		// The copy is taken before base processing, so ResponseDocument is set even when the base
		// later rejects the response.
		responseDocument = new XmlDocument();
		responseDocument.XmlResolver = null;
		responseDocument.LoadXml(node.OuterXml);

		return base.ProcessXml(ref node);
	}
}
