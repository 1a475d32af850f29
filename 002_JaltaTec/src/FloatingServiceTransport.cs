/*
 * Supplies the HTTP transport for floating session calls. The constructor loads the service URL
 * from resources and, when it points at a local high-port host, turns on the machine's default
 * credentials. Each Post method posts the request XML under its own action through PostXmlRequest.
 * On success it parses the reply into a resolver-free XmlDocument; on failure it rethrows the
 * stored error, so callers see exceptions rather than an OperationResult.
 */
using System.Xml;

internal class FloatingServiceTransport: HttpTransportBase {
	public FloatingServiceTransport() {
		ServiceUrl = PLUSManaged.Properties.Resources.LocalizedText4;

		// The order matters: the UseDefaultCredentials setter also marks the URL as overridden, so
		// the flag is reset to false after it. Swapping the two lines would leave a local URL
		// flagged as overridden.
		if (IsLocalServiceUrl(ServiceUrl)) {
			UseDefaultCredentials = true;
		    serviceUrlOverridden = false;
		} else {
			serviceUrlOverridden = true;
		}
	}

	public XmlNode PostOpenXml(string xml) {
		OperationResult result = PostXmlRequest(xml, Strings.GetString(1646));
		if (result.Succeeded) {
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			// A reply that is not well-formed XML throws from LoadXml and reaches the caller like
			// a transport error.
			document.LoadXml(result.Message);
			return document;
		} else {
			throw result.Error;
		}
	}

	public XmlNode PostPollXml(string xml) {
		OperationResult result = PostXmlRequest(xml, Strings.GetString(1634));
		if (result.Succeeded) {
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(result.Message);
			return document;
		} else {
			throw result.Error;
		}
	}

	public XmlNode PostCloseXml(string xml) {
		OperationResult result = PostXmlRequest(xml, Strings.GetString(1654));
		if (result.Succeeded) {
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(result.Message);
			return document;
		} else {
			throw result.Error;
		}
	}

	public XmlNode PostCheckinXml(string xml) {
		OperationResult result = PostXmlRequest(xml, Strings.GetString(1925));
		if (result.Succeeded) {
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(result.Message);
			return document;
		} else {
			throw result.Error;
		}
	}

	public XmlNode PostCheckoutXml(string xml) {
		OperationResult result = PostXmlRequest(xml, Strings.GetString(1941));
		if (result.Succeeded) {
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(result.Message);
			return document;
		} else {
			throw result.Error;
		}
	}
}
