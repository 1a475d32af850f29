using System;
using System.Xml;
using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;

namespace com.garravan.Client.WebService.XmlActivationService
{
	/// <summary>
	/// Provides a client side implementation of the Activate Installation Web Service
	/// </summary>
	public class ActivateInstallation : WebServiceCall
	{
		private int m_nLicenseID;
		private string m_sPassword = string.Empty;
		private string m_sSerialNumber = string.Empty;
		private int m_nProductID;
		private int m_nProdOptionID;

		/// <summary>
		/// Both user codes default to 1000 and are always sent, even if never set.
		/// </summary>
		private int m_nUserCode1 = 1000;
		private int m_nUserCode2 = 1000;

		private int m_nRegistrationKey1;
		private int m_nRegistrationKey2;
		private bool m_bRequireRegistration;

		private string m_sInstallationName = string.Empty;
		private string m_sInstallationID = string.Empty;
		private string m_sProdVersion = string.Empty;

		XmlDocument m_activationData;

		/// <summary>
		/// Initializes a new instance of the ActivateInstallation class with the specified encrpytion key
		/// </summary>
		/// <param name="encryptionKey">The author's encryption key</param>
		public ActivateInstallation( AuthorEncryptionKey encryptionKey ) : base( Resources.sIntWebSvcAction_ActivateInstallation, Resources.sIntWebSvcMode_Secure, new XmlActivationService(), encryptionKey)
		{}

		/// <summary>
		/// Initializes a new instance of the ActivateInstallation class with the specified encrpytion key
		/// </summary>
		/// <param name="client">The XmlActivationService web service that has already been instantiated</param>
		/// <param name="encryptionKey">The author's encryption key</param>
		public ActivateInstallation( XmlActivationService client, AuthorEncryptionKey encryptionKey ) : base( Resources.sIntWebSvcAction_ActivateInstallation, Resources.sIntWebSvcMode_Secure, client, encryptionKey)
		{}

		/// <summary>
		/// The GarraVan generated unique identifier for the license. Either the LicenseID and Password properties, or the SerialNumber and ProductID proprties must be set
		/// </summary>
		public int LicenseID
		{
			get { return m_nLicenseID; }
			set { m_nLicenseID = value; }
		}

		/// <summary>
		/// The password for the license. Either the LicenseID and Password properties, or the SerialNumber and ProductID proprties must be set
		/// </summary>
		public string Password
		{
			get { return m_sPassword; }
			set { m_sPassword = value; }
		}

		/// <summary>
		/// The serial number of the license. Either the LicenseID and Password properties, or the SerialNumber and ProductID proprties must be set
		/// </summary>
		public string SerialNumber
		{
			get { return m_sSerialNumber; }
			set { m_sSerialNumber = value; }
		}

		/// <summary>
		/// The GarraVan generated unique identifier for the product. Either the LicenseID and Password properties, or the SerialNumber and ProductID proprties must be set
		/// </summary>
		public int ProductID
		{
			get { return m_nProductID; }
			set { m_nProductID = value; }
		}

		/// <summary>
		/// The GarraVan generated unique identifier for the product option associated with the license. 
		/// </summary>
		public int ProdOptionID
		{
			get { return m_nProdOptionID; }
			set { m_nProdOptionID = value; }
		}

		/// <summary>
		/// First personalization key value. If you do not plan using the LicensePassport product, just accept the default value of 1000.
		/// </summary>
		public int UserCode1
		{
			get { return m_nUserCode1; }
			set { m_nUserCode1 = value; }
		}

		/// <summary>
		/// Second personalization key value. If you do not plan using the LicensePassport product, just accept the default value of 1000. 
		/// </summary>
		public int UserCode2
		{
			get { return m_nUserCode2; }
			set { m_nUserCode2 = value; }
		}

		/// <summary>
		/// The value of 1 for the Installed Registration Key.
		/// </summary>
		public int RegistrationKey1
		{
			get { return m_nRegistrationKey1; }
			set { m_nRegistrationKey1 = value; }
		}

		/// <summary>
		/// The value of 2 for the Installed Registration Key.
		/// </summary>
		public int RegistrationKey2
		{
			get { return m_nRegistrationKey2; }
			set { m_nRegistrationKey2 = value; }
		}

		/// <summary>
		/// An flag to mark an InstallationID as requiring a follow-up call to the license server to learn the status of the license before using it. The GarraVan License Server may take a few moments to review the license and determine if it should be activated. In the meantime, you can use your program temporarily, but it should check back with the server periodically to learn updated information about the license. 
		/// </summary>
		public bool RequireRegistration
		{
			get { return m_bRequireRegistration; }
			set { m_bRequireRegistration = value; }
		}

		/// <summary>
		/// An optional name to attach to the installation, for future reference and online viewing
		/// </summary>
		public string InstallationName
		{
			get { return m_sInstallationName; }
			set { m_sInstallationName = value; }
		}

		/// <summary>
		/// The identifier of the installation. It is sent with the request when set and updated from the server's response.
		/// </summary>
		public string InstallationID
		{
			get { return m_sInstallationID; }
			set { m_sInstallationID = value; }
		}

		/// <summary>
		/// The user specified version number of the product that is requesting a license
		/// </summary>
		public string ProductVersion
		{
			get { return m_sProdVersion; }
			set { m_sProdVersion = value; }
		}

		/// <summary>
		/// The user specified version number of the product that is requesting a license
		/// </summary>
		public Version ProductVersionNumber
		{
			// Throws if the stored version text is empty or cannot be parsed.
			get { return new Version(m_sProdVersion); }
			set { m_sProdVersion = value.ToString(); }
		}

		/// <summary>
		/// XmlDocument to store additional activation data.
		/// </summary>
		public XmlDocument ActivationData
		{
			get { return m_activationData; }
			set { m_activationData = value; }
		}
		#region WebServiceCall Members
		/// <summary>
		/// Produces the plain text XML request used to invoke the web service
		/// </summary>
		/// <returns>Returns the plain text XML request</returns>
		public override string GeneratePlainTextRequest()
		{
			// Valid parameters?
			if (String.IsNullOrEmpty(m_sSerialNumber))
			{
				// The same identity rule as validation: without a serial number, license ID and
				// password are required; with one, a product ID is.
				if (m_nLicenseID < 1 || String.IsNullOrEmpty(m_sPassword))
				{
					LastError = new LicenseError(9001);
					return "";
				}
			}
			else if (m_nProductID < 1)
			{
				LastError = new LicenseError(9001);
				return "";
			}

			// Create the XML document
			XmlDocument xml = XmlHelper.CreateDocument(XmlConstants.c_sRootNode_ActivationRequestxsd);

			// The author ID comes from the encryption key, so a key must be supplied.
			XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_AuthorID, EncryptionKey.EncryptionKeyID);

			XmlElement xmlLicense = XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_LicenseInfo, "");
			// License ID and password are written unconditionally, so a serial-number request
			// still carries zero and an empty password.
			XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_LicenseID, m_nLicenseID);
			XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_Password, m_sPassword);
			if (!String.IsNullOrEmpty(m_sSerialNumber))
				XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_SerialNumber, m_sSerialNumber);
			// Product and option IDs are skipped only when zero; negative values are still sent.
			if (m_nProductID != 0) 
				XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_ProductID, m_nProductID);
			if (m_nProdOptionID != 0)
				XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_ProdOptionID, m_nProdOptionID);
			
			XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_InstallationMessage1, m_nUserCode1);
			XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_InstallationMessage2, m_nUserCode2);
			
			// The installation mode element appears only when registration is required; otherwise
			// it is left out.
			if (m_bRequireRegistration) XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_InstallationMode, XmlConstants.c_sAttributeValue_RegistrationModeRequire);
			
			if (!String.IsNullOrEmpty(m_sInstallationName)) XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_InstallationName, m_sInstallationName);
			if (!String.IsNullOrEmpty(m_sInstallationID)) XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_InstallationID, m_sInstallationID);

			// UTC time with a literal GMT suffix, for example "3/7/2024 14:05:09 GMT".
			XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_TimeStamp, DateTime.Now.ToUniversalTime().ToString("M/d/yyyy H:mm:ss") + " GMT");

			if (!String.IsNullOrEmpty(m_sProdVersion)) XmlHelper.AddNewElement(ref xml, ref xmlLicense, XmlConstants.c_sNode_ProdVersion, m_sProdVersion);

			// Extra activation data is imported last, under the license info element, after all
			// the fixed fields.
			if (m_activationData != null) XmlHelper.ImportDocument(ref xml, ref xmlLicense, m_activationData);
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
			XmlHelper.GetNodeValue(response, XmlConstants.c_sNode_InstallationID, ref m_sInstallationID);
			XmlHelper.GetNodeValue(response, XmlConstants.c_sNode_InstallationKey1, ref m_nRegistrationKey1);
			XmlHelper.GetNodeValue(response, XmlConstants.c_sNode_InstallationKey2, ref m_nRegistrationKey2);

			return true;
		}
		#endregion
	}
}
