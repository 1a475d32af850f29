/*
 * Sends a status query and unpacks a large flat response into read-only properties. GetRawXml
 * needs ItemCount of at least 1 and adds a label and offset only when set. ProcessXml checks the
 * content, copies it into a resolver-free document, stops with an error on a non-zero result code,
 * and otherwise reads each field directly into its backing field by ref. ItemOffset is both sent
 * and overwritten by the response, so a reused instance sends the offset the server last returned.
 * Encryption and decryption are forced off the same way as in ConfigurationCall.
 */
using System;
using System.Xml;

internal class StatusCall: XmlRequestBase {
	/// <summary>
	/// Creates its own ResourceXmlFactory and passes no KeyProtector, consistent with encryption
	/// always being off.
	/// </summary>
	public StatusCall():base(Strings.GetString(1962), Strings.GetString(1972), new ResourceXmlFactory(), null) {
		UseEncryption = false;
		RequiresDecryption = false;
	}

    public StatusCall(ResourceXmlFactory factory) : base(Strings.GetString(1993), Strings.GetString(2011), factory, null)
    {
		UseEncryption = false;
		RequiresDecryption = false;
	}

	public override string GetRawXml() {
		// Zero or a negative count is refused with 9001 and an empty string. The count is the one
		// value every request must carry.
		if (ItemCount < 1) {
			LastError = new ServiceException(9001);
			return String.Empty;
		}
			
		XmlDocument document = XmlHelper.CreateDocument(Strings.GetString(2028));

		XmlHelper.AddIntElement(ref document, Strings.GetString(2047), ItemCount);
		if (!string.IsNullOrEmpty(ItemLabel)) XmlHelper.AddElement(ref document, Strings.GetString(2033), ItemLabel);
		// An offset of 0 is treated as unset and omitted, so the first page is requested
		// implicitly.
		if (ItemOffset > 0) XmlHelper.AddIntElement(ref document, Strings.GetString(1800), ItemOffset);
		
		return document.OuterXml;
	}

	public override bool ProcessXml(ref XmlNode node) {
		// A node rejected by the inherited content check returns false before any field changes.
		if (!ValidateContent(node)) return false;

		// - Create an XML Document object from the incoming node
		XmlDocument document = new XmlDocument();
		// Loading into a new document with no resolver keeps external references in the response
		// from being fetched.
		document.XmlResolver = null;
		document.LoadXml(node.OuterXml);

		// - Parse the result envelope
		ResponseNode = document.DocumentElement;

		// - Result Handling
		int resultCode = 0;
        // resultCode starts at 0, so it only signals failure if the reader writes a non-zero
        // value. ErrorNumber mirrors it in both cases.
        XmlHelper.ReadInt(ResponseNode, Strings.GetString(1794), ref resultCode);
		ErrorNumber = resultCode;

		// - A non-zero result code means the request failed, so set an error and move on
		if (resultCode != 0) {
            // On failure the method returns before any output field is read, so all getters keep
            // their earlier values.
            LastError = new ServiceException(9102, resultCode,new Exception(Strings.GetString(1815) + resultCode.ToString()));
			return false;
		}

		// - Status Handling
		string status = String.Empty;
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1851), ref status);
		// The status arrives as text, and ParseResultCode turns it into the enum that Channel
		// exposes.
		channel = XmlRequestBase.ParseResultCode(status);

		// This read overwrites the same field ItemOffset sends. After a success, a new GetRawXml
		// carries the server's offset rather than the caller's original one.
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1840), ref itemOffset);

		XmlHelper.ReadString(ResponseNode, Strings.GetString(1866), ref title);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1886), ref category);

		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1900), ref version);

		XmlHelper.ReadString(ResponseNode, Strings.GetString(1156), ref owner);

		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1177), ref retries);

		// The date readers write into fields that start at DateTime.MinValue, which is the value
		// callers see if nothing was stored.
		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(1213), ref createdAt);

		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1231), ref level);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1219), ref priority);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1236), ref rank);
        XmlHelper.ReadInt(ResponseNode, Strings.GetString(1251), ref weight);

		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(1032), ref referenceDate);

		XmlHelper.ReadString(ResponseNode, Strings.GetString(1045), ref primaryCode);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1062), ref secondaryCode);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1078), ref tertiaryCode);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1092), ref notes);

		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1111), ref quantity);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1129), ref limit);

		XmlHelper.ReadBool(ResponseNode, Strings.GetString(1122), ref isActive);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1136), ref duration);

		XmlHelper.ReadString(ResponseNode, Strings.GetString(1409), ref description);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1435), ref summary);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1453), ref comment);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1446), ref remark);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1467), ref address);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1458), ref city);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1481), ref region);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1503), ref postalCode);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1488), ref country);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1512), ref phone);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1510), ref email);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1532), ref website);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1528), ref firstName);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1522), ref lastName);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1284), ref middleName);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1310), ref prefix);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1296), ref suffix);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1322), ref nickname);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1340), ref jobTitle);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1334), ref company);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1352), ref department);
		XmlHelper.ReadString(ResponseNode, Strings.GetString(1346), ref branch);

		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1367), ref attempts);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1390), ref successes);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1377), ref failures);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1400), ref skips);
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(1395), ref pending);

		// Money values are read as decimal, keeping exact fractional amounts without binary
		// rounding.
		XmlHelper.ReadDecimal(ResponseNode, Strings.GetString(14986), ref amount);
		XmlHelper.ReadDecimal(ResponseNode, Strings.GetString(15007), ref balance);
		XmlHelper.ReadDecimal(ResponseNode, Strings.GetString(14992), ref fee);
		XmlHelper.ReadDecimal(ResponseNode, Strings.GetString(15013), ref tax);
		XmlHelper.ReadDecimal(ResponseNode, Strings.GetString(15038), ref total);

		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(15027), ref startDate);
		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(15045), ref endDate);
		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(15071), ref dueDate);
		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(15057), ref paidDate);
		XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(15083), ref closedDate);

		// True means only that the result code was zero. Individual fields may still hold their
		// defaults.
		return true;
	}
	
	/// <summary>
	/// The getter always returns false and the setter discards its value, so the constructors'
	/// assignments and any later ones leave the base with encryption off.
	/// </summary>
	public override bool UseEncryption {
	    get {
	        return false;
	    }
	    set {

	        base.UseEncryption = false;
	    }
	}

	/// <summary>
	/// Mirrors UseEncryption: responses are never decrypted, whatever is assigned.
	/// </summary>
	public override bool RequiresDecryption {
	    get {
	        return false;
	    }
	    set {

	        base.RequiresDecryption = false;
	    }
	}


	/// <summary>
	/// Must be at least 1 before GetRawXml, and is sent on every request.
	/// </summary>
	private int itemCount;
	public int ItemCount {
		get {
			return itemCount;
		}
		set {
			itemCount = value;
		}
	}

	private String itemLabel = String.Empty;
	public string ItemLabel {
		get {
			return itemLabel;
		}
		set {
			itemLabel = value;
		}
	}

	/// <summary>
	/// Input and output: set before the request, then replaced by the response's value in
	/// ProcessXml.
	/// </summary>
	private int itemOffset;
	public int ItemOffset {
		get {
			return itemOffset;
		}
		set {
			itemOffset = value;
		}
	}

	/// <summary>
	/// The output-only properties from here on have no setters. They are filled solely by
	/// ProcessXml, and each starts as an empty string, 0, false or DateTime.MinValue until a
	/// successful call stores a value.
	/// </summary>
	private String title = String.Empty;
	public string Title {
		get {
			return title;
		}
	}

    /// <summary>
    /// Starts as the enum member with value 9 and changes only when ProcessXml parses a status.
    /// </summary>
    private XmlRequestBase.ResultCode channel = (XmlRequestBase.ResultCode)9;
	public XmlRequestBase.ResultCode Channel {
		get {
			return channel;
		}
	}

	private int priority;
	public int Priority {
		get {
			return priority;
		}
	}

	private String category = String.Empty;
	public string Category {
		get {
			return category;
		}
	}

	private int quantity;
	public int Quantity {
		get {
			return quantity;
		}
	}

	private string notes = String.Empty;
	public string Notes {
		get {
			return notes;
		}
	}

	private String primaryCode = String.Empty;
	public string PrimaryCode {
		get {
			return primaryCode;
		}
	}

	private String secondaryCode = String.Empty;
	public string SecondaryCode {
		get {
			return secondaryCode;
		}
	}

	private String tertiaryCode = String.Empty;
	public string TertiaryCode {
		get {
			return tertiaryCode;
		}
	}

	/// <summary>
	/// MinValue in any of the date properties means no date was stored for it.
	/// </summary>
	private DateTime referenceDate = DateTime.MinValue;
	public DateTime ReferenceDate {
		get {
			return referenceDate;
		}
	}

	private int rank;
	public int Rank {
		get {
			return rank;
		}
	}

	private int weight;
	public int Weight {
		get {
			return weight;
		}
	}

	private int level;
	public int Level {
		get {
			return level;
		}
	}

	private DateTime createdAt = DateTime.MinValue;
	public DateTime CreatedAt {
		get {
			return createdAt;
		}
	}

	private int retries;
	public int Retries {
		get {
			return retries;
		}
	}

	private String owner = String.Empty;
	public string Owner
	{
		get {
			return owner;
		}
	}

	private int version;
	public int Version {
		get {
			return version;
		}
	}

	private int limit;
	public int Limit {
		get {
			return limit;
		}
	}



	private bool isActive;
	public bool IsActive {
		get {
			return isActive;
		}
	}

	private int duration;
	public int Duration {
		get {
			return duration;
		}
	}

	private string description = String.Empty;
	public string Description {
		get {
			return description;
		}
	}

	private string summary = String.Empty;
	public string Summary {
		get {
			return summary;
		}
	}

	private string comment = String.Empty;
	public string Comment {
		get {
			return comment;
		}
	}

	private string remark = String.Empty;
	public string Remark {
		get {
			return remark;
		}
	}

	private string address = String.Empty;
	public string Address {
		get {
			return address;
		}
	}

	private string city = String.Empty;
	public string City {
		get {
			return city;
		}
	}

	private string region = String.Empty;
	public string Region {
		get {
			return region;
		}
	}

	private string postalCode = String.Empty;
	public string PostalCode {
		get {
			return postalCode;
		}
	}

	private string country = String.Empty;
	public string Country {
		get {
			return country;
		}
	}

	private string phone = String.Empty;
	public string Phone {
		get {
			return phone;
		}
	}

	private string email = String.Empty;
	public string Email {
		get {
			return email;
		}
	}

	private string website = String.Empty;
	public string Website {
		get {
			return website;
		}
	}

	private string firstName = String.Empty;
	public string FirstName {
		get {
			return firstName;
		}
	}

	private string lastName = String.Empty;
	public string LastName {
		get {
			return lastName;
		}
	}

	private string middleName = String.Empty;
	public string MiddleName {
		get {
			return middleName;
		}
	}

	private string prefix = String.Empty;
	public string Prefix {
		get {
			return prefix;
		}
	}

	private string suffix = String.Empty;
	public string Suffix {
		get {
			return suffix;
		}
	}

	private string nickname = String.Empty;
	public string Nickname {
		get {
			return nickname;
		}
	}

	private string jobTitle = String.Empty;
	public string JobTitle {
		get {
			return jobTitle;
		}
	}

	private String company = String.Empty;
	public string Company {
		get {
			return company;
		}
	}

	private String department = String.Empty;
	public string Department {
		get {
			return department;
		}
	}

	private String branch = String.Empty;
	public string Branch {
		get {
			return branch;
		}
	}

	private int attempts;
	public int Attempts {
		get {
			return attempts;
		}
	}

	private int successes;
	public int Successes {
		get {
			return successes;
		}
	}

	private int failures;
	public int Failures {
		get {
			return failures;
		}
	}

	private int skips;
	public int Skips {
		get {
			return skips;
		}
	}

	private int pending;
	public int Pending {
		get {
			return pending;
		}
	}

	/// <summary>
	/// Read-only here, unlike the settable Amount on the session calls. It reflects only the last
	/// processed response.
	/// </summary>
	private decimal amount;
	public decimal Amount {
		get {
			return amount;
		}
	}
		
	private decimal balance;
	public decimal Balance {
		get {
			return balance;
		}
	}

	private decimal fee;
	public decimal Fee {
		get {
			return fee;
		}
	}

	private decimal tax;
	public decimal Tax {
		get {
			return tax;
		}
	}

	private decimal total;
	public decimal Total {
		get {
			return total;
		}
	}



	private DateTime startDate = DateTime.MinValue;
	public DateTime StartDate {
		get {
			return startDate;
		}
	}

	private DateTime endDate = DateTime.MinValue;
	public DateTime EndDate {
		get {
			return endDate;
		}
	}

	private DateTime dueDate = DateTime.MinValue;
	public DateTime DueDate {
		get {
			return dueDate;
		}
	}

	private DateTime paidDate = DateTime.MinValue;
	public DateTime PaidDate {
		get {
			return paidDate;
		}
	}

	private DateTime closedDate = DateTime.MinValue;
	public DateTime ClosedDate {
		get {
			return closedDate;
		}
	}
}
