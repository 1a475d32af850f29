using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A licence document: its fields, sections and identifiers, loaded from and saved to XML through
/// the key store session (twin: 002 FormDocument; ns License). The base class is read-only: each
/// property setter throws, and DocumentSourceBase overrides them to allow writes. Element names
/// are the ones 002's twin uses; string ids are 002's.
/// </summary>
internal abstract class ApiSession
{
	internal bool ValidateOnLoad = true;
	internal bool IsOnlineMode = true;
	internal bool IsParsed = false;
	internal bool IsValidated = false;
	internal XmlDocument ResponseDocument = new XmlDocument();
	internal string SessionKey = Guid.NewGuid().ToString();
	internal List<FragmentProvider> Sources = new List<FragmentProvider>();
	internal int FormatVersion = 0;
	internal string ChannelName = string.Empty;
	internal List<LicenseEntry> ParsedFragments = new List<LicenseEntry>();
	internal List<LicenseEntry> ActiveFragments = new List<LicenseEntry>();
	internal ErrorInfo CurrentStatus = new ErrorInfo(0);
	internal int RecordIdValue = 0;
	internal string RegionValue = string.Empty;
	internal int SequenceValue = 0;
	internal string TicketValue = string.Empty;
	internal DateTime CreatedAtValue = DateTime.MinValue;
	internal DateTime UpdatedAtValue = DateTime.MinValue;
	internal DateTime ExpiresAtValue = DateTime.MinValue;
	internal string TitleValue = string.Empty;
	internal string SubtitleValue = string.Empty;
	internal string DescriptionValue = string.Empty;
	internal string CategoryValue = string.Empty;
	internal string SubcategoryValue = string.Empty;
	internal string CodeValue = string.Empty;
	internal string AliasValue = string.Empty;
	internal string OwnerValue = string.Empty;
	internal string StatusValue = string.Empty;
	internal string RemarkValue = string.Empty;
	internal int ItemCountValue = 0;
	internal int PageCountValue = 0;
	internal int LineCountValue = 0;
	internal int BatchCountValue = 0;
	internal int RetryCountValue = 0;
	internal DateTime StartDateValue = DateTime.MinValue;
	internal DateTime EndDateValue = DateTime.MinValue;
	internal DateTime DueDateValue = DateTime.MinValue;
	internal DateTime ClosedDateValue = DateTime.MinValue;
	internal DateTime ReviewDateValue = DateTime.MinValue;
	internal decimal GrossAmountValue = 0;
	internal decimal NetAmountValue = 0;
	internal decimal TaxAmountValue = 0;
	internal decimal DiscountAmountValue = 0;
	internal decimal BalanceAmountValue = 0;
	internal string NoteValue = string.Empty;
	internal string MemoValue = string.Empty;
	internal int ReminderDaysValue = 0;
	internal int ExpiryDaysValue = 0;
	internal string PayloadValue = string.Empty;
	internal int PriorityLevelValue = 0;
	internal string StreetValue = string.Empty;
	internal string CityValue = string.Empty;
	internal string ProvinceValue = string.Empty;
	internal string PostalCodeValue = string.Empty;
	internal string CountryValue = string.Empty;
	internal string PhoneValue = string.Empty;
	internal string EmailValue = string.Empty;
	internal string WebsiteValue = string.Empty;
	private ConnectionSettings header = new ConnectionSettings();
	private ExportRule items = new ExportRule();
	private ColumnDefinition contact = new ColumnDefinition();
	private ParameterValue totals = new ParameterValue();
	private SecuritySetting tax = new SecuritySetting();
	private Threshold levels = new Threshold();
	private WindowLayout layout = new WindowLayout();
	private KeyStoreSession keyStore;

	public ApiSession(KeyStoreSession session, bool validateOnLoad, bool isOnline, int version, string label, List<FragmentProvider> providers)
	{
		keyStore = session;
		// A construction error of the key store is copied into LastError. This makes LoadFromPath
		// and LoadFromText refuse to run when that error code is 9002, 9003 or 9020.
		if (keyStore.Status.ErrorCode != 0)
			LastError = keyStore.Status;
		ValidateOnLoad = validateOnLoad;
		IsOnlineMode = isOnline;
		FormatVersion = version;
		ChannelName = label;
		Sources = providers;
		// Only a DocumentSourceBase gets writable sections; a plain ApiSession keeps them locked.
		if (this is DocumentSourceBase)
		{
			Header.IsLocked = true;
			Items.IsLocked = true;
			Contact.IsLocked = true;
			Totals.IsLocked = true;
			Tax.IsLocked = true;
			Levels.IsLocked = true;
			Layout.IsLocked = true;
		}
		// This only appends the items of every provider to SelectedElements and never clears it
		// first.
		RefreshSelectedElements();
	}

	/// <summary>
	/// Copies each known element of the loaded document into its backing field. The section
	/// objects and the parsed identifier list are rebuilt on every call.
	/// </summary>
	protected virtual bool LoadFields(XmlDocument document)
	{
		XmlHelper.ReadInt(document, "Account_ID", ref RecordIdValue);
		XmlHelper.ReadInnerXml(document, "Alias", ref RegionValue);
		XmlHelper.ReadInt(document, "Customer_ID", ref SequenceValue);
		XmlHelper.ReadText(document, "CustomerNumber", ref TicketValue, true);
		XmlHelper.ReadDateTime(document, "LeaveStartDate", ref CreatedAtValue);
		XmlHelper.ReadDateTime(document, "LeaveEndDate", ref UpdatedAtValue);
		XmlHelper.ReadDateTime(document, "SurrenderDate", ref ExpiresAtValue);
		XmlHelper.ReadText(document, "PlanName", ref TitleValue, true);
		XmlHelper.ReadText(document, "PlanType", ref SubtitleValue, true);
		XmlHelper.ReadText(document, "CustomText1", ref DescriptionValue, true);
		XmlHelper.ReadText(document, "CustomText2", ref CategoryValue, true);
		XmlHelper.ReadText(document, "CustomText3", ref SubcategoryValue, true);
		XmlHelper.ReadText(document, "CustomText4", ref CodeValue, true);
		XmlHelper.ReadText(document, "CustomText5", ref AliasValue, true);
		XmlHelper.ReadText(document, "CustomText6", ref OwnerValue, true);
		XmlHelper.ReadText(document, "CustomText7", ref StatusValue, true);
		XmlHelper.ReadText(document, "CustomText8", ref RemarkValue, true);
		XmlHelper.ReadInt(document, "CurInfoCode", ref ItemCountValue);
		XmlHelper.ReadInt(document, "AtRiskInfoCode", ref PageCountValue);
		XmlHelper.ReadInt(document, "ERInfoCode", ref LineCountValue);
		XmlHelper.ReadInt(document, "ParticipantLoanOutstandingCount", ref BatchCountValue);
		XmlHelper.ReadInt(document, "ParticipantLoanDefaultCount", ref RetryCountValue);
		XmlHelper.ReadDateTime(document, "DOB", ref StartDateValue);
		XmlHelper.ReadDateTime(document, "DateHired", ref EndDateValue);
		XmlHelper.ReadDateTime(document, "DateDistROP", ref DueDateValue);
		XmlHelper.ReadDateTime(document, "DateOfTermination", ref ClosedDateValue);
		XmlHelper.ReadDateTime(document, "DistributionEffectiveDate", ref ReviewDateValue);
		XmlHelper.ReadDecimal(document, "NextYearProjBal", ref GrossAmountValue);
		XmlHelper.ReadDecimal(document, "TotalBenefitBalance", ref NetAmountValue);
		XmlHelper.ReadDecimal(document, "ParticipantLoanOutstandingBalancePrincipal", ref TaxAmountValue);
		XmlHelper.ReadDecimal(document, "ParticipantLoanOutstandingBalanceInterest", ref DiscountAmountValue);
		XmlHelper.ReadDecimal(document, "TotalExceptionsDistributionsBalance", ref BalanceAmountValue);
		XmlHelper.ReadText(document, "CurInfoCode_Provider_String", ref NoteValue, true);
		XmlHelper.ReadText(document, "AtRiskInfoCode_Provider_String", ref MemoValue, true);
		XmlHelper.ReadInt(document, "ParticipantState", ref ReminderDaysValue);
		XmlHelper.ReadInt(document, "ParticipantCountry", ref ExpiryDaysValue);
		// Read with the last flag set to false, unlike the other text fields: the raw content is kept as XML text.
		XmlHelper.ReadText(document, "ParticipantType", ref PayloadValue, false);
		XmlHelper.ReadInt(document, "VestingPercentageInWholeNumbers", ref PriorityLevelValue);
		XmlHelper.ReadInnerXml(document, "BenefitStatement", ref StreetValue);
		XmlHelper.ReadInnerXml(document, "SPDS", ref CityValue);
		XmlHelper.ReadInnerXml(document, "QDIA", ref ProvinceValue);
		XmlHelper.ReadInnerXml(document, "EoyRequestStatement", ref PostalCodeValue);
		XmlHelper.ReadInnerXml(document, "NomineeForm", ref CountryValue);
		XmlHelper.ReadInnerXml(document, "READOC", ref PhoneValue);
		XmlHelper.ReadInnerXml(document, "RepaymentNotification", ref EmailValue);
		XmlHelper.ReadInnerXml(document, "DebitCardAppForm", ref WebsiteValue);
		header = new ConnectionSettings(document.DocumentElement);
		items = new ExportRule(document.DocumentElement);
		contact = new ColumnDefinition(document.DocumentElement);
		totals = new ParameterValue(document.DocumentElement);
		tax = new SecuritySetting(document.DocumentElement);
		levels = new Threshold(document.DocumentElement);
		layout = new WindowLayout(document.DocumentElement);
		// Identifiers from an earlier load are dropped here. Nodes that hve rejects are skipped
		// without any error being recorded.
		Elements.Clear();
		foreach (object node in document.GetElementsByTagName("IncludeBenefitInitiatives"))
		{
			LicenseEntry item;
			if (LicenseEntry.hve(((XmlNode)node).OuterXml, out item))
				Elements.Add(item);
		}
		return true;
	}

	protected KeyStoreSession GetConfig()
	{
		return keyStore;
	}

	public bool LoadFromPath(string path)
	{
		// Codes 9003 and 9002 block any load; LastError is not reset here.
		if (9003 == LastError.ErrorCode || 9002 == LastError.ErrorCode)
			return false;
		// A locked key store is turned into 9020, and every later load also fails.
		if (LastError.ErrorCode == 9020 || keyStore.IsLocked)
		{
			LastError = new ErrorInfo(9020);
			return false;
		}
		bool result = false;
		try
		{
			result = LoadFromText(System.IO.File.ReadAllText(path));
		}
		catch (Exception ex)
		{
			result = false;
			LastError = new ErrorInfo(9200, ex);
		}
		return result;
	}

	public virtual bool LoadFromText(string text)
	{
		// The flags are cleared before the early returns, so any failed load leaves both false.
		IsParsed = false;
		IsValidated = false;
		if (9003 == LastError.ErrorCode || 9002 == LastError.ErrorCode)
			return false;
		if (LastError.ErrorCode == 9020 || keyStore.IsLocked)
			return false;
		XmlDecryptionProcessor processor = new XmlDecryptionProcessor(keyStore, text);
		// Turning ValidateOnLoad off skips only the decryption (Scope Low); the signature is still checked.
		if (!ValidateOnLoad)
			processor.Scope = Priority.Low;
		if (!processor.Process())
		{
			XmlNode configNode = processor.SourceDocument.SelectSingleNode("QFORM/Procuration/CONFIGURATION[@TAG='HIDE EXCEPTIONS TO IXSAVEX' ]");
			// The error becomes 9226 only at the High envelope level, below BigEndian level, when
			// the CONFIGURATION node is missing or its value differs from "IXSAVEX".
			if (processor.Provider.Settings.lpj == SamplingRate.High && processor.Level != Endianness.BigEndian && (configNode == null || string.Compare(configNode.Value, "IXSAVEX", StringComparison.OrdinalIgnoreCase) != 0))
				LastError = new ErrorInfo(9226);
			else
				LastError = processor.Error;
			return false;
		}
		// Both flags are set before LoadFields runs, so they stay true even if it returns false.
		IsParsed = true;
		IsValidated = true;
		ResponseDocument = processor.ResultDocument;
		return LoadFields(ResponseDocument);
	}

	public virtual bool SaveToPath(string path, string text)
	{
		try
		{
			System.IO.File.WriteAllText(path, text);
		}
		catch (Exception ex)
		{
			LastError = new ErrorInfo(9200, ex);
			return false;
		}
		// Releasing the file is best effort. A failure here is swallowed, and the save still
		// reports success.
		try
		{
			PathUtilities.ReservedHook(path);
		}
		catch (Exception)
		{
		}
		return true;
	}

	/// <summary>
	/// Builds the outgoing XML from the properties, not the fields, so overrides in derived classes
	/// decide the values. Default values are omitted: MinValue dates, zero numbers and empty
	/// strings.
	/// </summary>
	internal virtual XmlDocument ToXmlDocument()
	{
		XmlDocument document = XmlHelper.CreateDocument("RetirementServices_Procuration");
		XmlElement config = XmlHelper.AppendElement(ref document, "config", "");
		XmlElement general = XmlHelper.AppendChildElement(ref document, ref config, "General", "");
		XmlHelper.AppendChildIntElement(ref document, ref general, "Account_ID", RecordId);
		if (!string.IsNullOrEmpty(Region))
			XmlHelper.AppendChildElement(ref document, ref general, "Alias", Region);
		XmlHelper.AppendChildIntElement(ref document, ref general, "Customer_ID", Sequence);
		// These two children are always written, even when zero, because they come from section
		// objects rather than from the document's own fields.
		XmlHelper.AppendChildIntElement(ref document, ref general, "CustomerNumber", Totals.Index);
		XmlHelper.AppendChildIntElement(ref document, ref general, "FIComments", Tax.Level);
		if (!string.IsNullOrEmpty(Ticket))
			XmlHelper.AppendChildElement(ref document, ref general, "PlanName", Ticket);
		if (CreatedAt != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "LeaveStartDate", CreatedAt);
		if (UpdatedAt != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "LeaveEndDate", UpdatedAt);
		if (ExpiresAt != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "SurrenderDate", ExpiresAt);
		if (!string.IsNullOrEmpty(Title))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText1", Title);
		if (!string.IsNullOrEmpty(Subtitle))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText2", Subtitle);
		if (!string.IsNullOrEmpty(Description))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText3", Description);
		if (!string.IsNullOrEmpty(Category))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText4", Category);
		if (!string.IsNullOrEmpty(Subcategory))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText5", Subcategory);
		if (!string.IsNullOrEmpty(Code))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText6", Code);
		if (!string.IsNullOrEmpty(Alias))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText7", Alias);
		if (!string.IsNullOrEmpty(Owner))
			XmlHelper.AppendChildElement(ref document, ref general, "CustomText8", Owner);
		if (!string.IsNullOrEmpty(Status))
			XmlHelper.AppendChildElement(ref document, ref general, "CurInfoCode_Provider_String", Status);
		if (!string.IsNullOrEmpty(Remark))
			XmlHelper.AppendChildElement(ref document, ref general, "AtRiskInfoCode_Provider_String", Remark);
		if (ItemCount != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "CurInfoCode", ItemCount);
		if (PageCount != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "AtRiskInfoCode", PageCount);
		if (LineCount != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "ERInfoCode", LineCount);
		if (BatchCount != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "ParticipantLoanOutstandingCount", BatchCount);
		if (RetryCount != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "ParticipantLoanDefaultCount", RetryCount);
		if (StartDate != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "DOB", StartDate);
		if (EndDate != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "DateHired", EndDate);
		if (DueDate != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "DateDistROP", DueDate);
		if (ClosedDate != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "DateOfTermination", ClosedDate);
		if (ReviewDate != DateTime.MinValue)
			XmlHelper.AppendChildDateTimeElement(ref document, ref general, "DistributionEffectiveDate", ReviewDate);
		if (GrossAmount != 0.0M)
			XmlHelper.AppendChildDecimalElement(ref document, ref general, "NextYearProjBal", GrossAmount);
		if (NetAmount != 0.0M)
			XmlHelper.AppendChildDecimalElement(ref document, ref general, "TotalBenefitBalance", NetAmount);
		if (TaxAmount != 0.0M)
			XmlHelper.AppendChildDecimalElement(ref document, ref general, "ParticipantLoanOutstandingBalancePrincipal", TaxAmount);
		if (DiscountAmount != 0.0M)
			XmlHelper.AppendChildDecimalElement(ref document, ref general, "ParticipantLoanOutstandingBalanceInterest", DiscountAmount);
		if (BalanceAmount != 0.0M)
			XmlHelper.AppendChildDecimalElement(ref document, ref general, "TotalExceptionsDistributionsBalance", BalanceAmount);
		if (!string.IsNullOrEmpty(Note))
			XmlHelper.AppendChildElement(ref document, ref general, "ParticipantState", Note);
		if (!string.IsNullOrEmpty(Memo))
			XmlHelper.AppendChildElement(ref document, ref general, "ParticipantCountry", Memo);
		if (ReminderDays != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "VestingPercentageInWholeNumbers", ReminderDays);
		if (ExpiryDays != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "ParticipantType", ExpiryDays);
		// Extra XML that parses is merged under a CustomFields element. Text that does not parse
		// is stored as the element's text instead, so nothing is lost.
		if (!string.IsNullOrEmpty(PayloadValue))
		{
			bool isValidXml = true;
			XmlDocument extraDocument = new XmlDocument();
			// A null resolver keeps external entities and DTDs in user text from being fetched.
			extraDocument.XmlResolver = null;
			try
			{
				extraDocument.LoadXml(PayloadValue);
			}
			catch
			{
				isValidXml = false;
			}
			if (isValidXml)
			{
				XmlDocument customFields = XmlHelper.CreateDocument("CustomFields");
				XmlHelper.AppendDocument(ref customFields, extraDocument);
				XmlHelper.AppendDocumentToElement(ref document, ref general, customFields);
			}
			else
				XmlHelper.AppendChildElement(ref document, ref general, "CustomFields", PayloadValue);
		}
		if (PriorityLevel != 0)
			XmlHelper.AppendChildIntElement(ref document, ref general, "Balance_ID", PriorityLevel);
		if (!string.IsNullOrEmpty(Street))
			XmlHelper.AppendChildElement(ref document, ref general, "BenefitStatement", Street);
		if (!string.IsNullOrEmpty(City))
			XmlHelper.AppendChildElement(ref document, ref general, "SPDS", City);
		if (!string.IsNullOrEmpty(Province))
			XmlHelper.AppendChildElement(ref document, ref general, "QDIA", Province);
		if (!string.IsNullOrEmpty(PostalCode))
			XmlHelper.AppendChildElement(ref document, ref general, "EoyRequestStatement", PostalCode);
		if (!string.IsNullOrEmpty(Country))
			XmlHelper.AppendChildElement(ref document, ref general, "NomineeForm", Country);
		if (!string.IsNullOrEmpty(Phone))
			XmlHelper.AppendChildElement(ref document, ref general, "READOC", Phone);
		if (!string.IsNullOrEmpty(Email))
			XmlHelper.AppendChildElement(ref document, ref general, "RepaymentNotification", Email);
		if (!string.IsNullOrEmpty(Website))
			XmlHelper.AppendChildElement(ref document, ref general, "DebitCardAppForm", Website);
		// The sections are appended after all scalar fields, in a fixed order.
		XmlHelper.AppendDocumentToElement(ref document, ref general, Header.ToXml());
		XmlHelper.AppendDocumentToElement(ref document, ref general, Items.ToXml());
		XmlHelper.AppendDocumentToElement(ref document, ref general, Contact.ToXml());
		XmlHelper.AppendDocumentToElement(ref document, ref general, Totals.ToXml());
		XmlHelper.AppendDocumentToElement(ref document, ref general, Tax.ToXml());
		XmlHelper.AppendDocumentToElement(ref document, ref general, Levels.ToXml());
		XmlHelper.AppendDocumentToElement(ref document, ref general, Layout.ToXml());
		return document;
	}

	/// <summary>
	/// Reads an activation reply for the current SessionId: the ticket and the licence text.
	/// The text is reset first, so a rejected reply returns it empty.
	/// </summary>
	public virtual bool ParseRecord(XmlNode node, ref string text)
	{
		text = "";
		if (!TryParseReply(ref node))
			return false;
		XmlHelper.ReadInnerXml(node, ResourceStrings2.Lookup(57175), ref TicketValue);
		XmlHelper.ReadInnerXml(node, ResourceStrings2.Lookup(56351), ref text);
		return true;
	}

	// Reads a refresh reply produced for the current SessionId and returns its text.
	public virtual bool LoadTicket(XmlNode node, ref string text)
	{
		if (!TryParseReply(ref node))
			return false;
		XmlHelper.ReadInnerXml(node, ResourceStrings2.Lookup(55309), ref text);
		return true;
	}

	// Checks a deactivation reply for the current SessionId. No state of this document changes.
	public virtual bool LoadSummary(XmlNode node)
	{
		return TryParseReply(ref node);
	}

	// Checks a reply produced for the current SessionId; a rejected reply sets LastError.
	private bool TryParseReply(ref XmlNode node)
	{
		ReplyCall call = new ReplyCall(GetConfig());
		call.ChecksumToken = SessionId;
		call.RequiresEncryption = IsOnline;
		if (!call.TryParseNode(ref node))
		{
			LastError = call.LastError;
			return false;
		}
		return true;
	}

	internal bool IsOnline
	{
		get
		{
			return IsOnlineMode;
		}
	}

	public int ChannelId2
	{
		get
		{
			return FormatVersion;
		}
		set
		{
			FormatVersion = value;
		}
	}

	public string Label
	{
		get
		{
			return ChannelName;
		}
		set
		{
			ChannelName = value;
		}
	}

	public virtual ErrorInfo LastError
	{
		get
		{
			return CurrentStatus;
		}
		set
		{
			CurrentStatus = value;
		}
	}

	// SessionId ties a reply to the request built under it.
	public string SessionId
	{
		get
		{
			return SessionKey;
		}
	}

	public virtual int RecordId
	{
		get
		{
			return RecordIdValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Region
	{
		get
		{
			return RegionValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int Sequence
	{
		get
		{
			return SequenceValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Ticket
	{
		get
		{
			return TicketValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime CreatedAt
	{
		get
		{
			return CreatedAtValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime UpdatedAt
	{
		get
		{
			return UpdatedAtValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime ExpiresAt
	{
		get
		{
			return ExpiresAtValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Title
	{
		get
		{
			return TitleValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Subtitle
	{
		get
		{
			return SubtitleValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Description
	{
		get
		{
			return DescriptionValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Category
	{
		get
		{
			return CategoryValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Subcategory
	{
		get
		{
			return SubcategoryValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Code
	{
		get
		{
			return CodeValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Alias
	{
		get
		{
			return AliasValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Owner
	{
		get
		{
			return OwnerValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Status
	{
		get
		{
			return StatusValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Remark
	{
		get
		{
			return RemarkValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int ItemCount
	{
		get
		{
			return ItemCountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int PageCount
	{
		get
		{
			return PageCountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int LineCount
	{
		get
		{
			return LineCountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int BatchCount
	{
		get
		{
			return BatchCountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int RetryCount
	{
		get
		{
			return RetryCountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime StartDate
	{
		get
		{
			return StartDateValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime EndDate
	{
		get
		{
			return EndDateValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime DueDate
	{
		get
		{
			return DueDateValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime ClosedDate
	{
		get
		{
			return ClosedDateValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual DateTime ReviewDate
	{
		get
		{
			return ReviewDateValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual decimal GrossAmount
	{
		get
		{
			return GrossAmountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual decimal NetAmount
	{
		get
		{
			return NetAmountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual decimal TaxAmount
	{
		get
		{
			return TaxAmountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual decimal DiscountAmount
	{
		get
		{
			return DiscountAmountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual decimal BalanceAmount
	{
		get
		{
			return BalanceAmountValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Note
	{
		get
		{
			return NoteValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Memo
	{
		get
		{
			return MemoValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int ReminderDays
	{
		get
		{
			return ReminderDaysValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int ExpiryDays
	{
		get
		{
			return ExpiryDaysValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Payload
	{
		get
		{
			return PayloadValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual int PriorityLevel
	{
		get
		{
			return PriorityLevelValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Street
	{
		get
		{
			return StreetValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string City
	{
		get
		{
			return CityValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Province
	{
		get
		{
			return ProvinceValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string PostalCode
	{
		get
		{
			return PostalCodeValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Country
	{
		get
		{
			return CountryValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Phone
	{
		get
		{
			return PhoneValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Email
	{
		get
		{
			return EmailValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual string Website
	{
		get
		{
			return WebsiteValue;
		}
		set
		{
			throw new InvalidOperationException("Can't set property from parent class");
		}
	}
	public virtual ConnectionSettings Header
	{
		get
		{
			return header;
		}
	}
	public virtual ExportRule Items
	{
		get
		{
			return items;
		}
	}
	public virtual ColumnDefinition Contact
	{
		get
		{
			return contact;
		}
	}
	public virtual ParameterValue Totals
	{
		get
		{
			return totals;
		}
	}
	public virtual SecuritySetting Tax
	{
		get
		{
			return tax;
		}
	}
	public virtual Threshold Levels
	{
		get
		{
			return levels;
		}
	}
	public virtual WindowLayout Layout
	{
		get
		{
			return layout;
		}
	}

	// The identifiers written in the licence.
	public List<LicenseEntry> Elements
	{
		get
		{
			return ParsedFragments;
		}
	}

	// The identifiers of this machine.
	public List<LicenseEntry> SelectedElements
	{
		get
		{
			return ActiveFragments;
		}
	}

	/// <summary>
	/// Counts licence identifiers that match at least one identifier of this machine. The break
	/// stops a single licence identifier from being counted twice.
	/// </summary>
	public int SharedCount
	{
		get
		{
			int count = 0;
			foreach (LicenseEntry parsed in Elements)
			{
				foreach (LicenseEntry active in SelectedElements)
				{
					if (parsed == active)
					{
						count += 1;
						break;
					}
				}
			}
			return count;
		}
	}

	// Appends the items of every provider to SelectedElements, without clearing it first.
	public void RefreshSelectedElements()
	{
		foreach (FragmentProvider source in Sources)
		{
			foreach (LicenseEntry item in source.CreateItems())
				SelectedElements.Add(item);
		}
	}
}

// Reads a licence web service reply through ServiceCallBase's checks; it sends nothing itself.
internal class ReplyCall : ServiceCallBase
{
	public ReplyCall(KeyStoreSession objContext) : base("", "", null, objContext)
	{
	}

	public override string GetXmlText()
	{
		return "";
	}
}
