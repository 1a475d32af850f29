using System;
using System.Xml;
using com.garravan.Client.Utils;

namespace com.garravan.Client.WebService.XmlLicenseFileService
{
	/// <summary>
	/// Provides a client side implementation of the Get License File Web Service
	/// </summary>
	public class GetLicenseFile : WebServiceCall
	{
		private string m_sInstallationID = "";
		private string m_sProductVersion = "";
		private string m_sLicenseFileContents = "";

		/// <summary>
		/// Initializes a new instance of the GetLicenseFile class with the specified encrpytion key
		/// </summary>
		/// <param name="encryptionKey">The author's encryption key</param>
		public GetLicenseFile(AuthorEncryptionKey encryptionKey)
			: base(Resources.sIntWebSvcAction_GetLicenceFile, Resources.sIntWebSvcMode_Secure, new XmlLicenseFileService(), encryptionKey)
		{ }

		/// <summary>
		/// Initializes a new instance of the GetLicenseFile class with the specified encrpytion key
		/// </summary>
		/// <param name="client">The XmlLicenseFileService web service that has already been instantiated</param>
		/// <param name="encryptionKey">The author's encryption key</param>
		public GetLicenseFile(XmlLicenseFileService client, AuthorEncryptionKey encryptionKey)
			: base(Resources.sIntWebSvcAction_GetLicenceFile, Resources.sIntWebSvcMode_Secure, client, encryptionKey)
		{ }

		/// <summary>
		/// The InstallationID of the installation to get a license for
		/// </summary>
		public string InstallationID
		{
			get { return m_sInstallationID; }
			set { m_sInstallationID = value; }
		}

		/// <summary>
		/// Contains the contents of the license file returned by the service. This property will be empty unless the ResultCode equals 0
		/// </summary>
		public string LicenseFileContents
		{
			get { return m_sLicenseFileContents; }
			set { m_sLicenseFileContents = value; }
		}

		/// <summary>
		/// The user specified version number of the product requesting a license file
		/// </summary>
		public string ProductVersion
		{
			get { return m_sProductVersion; }
			set { m_sProductVersion = value; }
		}

		/// <summary>
		/// The user specified version number of the product requesting a license file
		/// </summary>
		public Version ProductVersionNumber
		{
			// Throws if the version text is empty or not a valid version string such as "1.2.3".
			get { return new Version(m_sProductVersion); }
			// Throws on a null value; only the text form is stored.
			set { m_sProductVersion = value.ToString(); }
		}

		#region WebServiceCall Members
		/// <summary>
		/// Produces the plain text XML request used to invoke the web service
		/// </summary>
		/// <returns>Returns the plain text XML request</returns>
		public override string GeneratePlainTextRequest()
		{
			// Valid parameters?
			if (String.IsNullOrEmpty(m_sInstallationID))
			{
				// Error 9009 marks a missing installation ID; an empty string is returned in place
				// of a request.
				LastError = new Licensing.LicenseError(9009);
				return "";
			}

			// Create the XML document
			XmlDocument xml = XmlHelper.CreateDocument(XmlConstants.c_sRootNode_GetLicenseFileRequest);

			// The author ID comes from the encryption key, so this call needs a non-null key.
			XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_AuthorID, EncryptionKey.EncryptionKeyID);

			XmlElement xmlInstallation = XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_InstallationInfo, "");
			XmlHelper.AddNewElement(ref xml, ref xmlInstallation, XmlConstants.c_sNode_InstallationID, m_sInstallationID);
			// The product version is optional and omitted when empty.
			if (!String.IsNullOrEmpty(m_sProductVersion))
				XmlHelper.AddNewElement(ref xml, ref xmlInstallation, XmlConstants.c_sNode_ProdVersion, m_sProductVersion);
			// The timestamp is UTC with a fixed "M/d/yyyy H:mm:ss" pattern and a literal GMT
			// suffix, for example "3/7/2024 14:05:09 GMT"; the current culture's date separator
			// still applies.
			XmlHelper.AddNewElement(ref xml, ref xmlInstallation, XmlConstants.c_sNode_TimeStamp, DateTime.Now.ToUniversalTime().ToString("M/d/yyyy H:mm:ss") + " GMT");
			return xml.OuterXml;
		}

		/// <summary>
		/// Processes the response from the web service
		/// </summary>
		/// <param name="response">The response from the web service</param>
		/// <returns>Returns a boolean indicating whether the process was successful</returns>
		public override bool ProcessResponse(ref XmlNode response)
		{
			// Base class parses the standard response data, and validates that the server has processed the request without any errors
			if (!base.ProcessResponse(ref response))
				return false;

			// Get the response
			XmlHelper.GetNodeValue(response, XmlConstants.c_sNode_LicenseFile, ref m_sLicenseFileContents);

			// The file contents change only after the base class has accepted the response.
			return true;
		}
		#endregion
	}
}
