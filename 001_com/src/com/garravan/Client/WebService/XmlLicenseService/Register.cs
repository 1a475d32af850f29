using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using com.garravan.Client.Utils;
using com.garravan.Client.Licensing;

namespace com.garravan.Client.WebService.XmlLicenseService
{
	/// <summary>
	/// Web Service Call representing the Register WS.
	/// </summary>
	public class Register: WebServiceCall
	{
		#region Private Variables

		/// <summary>
		/// Request fields default to empty or 0, and GeneratePlainTextRequest treats those values
		/// as "not set", leaving their elements out.
		/// </summary>
		private System.Int32 m_LicenseID = 0;
		private System.String m_Password = string.Empty;
		private System.String m_SerialNumber = string.Empty;
		private System.Int32 m_ProductID = 0;
		private System.String m_Company = string.Empty;
		private System.String m_FirstName = string.Empty;
		private System.String m_LastName = string.Empty;
		private System.String m_Address1 = string.Empty;
		private System.String m_Address2 = string.Empty;
		private System.String m_City = string.Empty;
		private System.String m_StateProvince = string.Empty;
		private System.String m_PostalCode = string.Empty;
		private System.String m_Country = string.Empty;
		private System.String m_Email = string.Empty;
		private System.String m_Phone = string.Empty;
		private System.String m_Fax = string.Empty;
		private System.String m_Notes = string.Empty;
		private System.String m_LicenseeEmail = string.Empty;
		private System.String m_LicenseeName = string.Empty;
		private System.String m_EuropeanUnionVATNumber = string.Empty;
		private System.String m_NewPassword = string.Empty;
		/// <summary>
		/// Filled only from a successful response; it is 0 before that or when the reply has no
		/// customer ID node.
		/// </summary>
		private System.Int32 m_CustomerID = 0;

		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Register() : base(WebServiceCall.REGISTER_METHOD_NAME, WebServiceCall.REGISTER_FILE_NAME, new XmlLicenseService(), null)
		{
			// Register is always sent unencrypted and unsigned; the overrides below force both
			// flags to false whatever is assigned.
			this.UseEncryption		= false;
			this.UseDigitalSignature = false;
		}

		/// <summary>
		/// Override of the Default Constructor to use an instantiated client.
		/// </summary>
		/// <param name="client">The instantiated client.</param>
		public Register(XmlLicenseService client) : base(WebServiceCall.REGISTER_METHOD_NAME, WebServiceCall.REGISTER_FILE_NAME, client, null)
		{
			this.UseEncryption		= false;
			this.UseDigitalSignature = false;
		}

		/// <summary>
		/// Internal Constructor.
		/// </summary>
		/// <param name="methodName">The name of the web method to find the service.</param>
		/// <param name="fileName">The name of the file to find the service.</param>
		/// <param name="client">The instantiated client.</param>
		/// <param name="encryptionKey">the Instantiated AuthorEncryptionKey Class</param>
		internal Register(string methodName, string fileName, XmlLicenseService client, AuthorEncryptionKey encryptionKey) : base(methodName, fileName, client, encryptionKey)
		{
			// Even when the caller passes a method name, file name and key, encryption and signing
			// stay off because the overrides ignore any true value.
			this.UseEncryption		= false;
			this.UseDigitalSignature = false;
		}

		#endregion

		#region Web Service Call Overrides

		/// <summary>
		/// Override to Guarantee Encryption is not Used.
		/// </summary>
		public override bool UseEncryption
		{
			// The getter returns a constant false and the setter stores false, so this cannot be
			// switched on, including by classes built through the internal constructor.
			get { return false; }
			set {base.UseEncryption = false;}
		}

		/// <summary>
		/// Forced off in the same way as UseEncryption.
		/// </summary>
		public override bool UseDigitalSignature
		{
			get { return false; }
			set {base.UseDigitalSignature = false;}
		}

		#endregion

		#region Web Service Overrides

		/// <summary>
		/// Override to Build the Unencrypted Register Request.
		/// </summary>
		/// <returns>The Register XML, or an empty string if a required property is missing.</returns>
		public override System.String GeneratePlainTextRequest()
		{
			// Validate Required Properties
			if (string.IsNullOrEmpty(this.SerialNumber))
			{
				// Without a serial number, both a LicenseID greater than 0 and a non-empty
				// Password are needed; either one alone gives this error and an empty request.
				if (this.LicenseID < 1 || string.IsNullOrEmpty(this.Password)) // Either the Serial Number is required, or LicenseID and Password
				{
					this.LastError = new LicenseError(LicenseAPIError.LICENSE_ID_AND_PASSWORD_OR_SERIAL_NUMBER_PROPERTIES_REQUIRED);
					return string.Empty;
				}
			}
			else if (this.ProductID < 1)
			{
				// The caller has to detect the empty return value and read LastError to know why
				// nothing can be sent.
				this.LastError = new LicenseError(LicenseAPIError.PRODUCT_ID_PROPERTY_REQUIRED);
				return string.Empty;
			}
			
			// Create Xml Document
			XmlDocument doc = XmlHelper.CreateDocument(XmlLicenseService.REGISTER_ROOT_NODE_NAME);
		
			// Add Data
			if (this.LicenseID > 0) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_LICENSE_ID, this.LicenseID);
			// Every field is added only when it is set, so a serial-number registration can also
			// carry LicenseID and Password if the caller supplied them.
			if (!string.IsNullOrEmpty(this.Password)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_PASSWORD, this.Password);
			if (!string.IsNullOrEmpty(this.SerialNumber)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_SERIAL_NUMBER, this.SerialNumber);
			if (this.ProductID > 0) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_PRODUCT_ID, this.ProductID);
			if (!string.IsNullOrEmpty(this.Company)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_COMPANY, this.Company);
			if (!string.IsNullOrEmpty(this.FirstName)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_FIRST_NAME, this.FirstName);
			if (!string.IsNullOrEmpty(this.LastName)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_LAST_NAME, this.LastName);
			if (!string.IsNullOrEmpty(this.Address1)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_ADDRESS_1, this.Address1);
			if (!string.IsNullOrEmpty(this.Address2)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_ADDRESS_2, this.Address2);
			if (!string.IsNullOrEmpty(this.City)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_CITY, this.City);
			if (!string.IsNullOrEmpty(this.StateProvince)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_STATE_PROVINCE, this.StateProvince);
			if (!string.IsNullOrEmpty(this.PostalCode)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_POSTAL_CODE, this.PostalCode);
			if (!string.IsNullOrEmpty(this.Country)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_COUNTRY, this.Country);
			if (!string.IsNullOrEmpty(this.Phone)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_PHONE, this.Phone);
			if (!string.IsNullOrEmpty(this.Fax)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_FAX, this.Fax);
			if (!string.IsNullOrEmpty(this.Email)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_EMAIL, this.Email);
			if (!string.IsNullOrEmpty(this.Notes)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_NOTES, this.Notes);
			if (!string.IsNullOrEmpty(this.LicenseeEmail)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_LICENSEE_EMAIL, this.LicenseeEmail);
			if (!string.IsNullOrEmpty(this.LicenseeName)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_LICENSEE_NAME, this.LicenseeName);
			if (!string.IsNullOrEmpty(this.EuropeanUnionVATNumber)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_EUROPEAN_UNION_VAT_NUMBER, this.EuropeanUnionVATNumber);
			// NewPassword is only sent on; this class does not check it against Password.
			if (!string.IsNullOrEmpty(this.NewPassword)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_NEW_PASSWORD, this.NewPassword);
			
			// Output XML
			return doc.OuterXml;
		}

		/// <summary>
		/// Processes the Web Service Response.
		/// </summary>
		/// <param name="response">The Xml returned from the Web Service.</param>
		/// <returns>True if the response is processed successfully, else False.</returns>
		public override bool ProcessResponse(ref XmlNode response)
		{
			// Validate Xml Response Returned from WS if XMl FOrmat
			if (!this.ValidateWebServiceResponseFormat(response))
				return false;

			/* Gets the response xml returned from the web service and
			* load that into the WebServiceResponse node */
			XmlDocument doc = new XmlDocument();
			// The reply is reparsed into a separate document with no resolver before any node is
			// read.
			doc.XmlResolver = null;
			doc.LoadXml(response.OuterXml);
			this.WebServiceResponse = doc.DocumentElement;

			// Process the Result Code
			int resultValue = 0;
			// A missing result code reads as 0 and is treated as success.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_RESULT_CODE, ref resultValue);
			this.ResultCode = resultValue;
			// On a non-zero code, CustomerID is not read and keeps its previous value, and the
			// code is reported through ResultCode and LastError.
			if (resultValue != (int)WebServiceError.NO_ERROR)
			{
				// Get Error Description
				this.LastError = new LicenseError(LicenseAPIError.SOLO_SERVER_ERROR, resultValue, new Exception("SOLO Server Error Code: " + resultValue.ToString()));

				// Stop Processing & Return False
				return false;
			}

			// Get the Customer ID
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_CUSTOMER_ID, ref this.m_CustomerID);
			
			// Return
			return true;
		}

		#endregion

		#region Properties

		#region Request Properties

		/// <summary>
		/// Conditionally Required
		/// Valid Values: an integer greater than 0
		/// The License ID of a purchaser of the Program if the SerialNumber is not supplied.
		/// If LicenseID is passed, then Password is also required, else an error will be returned.
		/// </summary>
		public int LicenseID
		{
			// Only needed when SerialNumber is empty, and then only together with a non-empty
			// Password.
			get { return this.m_LicenseID; }
			set { this.m_LicenseID = value; }
		}

		/// <summary>
		/// Conditionally Required
		/// The Password of a purchaser of the Program if the SerialNumber is not supplied.
		/// If Password is passed, then LicenseID is also required, else an error will be returned.
		/// </summary>
		public string Password
		{
			get { return this.m_Password; }
			set { this.m_Password = value; }
		}

	    /// <summary>
		/// Conditionally Required
		/// The Serial Number to be registered if the LicenseID and Password are not provided
		/// </summary>
		public string SerialNumber
		{
			// An empty or null value selects the LicenseID and Password path; any other value
			// requires ProductID to be greater than 0.
			get { return this.m_SerialNumber; }
			set { this.m_SerialNumber = value; }
		}
		
		/// <summary>
		/// Conditionally Required
		/// Valid Values: an integer greater than 0
		/// The ProductID to be used for the Serial Number.  This property is required when the
		/// registration is based on the SerialNumber.
		/// </summary>
		public int ProductID
		{
			// Sent whenever it is greater than 0, including on the LicenseID and Password path
			// where it is not required.
			get { return this.m_ProductID; }
			set { this.m_ProductID = value; }
		}

		/// <summary>
		/// Optional
		/// The Company value.
		/// </summary>
		public string Company
		{
			get { return this.m_Company; }
			set { this.m_Company = value; }
		}

		/// <summary>
		/// Optional
		/// The First Name value.
		/// </summary>	
		public string FirstName
		{
			get { return this.m_FirstName; }
			set { this.m_FirstName = value; }
		}

		/// <summary>
		/// Optional
		/// The Last Name value.
		/// </summary>
		public string LastName
		{
			get { return this.m_LastName; }
			set { this.m_LastName = value; }
		}

		/// <summary>
		/// Optional
		/// The First Address Line value.
		/// </summary>
		public string Address1
		{
			get { return this.m_Address1; }
			set { this.m_Address1 = value; }
		}

		/// <summary>
		/// Optional
		/// The Second Address Line value.
		/// </summary>
		public string Address2
		{
			get { return this.m_Address2; }
			set { this.m_Address2 = value; }
		}

		/// <summary>
		/// Optional
		/// The City value.
		/// </summary>
		public string City
		{
			get { return this.m_City; }
			set { this.m_City = value; }
		}

		/// <summary>
		/// Optional
		/// The State or Province value.
		/// </summary>
		public string StateProvince
		{
			get { return this.m_StateProvince; }
			set { this.m_StateProvince = value; }
		}

		/// <summary>
		/// Optional
		/// The Postal Code value.
		/// </summary>
		public string PostalCode
		{
			get { return this.m_PostalCode; }
			set { this.m_PostalCode = value; }
		}

		/// <summary>
		/// Optional
		/// The Country value.
		/// </summary>
		public string Country
		{
			get { return this.m_Country; }
			set { this.m_Country = value; }
		}

		/// <summary>
		/// Optional
		/// The E-mail value.
		/// </summary>
		public string Email
		{
			get { return this.m_Email; }
			set { this.m_Email = value; }
		}

		/// <summary>
		/// Optional
		/// The Phone value.
		/// </summary>
		public string Phone
		{
			get { return this.m_Phone; }
			set { this.m_Phone = value; }
		}

		/// <summary>
		/// Optional
		/// The Fax value.
		/// </summary>
		public string Fax
		{
			get { return this.m_Fax; }
			set { this.m_Fax = value; }
		}

		/// <summary>
		/// Optional
		/// A Note to the System.
		/// </summary>
		public string Notes
		{
			get { return this.m_Notes; }
			set { this.m_Notes = value; }
		}

		/// <summary>
		/// Optional
		/// The email address of the Licensee.  This is used when the email address of the Licensee is
		/// different from the email of the purchaser.
		/// </summary>
		public string LicenseeEmail
		{
			get { return this.m_LicenseeEmail; }
			set { this.m_LicenseeEmail = value; }
		}

		/// <summary>
		/// Optional
		/// The Name of the Licensee.  This is used whent he name of the Licensee is
		/// different from the name of the purchaser.
		/// </summary>
		public string LicenseeName
		{
			get { return this.m_LicenseeName; }
			set { this.m_LicenseeName = value; }
		}

		/// <summary>
		/// Optional
		/// The European Union VAT Number to be used for any transactions
		/// </summary>
		public string EuropeanUnionVATNumber
		{
			get { return this.m_EuropeanUnionVATNumber; }
			set { this.m_EuropeanUnionVATNumber = value; }
		}


		/// <summary>
		/// Optional
		/// A new password to be assigned to the license
		/// </summary>
		public string NewPassword
		{
			// Sent only when it is not null or empty; an empty value never clears a password.
			get { return this.m_NewPassword; }
			set { this.m_NewPassword = value; }
		}

		#endregion



		#region Response Properties

		public int CustomerID
		{
			// Valid only after ProcessResponse has returned true.
			get {return this.m_CustomerID;}
		}

		#endregion

		#endregion
	}
}
