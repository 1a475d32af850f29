using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;
using System;
using System.Xml;

namespace com.garravan.Client.WebService.XmlLicenseService
{
	/// <summary>
	/// Provides a client side implementation of the Validate Registration Web Service
	/// </summary>
	public class ValidateRegistration: WebServiceCall
	{
		private int		m_nLicenseID;
		private string	m_sPassword = string.Empty;
		private string	m_sSerialNumber = string.Empty;
		private int		m_nProductID;

		private int		m_nCustomerID;
		private string	m_sCompany = string.Empty;
		private string	m_sFirstName = string.Empty;
		private string	m_sLastName = string.Empty;
		private string	m_sAddress1 = string.Empty;
		private string	m_sAddress2 = string.Empty;
		private string	m_sCity = string.Empty;
		private string	m_sStateProvince = string.Empty;
		private string	m_sPostalCode = string.Empty;
		private string	m_sCountry = string.Empty;
		private string	m_sEmail = string.Empty;
		private string	m_sPhone = string.Empty;
		private string	m_sFax = string.Empty;
		private string	m_sNotes = string.Empty;
		private string	m_sLicenseeEmail = string.Empty;
		private string	m_sLicenseeName = string.Empty;
		private string	m_sEuropeanUnionVATNumber = string.Empty;
		private int		m_nProdOptionID;

		/// <summary>
		/// Initializes a new instance of the ValidateRegistration class
		/// </summary>
		public ValidateRegistration() : base(Resources.sIntWebSvcAction_ValidateRegistration, Resources.sIntWebSvcMode_Secure, new XmlLicenseService(), null)
		{
			UseEncryption = false;
			UseDigitalSignature = false;
		}

		/// <summary>
		/// Initializes a new instance of the ValidateRegistration class.
		/// </summary>
		/// <param name="client">The client proxy with which to use to execute the web service</param>
		public  ValidateRegistration( XmlLicenseService client ) : base(Resources.sIntWebSvcAction_ValidateRegistration, Resources.sIntWebSvcMode_Secure, client, null )
		{
			UseEncryption = false;
			UseDigitalSignature = false;
		}

		/// <summary>
		/// The GarraVan generated unique identifier for the license
		/// </summary>
		public int LicenseID
		{
			get
			{
				return m_nLicenseID;
			}
			set
			{
				m_nLicenseID = value;
			}
		}

		/// <summary>
		/// The password for the license
		/// </summary>
		public string Password
		{
			get
			{
				return m_sPassword;
			}
			set
			{
				m_sPassword = value;
			}
		}

		/// <summary>
		/// The serial number of the license
		/// </summary>
		public string SerialNumber
		{
			get
			{
				return m_sSerialNumber;
			}
			set
			{
				m_sSerialNumber = value;
			}
		}

		/// <summary>
		/// The GarraVan generated unique identifier for the product
		/// </summary>
		public int ProductID
		{
			get
			{
				return m_nProductID;
			}
			set
			{
				m_nProductID = value;
			}
		}

		/// <summary>
		/// A GarraVan generated unique identifier indicating who the license was issued to
		/// </summary>
		public int CustomerID
		{
			get
			{
				return m_nCustomerID;
			}
		}

		/// <summary>
		/// The company that the license was issued to
		/// </summary>
		public string Company
		{
			get
			{
				return m_sCompany;
			}
		}

		/// <summary>
		/// The first name of the person that the license was issued to
		/// </summary>
		public string FirstName
		{
			get
			{
				return m_sFirstName;
			}
		}

		/// <summary>
		/// The last name of the person that the license was issued to
		/// </summary>
		public string LastName
		{
			get
			{
				return m_sLastName;
			}
		}

		/// <summary>
		/// Part of the user address or other details the license was issued to
		/// </summary>
		public string Address1
		{
			get
			{
				return m_sAddress1;
			}
		}

		/// <summary>
		/// Part of the user address or other details the license was issued to
		/// </summary>
		public string Address2
		{
			get
			{
				return m_sAddress2;
			}
		}

		/// <summary>
		/// The city the license was issued to
		/// </summary>
		public string City
		{
			get
			{
				return m_sCity;
			}
		}

		/// <summary>
		/// The state/province that the license was issued to
		/// </summary>
		public string StateProvince
		{
			get
			{
				return m_sStateProvince;
			}
		}

		/// <summary>
		/// The postal code/zip code that the license was issued to
		/// </summary>
		public string PostalCode
		{
			get
			{
				return m_sPostalCode;
			}
		}

		/// <summary>
		/// The country that the license was issued to
		/// </summary>
		public string Country
		{
			get
			{
				return m_sCountry;
			}
		}

		/// <summary>
		/// The email address that the license was issued to
		/// </summary>
		public string Email
		{
			get
			{
				return m_sEmail;
			}
		}

		/// <summary>
		/// The phone number that the license was issued to
		/// </summary>
		public string Phone
		{
			get
			{
				return m_sPhone;
			}
		}

		/// <summary>
		/// The fax number that the license was issued to
		/// </summary>
		public string Fax
		{
			get
			{
				return m_sFax;
			}
		}

		/// <summary>
		/// The notes that the license was issued to
		/// </summary>
		public string Notes
		{
			get
			{
				return m_sNotes;
			}
		}

		/// <summary>
		/// The email address on file for the license
		/// </summary>
		public string LicenseeEmail
		{
			get
			{
				return m_sLicenseeEmail;
			}
		}

		/// <summary>
		/// The name on file for the license
		/// </summary>
		public string LicenseeName
		{
			get
			{
				return m_sLicenseeName;
			}
		}

		/// <summary>
		/// The EU VAT number for the purchase
		/// </summary>
		public string EuropeanUnionVATNumber
		{
			get
			{
				return m_sEuropeanUnionVATNumber;
			}
		}

		/// <summary>
		/// An internally generated field used when a product has multiple options
		/// </summary>
		public int ProdOptionID
		{
			get
			{
				return m_nProdOptionID;
			}
		}

		#region WebServiceCall Members
		/// <summary>
		/// Gets or sets an indicator specifying whether encryption is supported and enabled
		/// </summary>
		public override bool UseEncryption
		{
			get
			{
				return false;
			}
			set
			{
				base.UseEncryption = false;
			}
		}

		/// <summary>
		/// Gets or sets an indicator specifying whether digital signatures are supported and enabled
		/// </summary>
		public override bool UseDigitalSignature
		{
			get
			{
				return false;
			}
			set
			{
				base.UseDigitalSignature = false;
			}
		}

		/// <summary>
		/// Produces the plain text XML request used to invoke the web service
		/// </summary>
		/// <returns>Returns the plain text XML request</returns>
		public override string GeneratePlainTextRequest()
		{
			// Valid parameters?
			if (String.IsNullOrEmpty(m_sSerialNumber))
			{
				// Without a serial number the license ID and password are both required; with one,
				// a product ID is required instead.
				if (m_nLicenseID < 1 || String.IsNullOrEmpty(m_sPassword))
				{
					LastError = new LicenseError(9001);
					return string.Empty;
				}
			}
			else if (m_nProductID < 1)
			{
				LastError = new LicenseError(9001);
				return string.Empty;
			}

			// Create the XML document
			XmlDocument xml = XmlHelper.CreateDocument(XmlConstants.c_sRootNode_ValidateRequest);		
			// Only non-empty identifiers are written, so the server sees whichever of the two
			// identity pairs was supplied.
			if (m_nLicenseID > 0) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_LicenseID, m_nLicenseID);
			if (!String.IsNullOrEmpty(m_sPassword)) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_Password, m_sPassword);
			if (!String.IsNullOrEmpty(m_sSerialNumber)) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_SerialNumber, m_sSerialNumber);
			if (m_nProductID > 0) XmlHelper.AddNewElement(ref xml, XmlConstants.c_sNode_ProductID, m_nProductID);

			return xml.OuterXml;
		}

		/// <summary>
		/// Processes the response from the web service
		/// </summary>
		/// <param name="response">The response from the web service</param>
		/// <returns>Returns a boolean indicating whether the process was successful</returns>
		public override bool ProcessResponse(ref XmlNode response)
		{
			// A rejected response leaves every customer field at its previous value.
			if (!ValidateWebServiceResponseFormat(response))
			{
				return false;
			}

			// Get the response
			XmlDocument responseXmlDoc = new XmlDocument();
			// The resolver is cleared so the reply cannot pull in external entities.
			responseXmlDoc.XmlResolver = null;
			responseXmlDoc.LoadXml(response.OuterXml);
			WebServiceResponse = responseXmlDoc.DocumentElement;

			// Check results
			int nResultCode = 0;
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ResultCode, ref nResultCode);
			ResultCode = nResultCode;
			// A non-zero result code records error 9102 carrying that code and skips reading the
			// customer data.
			if (nResultCode != 0)
			{
				LastError = new LicenseError(9102, nResultCode, new Exception(Resources.sResult_Prefix + nResultCode.ToString()));
				return false;
			}

			// Get return data
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_CustomerID, ref m_nCustomerID);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Company, ref m_sCompany);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_FirstName, ref m_sFirstName);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_LastName, ref m_sLastName);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Address1, ref m_sAddress1);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Address2, ref m_sAddress2);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_City, ref m_sCity);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_StateProvince, ref m_sStateProvince);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_PostalCode, ref m_sPostalCode);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Country, ref m_sCountry);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Email, ref m_sEmail);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Phone, ref m_sPhone);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Fax, ref m_sFax);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_Notes, ref m_sNotes);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_EuropeanUnionVATNumber, ref m_sEuropeanUnionVATNumber);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_LicenseeEmail, ref m_sLicenseeEmail);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_LicenseeName, ref m_sLicenseeName);
			// Overwrites the caller-supplied product ID with the server's value, so reusing this
			// object sends that ID next time.
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ProductID, ref m_nProductID);
			XmlHelper.GetNodeValue(WebServiceResponse, XmlConstants.c_sNode_ProdOptionID, ref m_nProdOptionID);

			return true;
		}
		#endregion
	}
}
