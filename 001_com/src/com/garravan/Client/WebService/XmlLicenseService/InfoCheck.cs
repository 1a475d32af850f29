/*
 * Builds an unencrypted, unsigned info-check request from a license ID, an optional password and
 * an optional product ID, and turns the service's reply into a set of read-only license, contact
 * and user-defined values. GeneratePlainTextRequest reads the three request properties and returns
 * XML, or an empty string with LastError set when LicenseID is below 1. ProcessResponse copies the
 * reply into WebServiceResponse and records its result code. On a no-error code it fills every
 * response field through ref reads into the private fields. The product ID field is shared by both
 * directions, so a processed reply can change the value the next request sends.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using com.garravan.Client.Utils;
using com.garravan.Client.Licensing;

namespace com.garravan.Client.WebService.XmlLicenseService
{
	/// <summary>
	/// Web Service Call representing the Info Check WS.
	/// </summary>
	public class InfoCheck: WebServiceCall
	{
		#region Private Variables

		/// <summary>
		/// Starts at 0, which fails the "below 1" check in GeneratePlainTextRequest, so no request
		/// XML can be built until a positive ID is assigned.
		/// </summary>
		private System.Int32 m_LicenseID = 0;
		private System.String m_Password = string.Empty;
		/// <summary>
		/// Used both as request input and as response output: ProcessResponse passes it by ref to
		/// GetNodeValue, so a successful reply can replace the caller's value, and a later request
		/// from the same instance sends whatever the reply left here.
		/// </summary>
		private System.Int32 m_ProductID = 0;
		private System.String m_ProductName = string.Empty;
		private System.String m_LatestVersion = string.Empty;
		private System.Int32 m_ProdOptionID = 0;
		private System.String m_OptionName = string.Empty;
		private System.Int32 m_TCFixedValue = 0;
		/// <summary>
		/// Starts at DateTime.MinValue, which is what EnteredDate returns until a response has been
		/// processed.
		/// </summary>
		private System.DateTime m_EnteredDate = DateTime.MinValue;
		/// <summary>
		/// Stays Unknown until ProcessResponse parses a status string from a response that passed
		/// the result-code check.
		/// </summary>
		private SOLOServerLicenseStatus m_LicenseStatus = SOLOServerLicenseStatus.Unknown;
		private System.Int32 m_Quantity = 0;
		private System.Int32 m_ReplacedBy = 0;
		private System.Int32 m_RemainingActivations = 0;
		private System.Int32 m_RemainingDeactivations = 0;
		private System.DateTime m_DownloadExpiration = DateTime.MinValue;
		private System.String m_LicenseeEmail = string.Empty;
		private System.String m_LicenseeName = string.Empty;
		private System.String m_LicenseUpdate = string.Empty;
		private System.String m_CurrentVersion = string.Empty;
		private System.Int32 m_InvoiceNo = 0;
		private System.Boolean m_IsTestLicense = false;
		private System.Int32 m_LicenseCounter = 0;
		private System.Int32 m_CustomerID = 0;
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
		/// <summary>
		/// The user-defined fields below have no setters; ProcessResponse is the only code that
		/// writes them, so they hold their defaults (empty, 0 or DateTime.MinValue) until a
		/// successful reply is processed.
		/// </summary>
		private System.String m_UDefChar1 = string.Empty;
		private System.String m_UDefChar2 = string.Empty;
		private System.String m_UDefChar3 = string.Empty;
		private System.String m_UDefChar4 = string.Empty;
		private System.String m_UDefChar5 = string.Empty;
		private System.String m_UDefChar6 = string.Empty;
		private System.String m_UDefChar7 = string.Empty;
		private System.String m_UDefChar8 = string.Empty;
		private System.String m_UDefChar9 = string.Empty;
		private System.String m_UDefChar10 = string.Empty;
		private System.Int32 m_UDefNum1 = 0;
		private System.Int32 m_UDefNum2 = 0;
		private System.Int32 m_UDefNum3 = 0;
		private System.Int32 m_UDefNum4 = 0;
		private System.Int32 m_UDefNum5 = 0;
		private System.Decimal m_UDefFloat1 = 0;
		private System.Decimal m_UDefFloat2 = 0;
		private System.Decimal m_UDefFloat3 = 0;
		private System.Decimal m_UDefFloat4 = 0;
		private System.Decimal m_UDefFloat5 = 0;
		private System.DateTime m_UDefDate1 = DateTime.MinValue;
		private System.DateTime m_UDefDate2 = DateTime.MinValue;
		private System.DateTime m_UDefDate3 = DateTime.MinValue;
		private System.DateTime m_UDefDate4 = DateTime.MinValue;
		private System.DateTime m_UDefDate5 = DateTime.MinValue;

		#endregion Private Variables

		#region Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public InfoCheck() : base(WebServiceCall.INFO_CHECK_METHOD_NAME, WebServiceCall.INFO_CHECK_FILE_NAME, new XmlLicenseService(), null)
		{
			// The overridden setter writes false to the base whatever value is assigned, so these
			// two lines force the base-class flags to false as well as the getters.
			this.UseEncryption		= false;
			this.UseDigitalSignature = false;
		}

		/// <summary>
		/// Override of the Default Constructor to use an instantiated client.
		/// </summary>
		/// <param name="client">The instantiated client.</param>
		public InfoCheck(XmlLicenseService client) : base(WebServiceCall.INFO_CHECK_METHOD_NAME, WebServiceCall.INFO_CHECK_FILE_NAME, client, null)
		{
			// Same forcing as the default constructor, so a caller-supplied client cannot bring
			// encryption or signing back on through this class.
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
			// The getter ignores the base value and the setter discards its argument; for example,
			// assigning true and then reading gives false.
			get { return false; }
			set {base.UseEncryption = false;}
		}

		/// <summary>
		/// Same pattern as UseEncryption: reads are always false, and any assignment stores false
		/// in the base.
		/// </summary>
		public override bool UseDigitalSignature
		{
			get { return false; }
			set {base.UseDigitalSignature = false;}
		}

		#endregion

		#region Web Service Overrides

		/// <summary>
		/// Override to Build the Unencrypted Info Check Request.
		/// </summary>
		/// <returns>The InfoCheck XML, or an empty string if a required property is missing.</returns>
		public override System.String GeneratePlainTextRequest()
		{
			// Validate Required Properties
			if (this.LicenseID < 1)
			{
				// A LicenseID of 0 or any negative value stops the build here, so callers must
				// treat an empty return as failure and read LastError for the reason.
				this.LastError = new LicenseError(LicenseAPIError.LICENSE_ID_PROPERTY_REQUIRED);
				return string.Empty;
			}

			// Create Xml Document
			XmlDocument doc = XmlHelper.CreateDocument(XmlLicenseService.INFO_CHECK_ROOT_NODE_NAME);
		
			// Add Data
			XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_LICENSE_ID, this.LicenseID);
			// Null and empty passwords are treated alike and produce no password element; for
			// example, Password = "" yields XML with only the license ID and perhaps a product ID.
			if (!string.IsNullOrEmpty(this.Password)) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_PASSWORD, this.Password);
			// The product ID element is sent only for values above 0, so the default of 0 leaves
			// it out.
			if (this.ProductID > 0) XmlHelper.AddNewElement(ref doc, WebServiceCall.WS_XML_PARM_PRODUCT_ID, this.ProductID);
			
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
			// Clearing the resolver stops the document from fetching external DTDs or entities
			// while it loads the reply.
			doc.XmlResolver = null;
			// Loading from the OuterXml string parses a fresh copy, so WebServiceResponse does not
			// share nodes with the caller's response object.
			doc.LoadXml(response.OuterXml);
			// The reply is stored before the result code is checked, so it stays available on
			// WebServiceResponse even when the call fails below.
			this.WebServiceResponse = doc.DocumentElement;

			// Process the Result Code
			int resultValue = 0;
			// ResultCode is recorded before the comparison, so callers can read the server's code
			// on both the success and the failure path.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_RESULT_CODE, ref resultValue);
			this.ResultCode = resultValue;
			// Any code other than NO_ERROR returns false before a single response field is read,
			// so all of them keep the values they held before, either the defaults or the results
			// of an earlier successful call.
			if (resultValue != (int)WebServiceError.NO_ERROR)
			{
				// Get Error Description
				this.LastError = new LicenseError(LicenseAPIError.SOLO_SERVER_ERROR, resultValue, new Exception("SOLO Server Error Code: " + resultValue.ToString()));

				// Stop Processing & Return False
				return false;
			}

			// Process the License Status
			string sLicenseStatus = string.Empty;
			// The status arrives as text and ParseSOLOServerStatus maps it onto the enum used by
			// LicenseStatus.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LICENSE_STATUS, ref sLicenseStatus);
			this.m_LicenseStatus = WebServiceCall.ParseSOLOServerStatus(sLicenseStatus);

			// Get the Product ID
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_PRODUCT_ID, ref this.m_ProductID);

			// Get the Product Name
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_PRODUCT_NAME, ref this.m_ProductName);

			// Get the Latest Version
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LATEST_VERSION,	ref this.m_LatestVersion);

			// Get the Product Options ID
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_PROD_OPTION_ID,	ref this.m_ProdOptionID);

			// Get the Option Name
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_OPTION_NAME, ref this.m_OptionName);

			// Get the TC Fixed Value
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_TC_FIXED_VALUE, ref this.m_TCFixedValue);

			// Get the Entered Date
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_ENTERED_DATE, ref this.m_EnteredDate);

			// Get the Quantity
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_QUANTITY, ref this.m_Quantity);

			// Get the Replaced By
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_REPLACED_BY, ref this.m_ReplacedBy);

			// Get the Remaining Activations
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_REMAINING_ACTIVATIONS, ref this.m_RemainingActivations);

			// Get the Remaining Deactivations
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_REMAINING_DEACTIVATIONS, ref this.m_RemainingDeactivations);

			// Get the Download Expiration
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_DOWNLOAD_EXPIRATION, ref this.m_DownloadExpiration);

			// Get the Licensee Email
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LICENSEE_EMAIL, ref this.m_LicenseeEmail);

			// Get the Licensee Name
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LICENSEE_NAME, ref this.m_LicenseeName);

			// Get the License Update
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LICENSE_UPDATE, ref this.m_LicenseUpdate);

			// Get the Current Version
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_CURRENT_VERSION, ref this.m_CurrentVersion);

			// Get the Invoice Number
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_INVOICE_NO, ref this.m_InvoiceNo);

			// Customer ID
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_CUSTOMER_ID, ref this.m_CustomerID);

			// Is Test License
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_IS_TEST_LICENSE, ref this.m_IsTestLicense);

			// License Counter
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LICENSE_COUNTER, ref this.m_LicenseCounter);

			// License Information Fields
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_COMPANY, ref this.m_Company);
			// The contact fields are read straight into their backing fields by ref, one
			// GetNodeValue call per field, each with its own node name.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_FIRST_NAME, ref this.m_FirstName);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_LAST_NAME, ref this.m_LastName);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_ADDRESS_1, ref this.m_Address1);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_ADDRESS_2, ref this.m_Address2);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_CITY, ref this.m_City);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_STATE_PROVINCE, ref this.m_StateProvince);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_POSTAL_CODE, ref this.m_PostalCode);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_COUNTRY, ref this.m_Country);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_EMAIL, ref this.m_Email);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_PHONE, ref this.m_Phone);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_FAX, ref this.m_Fax);

			// User Defined Fields
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR1, ref this.m_UDefChar1);
			// The character user-defined fields use the string overload of GetNodeValue, chosen by
			// the type of the ref field.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR2, ref this.m_UDefChar2);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR3, ref this.m_UDefChar3);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR4, ref this.m_UDefChar4);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR5, ref this.m_UDefChar5);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR6, ref this.m_UDefChar6);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR7, ref this.m_UDefChar7);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR8, ref this.m_UDefChar8);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR9, ref this.m_UDefChar9);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_CHAR10, ref this.m_UDefChar10);
			// The numeric user-defined fields go through the Int32 overload, because their backing
			// fields are Int32.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_NUM1, ref this.m_UDefNum1);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_NUM2, ref this.m_UDefNum2);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_NUM3, ref this.m_UDefNum3);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_NUM4, ref this.m_UDefNum4);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_NUM5, ref this.m_UDefNum5);
			// These go through the Decimal overload, matching the System.Decimal backing fields,
			// even though the names say Float.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_FLOAT1, ref this.m_UDefFloat1);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_FLOAT2, ref this.m_UDefFloat2);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_FLOAT3, ref this.m_UDefFloat3);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_FLOAT4, ref this.m_UDefFloat4);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_FLOAT5, ref this.m_UDefFloat5);
			// The date user-defined fields use the DateTime overload; a reply that does not change
			// them leaves DateTime.MinValue from the field initializers.
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_DATE1, ref this.m_UDefDate1);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_DATE2, ref this.m_UDefDate2);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_DATE3, ref this.m_UDefDate3);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_DATE4, ref this.m_UDefDate4);
			XmlHelper.GetNodeValue(this.WebServiceResponse, WebServiceCall.WS_XML_RESP_UDEF_DATE5, ref this.m_UDefDate5);
			
			// Return
			return true;
		}

		#endregion

		#region Properties

		#region Request Properties

		/// <summary>
		/// Required
		/// Valid Values: an integer greater than 0
		/// The License ID of a purchaser of the Program.
		/// </summary>
		public int LicenseID
		{
			// The setter accepts any integer; the "greater than 0" rule is enforced only when
			// GeneratePlainTextRequest runs.
			get { return this.m_LicenseID; }
			set { this.m_LicenseID = value; }
		}

		/// <summary>
		/// Optional
		/// The Password of a purchaser of the Program.
		/// </summary>
		public string Password
		{
			// Null is accepted; GeneratePlainTextRequest checks with IsNullOrEmpty, so null and ""
			// both omit the password.
			get { return this.m_Password; }
			set { this.m_Password = value; }
		}

		/// <summary>
		/// Optional
		/// Valid Values: an integer greater than 0
		/// The ProductID this request is being made for.
		/// </summary>
		public int ProductID
		{
			// Reading this after ProcessResponse may return the server's product ID rather than
			// the value assigned here, since both share m_ProductID.
			get { return this.m_ProductID; }
			set { this.m_ProductID = value; }
		}

		#endregion


		#region Response Properties

		/// <summary>
		/// The response properties from here on are read-only and return whatever ProcessResponse
		/// last stored, or the field initializer before that.
		/// </summary>
		public string ProductName
		{
			get { return this.m_ProductName; }
		}

		/// <summary>
		/// Returns SOLOServerLicenseStatus.Unknown until a no-error reply has been parsed.
		/// </summary>
		public WebServiceCall.SOLOServerLicenseStatus LicenseStatus
		{
			get { return this.m_LicenseStatus; }
		}

		public int ReplacedBy
		{
			get { return this.m_ReplacedBy; }
		}

		public string LatestVersion
		{
			get { return this.m_LatestVersion; }
		}

		public int InvoiceNo
		{
			get { return this.m_InvoiceNo; }
		}

		public string CurrentVersion
		{
			get { return this.m_CurrentVersion; }
		}

		public string LicenseeEmail
		{
			get { return this.m_LicenseeEmail; }
		}

		public string LicenseeName
		{
			get { return this.m_LicenseeName; }
		}

		public string LicenseUpdate
		{
			get { return this.m_LicenseUpdate; }
		}

		/// <summary>
		/// DateTime.MinValue here can mean that no successful reply has been processed yet.
		/// </summary>
		public DateTime DownloadExpiration
		{
			get { return this.m_DownloadExpiration; }
		}

		public int RemainingActivations
		{
			get { return this.m_RemainingActivations; }
		}

		public int RemainingDeactivations
		{
			get { return this.m_RemainingDeactivations; }
		}

		public int Quantity
		{
			get { return this.m_Quantity; }
		}

		/// <summary>
		/// Shares the DateTime.MinValue default with the other date fields, so callers cannot tell
		/// "not yet read" from a returned minimum date.
		/// </summary>
		public System.DateTime EnteredDate
		{
			get { return this.m_EnteredDate; }
		}

		public int TCFixedValue
		{
			get { return this.m_TCFixedValue; }
		}

		public string OptionName
		{
			get { return this.m_OptionName; }
		}

		public int ProdOptionID
		{
			get { return this.m_ProdOptionID; }
		}

		public int CustomerID
		{
			get {return this.m_CustomerID;}
		}

		/// <summary>
		/// Defaults to false before any reply, so false alone does not show that a reply was
		/// processed.
		/// </summary>
		public bool IsTestLicense
		{
			get {return m_IsTestLicense;}
		}

		public int LicenseCounter
		{
			get	{return this.m_LicenseCounter;}
		}

		public string Company
		{
			get {return this.m_Company;}
		}

		public string FirstName
		{
			get {return this.m_FirstName;}
		}

		public string LastName
		{
			get {return this.m_LastName;}
		}

		public string Address1
		{
			get {return this.m_Address1;}
		}

		public string Address2
		{
			get {return this.m_Address2;}
		}

		public string City
		{
			get {return this.m_City;}
		}

		public string StateProvince
		{
			get {return this.m_StateProvince;}
		}

		public string PostalCode
		{
			get {return this.m_PostalCode;}
		}

		public string Country
		{
			get {return this.m_Country;}
		}

		public string Email
		{
			get {return this.m_Email;}
		}

		public string Phone
		{
			get {return this.m_Phone;}
		}

		public string Fax
		{
			get {return this.m_Fax;}
		}

		/// <summary>
		/// Empty until a successful reply is processed; later failed calls do not clear it.
		/// </summary>
		public string UDefChar1
		{
			get {return this.m_UDefChar1;}
		}

		public string UDefChar2
		{
			get {return this.m_UDefChar2;}
		}

		public string UDefChar3
		{
			get {return this.m_UDefChar3;}
		}

		public string UDefChar4
		{
			get {return this.m_UDefChar4;}
		}

		public string UDefChar5
		{
			get {return this.m_UDefChar5;}
		}

		public string UDefChar6
		{
			get {return this.m_UDefChar6;}
		}

		public string UDefChar7
		{
			get {return this.m_UDefChar7;}
		}

		public string UDefChar8
		{
			get {return this.m_UDefChar8;}
		}

		public string UDefChar9
		{
			get {return this.m_UDefChar9;}
		}

		public string UDefChar10
		{
			get {return this.m_UDefChar10;}
		}

		/// <summary>
		/// Returns 0 by default, the same value the Int32 initializer gives every numeric
		/// user-defined field.
		/// </summary>
		public int UDefNum1
		{
			get {return this.m_UDefNum1;}
		}

		public int UDefNum2
		{
			get {return this.m_UDefNum2;}
		}

		public int UDefNum3
		{
			get {return this.m_UDefNum3;}
		}

		public int UDefNum4
		{
			get {return this.m_UDefNum4;}
		}

		public int UDefNum5
		{
			get {return this.m_UDefNum5;}
		}

		/// <summary>
		/// Typed Decimal, so values keep decimal precision rather than binary floating point.
		/// </summary>
		public System.Decimal UDefFloat1
		{
			get {return this.m_UDefFloat1;}
		}

		public System.Decimal UDefFloat2
		{
			get {return this.m_UDefFloat2;}
		}

		public System.Decimal UDefFloat3
		{
			get {return this.m_UDefFloat3;}
		}

		public System.Decimal UDefFloat4
		{
			get {return this.m_UDefFloat4;}
		}

		public System.Decimal UDefFloat5
		{
			get {return this.m_UDefFloat5;}
		}

		/// <summary>
		/// Returns DateTime.MinValue until a successful reply is processed.
		/// </summary>
		public DateTime UDefDate1
		{
			get {return this.m_UDefDate1;}
		}

		public DateTime UDefDate2
		{
			get {return this.m_UDefDate2;}
		}

		public DateTime UDefDate3
		{
			get {return this.m_UDefDate3;}
		}

		public DateTime UDefDate4
		{
			get {return this.m_UDefDate4;}
		}

		/// <summary>
		/// The last of the read-only response values, which are all filled only by ProcessResponse.
		/// </summary>
		public DateTime UDefDate5
		{
			get {return this.m_UDefDate5;}
		}

		#endregion

		#endregion
	}
}
