namespace com.garravan.Client.WebService.XmlLicenseService
{
	/// <summary>
	/// A client side implementation of the GarraVan XML License
	/// </summary>
	public class XmlLicenseService: XmlWebService
	{
		/// <summary>
		/// Initializes a new instance of the XmlLicenseService class.
		/// </summary>
		public XmlLicenseService()
		{
			// Credentials depend on where the endpoint lives: a local file-system address uses
			// default credentials, any other leaves them to the caller.
			Url = PLUSManaged.Properties.Resources.sIntWebSvcLoc_LicenseService;
			if (IsLocalFileSystemWebService(Url))
			{
				UseDefaultCredentials = true;
				// Marked as not explicit so a later explicit choice by the caller can still take
				// precedence.
				m_UseDefaultCredentialsSetExplicitly = false;
			}
			else
			{
				m_UseDefaultCredentialsSetExplicitly = true;
			}
		}

		/// <summary>
		/// Executes the Check For Updates web service
		/// </summary>
		/// <param name="xml">The complete RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode UpdateCheck(string xml)
		{
			// The request string is passed through unchanged; the Secure variant below differs
			// only in the action name.
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_UpdateCheck);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				// Resolver cleared so the server's text cannot trigger DTD or external entity
				// loads.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			// On failure the stored service error is thrown instead of returning null, so callers
			// always get a document or an exception.
			throw response.webSvcError;
		}
		
		/// <summary>
		/// Executes the Check For Updates web service
		/// </summary>
		/// <param name="xml">The secure xml envelope containing the RSA encrypted and digitally signed XML request</param>
		/// <returns>The secure xml envelope containing the encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode UpdateCheckS(string xml)
		{
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_UpdateCheckSecure);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}
		
		/// <summary>
		/// Executes the Info Check web service
		/// </summary>
		/// <param name="xml">The complete RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode InfoCheck(System.Xml.XmlNode xml)
		{
			// Only the node's inner XML is sent, so the outer wrapper element is dropped from the
			// request.
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml.InnerXml, Resources.sIntWebSvcAction_InfoCheck);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Info Check web service
		/// </summary>
		/// <param name="xml">The secure xml envelope containing the RSA encrypted and digitally signed XML request</param>
		/// <returns>The secure xml envelope containing the encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode InfoCheckS(string xml)
		{
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_InfoCheckSecure);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Validate Registration web service
		/// </summary>
		/// <param name="xml">The complete RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode ValidateRegistration(System.Xml.XmlNode xml)
		{
			// InnerXml strips the wrapper node; the caller's node must therefore wrap the real
			// request.
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml.InnerXml, Resources.sIntWebSvcAction_ValidateRegistration);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Validate Registration web service
		/// </summary>
		/// <param name="xml">The secure xml envelope containing the RSA encrypted and digitally signed XML request</param>
		/// <returns>The secure xml envelope containing the encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode ValidateRegistrationS(string xml)
		{
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_ValidateRegistrationSecure);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Register License web service
		/// </summary>
		/// <param name="xml">The complete RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode Register(System.Xml.XmlNode xml)
		{
			// As with the other node-based calls, only the inner XML of the argument is sent.
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml.InnerXml, Resources.sIntWebSvcAction_Register);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Register License web service
		/// </summary>
		/// <param name="xml">The secure xml envelope containing the RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode RegisterS(string xml)
		{
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_RegisterSecure);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Update Registration web service
		/// </summary>
		/// <param name="xml">The complete RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode UpdateRegistration(System.Xml.XmlNode xml)
		{
			// Only the inner XML of the argument is sent; the outer wrapper never reaches the
			// server.
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml.InnerXml, Resources.sIntWebSvcAction_UpdateRegistration);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}

		/// <summary>
		/// Executes the Update Registration web service
		/// </summary>
		/// <param name="xml">The secure xml envelope containing the RSA encrypted and digitally signed XML request</param>
		/// <returns>The encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode UpdateRegistrationS(string xml)
		{
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_UpdateRegistrationSecure);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}
	}
}
