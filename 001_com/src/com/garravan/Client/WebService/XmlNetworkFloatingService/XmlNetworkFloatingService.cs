using System;
using System.Xml;

using com.garravan.Client.Utils;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
	/// <summary>
	/// Access point for the Xml version of the Network Floating License Web Service.
	/// </summary>
	public class XmlNetworkFloatingService : XmlWebService
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public XmlNetworkFloatingService()
		{
			// The service address comes from the embedded resources, so every instance built by
			// this constructor starts at the same endpoint until Url is changed.
			Url = PLUSManaged.Properties.Resources.XmlNetworkFloatingServiceURL;

			// When the URL points at the local file system, default credentials are switched on
			// and the flag is left false, so the choice is treated as not made by the caller; any
			// other URL only marks the setting as explicit and leaves UseDefaultCredentials as it
			// was.
			if (IsLocalFileSystemWebService(this.Url))
			{
				this.UseDefaultCredentials  = true;
				this.m_UseDefaultCredentialsSetExplicitly = false;
			}
			else
				this.m_UseDefaultCredentialsSetExplicitly = true;
		}

		/// <summary>
		/// Invokes the OpenSession.
		/// </summary>
		/// <param name="xml">The XML to be passed to the Web Service call</param>
		/// <returns>A <see cref="System.Xml.XmlNode"/> representing the Web Service return value.</returns>
		public System.Xml.XmlNode OpenSession(System.String xml)
		{
			// Each of these methods sends the caller's XML under its own web method name and
			// either returns the parsed reply or rethrows the error the base call captured; there
			// is no partial result.
			WebServiceCall.WSResponse wsResponse = this.InvokeWebService(xml, "OpenSession");

			if (wsResponse.Success)
			{
				/* Gets the response xml returned from the web service and
				* load that into the DocumentElement node */
				XmlDocument doc = new XmlDocument();
				// With no resolver, DTDs and external entities named in the server reply are not
				// fetched while it is parsed; the same setting is repeated in every method below
				// and should stay there.
				doc.XmlResolver = null;
				// LoadXml throws an XmlException if the successful reply is not well-formed XML,
				// and this is not caught here.
				doc.LoadXml(wsResponse.ResultValue);

				// The whole document is returned, not its DocumentElement, although the return
				// type is XmlNode.
				return doc;
			}
			else
				throw wsResponse.Error;
		}

		/// <summary>
		/// Invokes the PollSession.
		/// </summary>
		/// <param name="xml">The XML to be passed to the Web Service call</param>
		/// <returns>A <see cref="System.Xml.XmlNode"/> representing the Web Service return value.</returns>
		public System.Xml.XmlNode PollSession(System.String xml)
		{
			// Same flow as OpenSession, with the PollSession web method name.
			WebServiceCall.WSResponse wsResponse = this.InvokeWebService(xml, "PollSession");

			if (wsResponse.Success)
			{
				/* Gets the response xml returned from the web service and
				* load that into the DocumentElement node */
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(wsResponse.ResultValue);

				return doc;
			}
			else
				throw wsResponse.Error;
		}

		/// <summary>
		/// Invokes the CloseSession.
		/// </summary>
		/// <param name="xml">The XML to be passed to the Web Service call</param>
		/// <returns>A <see cref="System.Xml.XmlNode"/> representing the Web Service return value.</returns>
		public System.Xml.XmlNode CloseSession(System.String xml)
		{
			// Same flow as OpenSession, with the CloseSession web method name.
			WebServiceCall.WSResponse wsResponse = this.InvokeWebService(xml, "CloseSession");

			if (wsResponse.Success)
			{
				/* Gets the response xml returned from the web service and
				* load that into the DocumentElement node */
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(wsResponse.ResultValue);

				return doc;
			}
			else
				throw wsResponse.Error;
		}

		/// <summary>
		/// Invokes the CheckoutSession.
		/// </summary>
		/// <param name="xml">The XML to be passed to the Web Service call</param>
		/// <returns>A <see cref="System.Xml.XmlNode"/> representing the Web Service return value.</returns>
		public System.Xml.XmlNode CheckoutSession(System.String xml)
		{
			// Same flow as OpenSession, with the CheckoutSession web method name.
			WebServiceCall.WSResponse wsResponse = this.InvokeWebService(xml, "CheckoutSession");

			if (wsResponse.Success)
			{
				/* Gets the response xml returned from the web service and
				* load that into the DocumentElement node */
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(wsResponse.ResultValue);

				return doc;
			}
			else
				throw wsResponse.Error;
		}

		/// <summary>
		/// Invokes the CheckinSession.
		/// </summary>
		/// <param name="xml">The XML to be passed to the Web Service call</param>
		/// <returns>A <see cref="System.Xml.XmlNode"/> representing the Web Service return value.</returns>
		public System.Xml.XmlNode CheckinSession(System.String xml)
		{
			// Same flow as OpenSession, with the CheckinSession web method name.
			WebServiceCall.WSResponse wsResponse = this.InvokeWebService(xml, "CheckinSession");

			if (wsResponse.Success)
			{
				/* Gets the response xml returned from the web service and
				* load that into the DocumentElement node */
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(wsResponse.ResultValue);

				return doc;
			}
			else
				throw wsResponse.Error;
		}
	}
}
