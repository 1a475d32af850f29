/*
 * Holds one form's data as flat fields plus seven section objects. It fills them from an XML
 * document, which can come from a sealed file, a plain file or a string. CreateDocument writes the
 * values back out as a new XML tree under a General element. The same instance also drives six
 * request families: device info, version, license, certificate, logout and heartbeat. Each family
 * can build request XML to send elsewhere, run the request through a client, or process a response
 * node, and all of them share the key protector, SessionId and IsOnline. Most failures are not
 * thrown: they set Status and the method returns false or an empty string.
 */
using System.Collections.Generic;
using System.Xml;
using System;
/// <summary>
/// In this class every virtual data property's setter throws InvalidOperationException, so writing
/// Title, Sequence and the others works only through an override. Within this class, ApplyXml fills
/// the backing fields directly, and a few setters (Version, Channel, Remark, Locale, SessionId)
/// write for real.
/// </summary>
class FormDocument
{
    /// <summary>
    /// When false, Load sets the loader's Validation to ValidationMode.None before loading.
    /// </summary>
    internal bool ValidateSchema = true;
    /// <summary>
    /// Exposed through IsOnline, and copied into UseEncryption on every request object this class
    /// creates.
    /// </summary>
    internal bool IsOnlineMode = true;
    /// <summary>
    /// Load clears this flag and IsValidated at its very start. Both become true only after the
    /// loader succeeds, so every failure path leaves them false, even if an earlier load had
    /// succeeded.
    /// </summary>
    internal bool IsLoaded = false;
    internal bool IsValidated = false;
    /// <summary>
    /// Replaced by the loader's document only on a successful Load. After a failed Load it still
    /// holds whatever was there before.
    /// </summary>
    internal XmlDocument LoadedXml = new XmlDocument();
    /// <summary>
    /// Each instance starts with a fresh GUID string. Build and response-processing methods copy it
    /// into RequestGuid, and RenewSessionId replaces it.
    /// </summary>
    internal string SessionKey = Guid.NewGuid().ToString();
    /// <summary>
    /// The constructor replaces this default with the caller's list reference. From then on,
    /// AddSource adds to that same caller-owned list.
    /// </summary>
    internal List<InventorySource> Sources = new List<InventorySource>();
    internal int FormatVersion = 0;
    internal string ChannelName = string.Empty;
    /// <summary>
    /// Rebuilt by ApplyXml from the IncludeBenefitInitiatives elements of the last loaded document.
    /// </summary>
    internal List<InventoryItem> ParsedFragments = new List<InventoryItem>();
    /// <summary>
    /// Filled from Sources by RefreshActiveFragments. When non-empty, it is attached as the payload
    /// of device-info and license requests.
    /// </summary>
    internal List<InventoryItem> ActiveFragments = new List<InventoryItem>();
    /// <summary>
    /// Starts as ServiceException(0). Failing methods overwrite it, but no successful call ever
    /// resets it. A stale error can therefore linger, and for codes 9002, 9003 and 9020 it blocks
    /// LoadFile and Load.
    /// </summary>
    internal ServiceException CurrentStatus = new ServiceException(0);
    /// <summary>
    /// Each field from here through IsFinalFlag is filled by name in ApplyXml. For CreateDocument,
    /// an empty string, 0, 0.0M or DateTime.MinValue counts as not set, with the exceptions noted
    /// there.
    /// </summary>
    internal string DocumentTitle = string.Empty;
    internal int SequenceValue = 0;
    internal string CodeText = string.Empty;
    internal int RevisionNumber = 0;
    internal string ProcessIdText = string.Empty;
    internal string RemarkText = string.Empty;
    internal DateTime StartDateRaw = DateTime.MinValue;
    internal DateTime EndDateRaw = DateTime.MinValue;
    internal DateTime ReviewDateRaw = DateTime.MinValue;
    internal string PrimaryNameRaw = string.Empty;
    internal string SecondaryNameRaw = string.Empty;
    internal string StreetRaw = string.Empty;
    internal string CityRaw = string.Empty;
    internal string RegionRaw = string.Empty;
    internal string PostalCodeRaw = string.Empty;
    internal string CountryCodeRaw = string.Empty;
    internal string PhoneRaw = string.Empty;
    internal string EmailRaw = string.Empty;
    internal string WebsiteRaw = string.Empty;
    internal int TotalLinesValue = 0;
    internal int LineCountValue = 0;
    internal int ItemCountValue = 0;
    internal int PageCountValue = 0;
    internal int PriorityValue = 0;
    internal DateTime DueDateRaw = DateTime.MinValue;
    internal DateTime IssueDateRaw = DateTime.MinValue;
    internal DateTime PaymentDateRaw = DateTime.MinValue;
    internal DateTime CancelDateRaw = DateTime.MinValue;
    internal DateTime ExpiryDateRaw = DateTime.MinValue;
    internal decimal SubTotalValue = 0;
    internal decimal TaxAmountValue = 0;
    internal decimal DiscountAmountValue = 0;
    internal decimal ShippingFeeValue = 0;
    internal decimal BalanceValue = 0;
    internal string CurrencyText = string.Empty;
    internal string LanguageText = string.Empty;
    internal int YearValue = 0;
    internal int MonthValue = 0;
    /// <summary>
    /// May hold either an XML fragment or plain text. CreateDocument tries to parse it to decide
    /// whether to nest it as elements or write it as text.
    /// </summary>
    internal string ExtraXmlText = string.Empty;
    internal int GenerationValue = 0;
    internal string TaxCodeText = string.Empty;
    internal string RegistrationText = string.Empty;
    internal string ContractText = string.Empty;
    internal string ProjectText = string.Empty;
    internal string OrderText = string.Empty;
    internal string BatchText = string.Empty;
    internal string AccountText = string.Empty;
    internal string CostCenterText = string.Empty;
    internal bool IsFinalFlag = false;
    /// <summary>
    /// The seven sections start default-constructed. ApplyXml replaces each with an instance built
    /// from the loaded root element, and CreateDocument appends each section's ToXml output in this
    /// same order.
    /// </summary>
    private ReportSection identity = new ReportSection();
    private FormField contact = new FormField();
    private GroupSettings reference = new GroupSettings();
    private Notice amount = new Notice();
    private ProtocolEntry tax = new ProtocolEntry();
    private SeverityEntry note = new SeverityEntry();
    private BoxSettings schedule = new BoxSettings();
    /// <summary>
    /// Used for its KeyName (sealed files, Locale), its IsReadOnly and Settings (load gates), and
    /// passed to every request. Locale's setter swaps it for a new instance.
    /// </summary>
    private KeyProtector keyProtector;
    /// <summary>
    /// Initialize does all the setup; the constructor adds nothing else.
    /// </summary>
    public FormDocument(KeyProtector protector, bool validateSchema, bool isOnline, int version, string channel, List<InventorySource> sources)
    {
        Initialize(protector, validateSchema, isOnline, version, channel, sources);
    }
    /// <summary>
    /// The steps run in this order. First the protector's LastError is copied into Status if its
    /// code is non-zero, so a bad protector blocks later loads. Then the options and sources are
    /// stored. RecordStore instances get all seven sections marked editable. Finally, items from
    /// every source are collected into ActiveFragments.
    /// </summary>
    private void Initialize(KeyProtector protector, bool validateSchema, bool isOnline, int version, string channel, List<InventorySource> sources)
    {
        keyProtector = protector;
        // This is the only place a protector error reaches Status. A protector installed later
        // through Locale is not checked.
        if (keyProtector.LastError.ErrorCode != 0)
            Status = keyProtector.LastError;
        ValidateSchema = validateSchema;
        IsOnlineMode = isOnline;
        FormatVersion = version;
        ChannelName = channel;
        // The list is stored by reference, not copied, and a null list makes the foreach in
        // RefreshActiveFragments throw NullReferenceException.
        Sources = sources;
        // This tests the runtime type, so a derived RecordStore gets editable sections while plain
        // FormDocument instances keep the sections' default.
        if (this is RecordStore)
        {
            Identity.IsEditable = true;
            Contact.IsEditable = true;
            Reference.IsEditable = true;
            Amount.IsEditable = true;
            Tax.IsEditable = true;
            Note.IsEditable = true;
            Schedule.IsEditable = true;
        }
        // ActiveFragments is empty at this point, so after construction it holds exactly the items
        // the sources returned, in source order.
        RefreshActiveFragments();
    }
    /// <summary>
    /// Copies named elements of the document into the backing fields through the XmlHelper readers,
    /// passing each field by ref. It then rebuilds the seven sections from the root element and
    /// re-collects the fragment items. It always returns true, so Load's result on success is true.
    /// </summary>
    protected virtual bool ApplyXml(XmlDocument document)
    {
        XmlHelper.ReadText(document, "Procuration_Id", ref DocumentTitle, true);
        XmlHelper.ReadInt(document, "Account_ID", ref SequenceValue);
        XmlHelper.ReadString(document, "Alias", ref CodeText);
        XmlHelper.ReadInt(document, "Customer_ID", ref RevisionNumber);
        XmlHelper.ReadText(document, "CustomerNumber", ref ProcessIdText, true);
        XmlHelper.ReadText(document, "FIComments", ref RemarkText, true);
        XmlHelper.ReadDateTime(document, "LeaveStartDate", ref StartDateRaw);
        XmlHelper.ReadDateTime(document, "LeaveEndDate", ref EndDateRaw);
        XmlHelper.ReadDateTime(document, "SurrenderDate", ref ReviewDateRaw);
        XmlHelper.ReadText(document, "PlanName", ref PrimaryNameRaw, true);
        XmlHelper.ReadText(document, "PlanType", ref SecondaryNameRaw, true);
        XmlHelper.ReadText(document, "CustomText1", ref StreetRaw, true);
        XmlHelper.ReadText(document, "CustomText2", ref CityRaw, true);
        XmlHelper.ReadText(document, "CustomText3", ref RegionRaw, true);
        XmlHelper.ReadText(document, "CustomText4", ref PostalCodeRaw, true);
        XmlHelper.ReadText(document, "CustomText5", ref CountryCodeRaw, true);
        XmlHelper.ReadText(document, "CustomText6", ref PhoneRaw, true);
        XmlHelper.ReadText(document, "CustomText7", ref EmailRaw, true);
        XmlHelper.ReadText(document, "CustomText8", ref WebsiteRaw, true);
        XmlHelper.ReadInt(document, "CurInfoCode", ref TotalLinesValue);
        XmlHelper.ReadInt(document, "AtRiskInfoCode", ref LineCountValue);
        XmlHelper.ReadInt(document, "ERInfoCode", ref ItemCountValue);
        XmlHelper.ReadInt(document, "ParticipantLoanOutstandingCount", ref PageCountValue);
        XmlHelper.ReadInt(document, "ParticipantLoanDefaultCount", ref PriorityValue);
        XmlHelper.ReadDateTime(document, "DOB", ref DueDateRaw);
        XmlHelper.ReadDateTime(document, "DateHired", ref IssueDateRaw);
        XmlHelper.ReadDateTime(document, "DateDistROP", ref PaymentDateRaw);
        XmlHelper.ReadDateTime(document, "DateOfTermination", ref CancelDateRaw);
        XmlHelper.ReadDateTime(document, "DistributionEffectiveDate", ref ExpiryDateRaw);
        XmlHelper.ReadDecimal(document, "NextYearProjBal", ref SubTotalValue);
        XmlHelper.ReadDecimal(document, "TotalBenefitBalance", ref TaxAmountValue);
        XmlHelper.ReadDecimal(document, "ParticipantLoanOutstandingBalancePrincipal", ref DiscountAmountValue);
        XmlHelper.ReadDecimal(document, "ParticipantLoanOutstandingBalanceInterest", ref ShippingFeeValue);
        XmlHelper.ReadDecimal(document, "TotalExceptionsDistributionsBalance", ref BalanceValue);
        XmlHelper.ReadText(document, "CurInfoCode_Provider_String", ref CurrencyText, true);
        XmlHelper.ReadText(document, "AtRiskInfoCode_Provider_String", ref LanguageText, true);
        XmlHelper.ReadInt(document, "ParticipantState", ref YearValue);
        XmlHelper.ReadInt(document, "ParticipantCountry", ref MonthValue);
        // This is the only ReadText call whose last argument is false.
        XmlHelper.ReadText(document, "ParticipantType", ref ExtraXmlText, false);
        XmlHelper.ReadInt(document, "VestingPercentageInWholeNumbers", ref GenerationValue);
        XmlHelper.ReadString(document, "BenefitStatement", ref TaxCodeText);
        XmlHelper.ReadString(document, "SPDS", ref RegistrationText);
        XmlHelper.ReadString(document, "QDIA", ref ContractText);
        XmlHelper.ReadString(document, "EoyRequestStatement", ref ProjectText);
        XmlHelper.ReadString(document, "NomineeForm", ref OrderText);
        XmlHelper.ReadString(document, "READOC", ref BatchText);
        XmlHelper.ReadString(document, "RepaymentNotification", ref AccountText);
        XmlHelper.ReadString(document, "DebitCardAppForm", ref CostCenterText);
        XmlHelper.ReadBool(document, "SecondaryMailToAddress", ref IsFinalFlag);
        // Every section is built from the root element, so each section class must locate its own
        // data inside the whole document.
        identity = new ReportSection(document.DocumentElement);
        contact = new FormField(document.DocumentElement);
        reference = new GroupSettings(document.DocumentElement);
        amount = new Notice(document.DocumentElement);
        tax = new ProtocolEntry(document.DocumentElement);
        note = new SeverityEntry(document.DocumentElement);
        schedule = new BoxSettings(document.DocumentElement);
        // The list is cleared first, so loading a second document replaces the old fragments
        // instead of adding to them.
        ParsedFragmentList.Clear();
        // GetElementsByTagName matches at any depth, so IncludeBenefitInitiatives elements count
        // wherever they sit in the tree.
        foreach (object node in document.GetElementsByTagName("IncludeBenefitInitiatives"))
        {
            InventoryItem item;
            // Each match is reparsed from its OuterXml text. A node that TryParseItem rejects is
            // skipped without changing Status. For example, three matches with one rejected leave
            // two items.
            if (InventoryItem.TryParseItem(((XmlNode)node).OuterXml, out item))
                ParsedFragmentList.Add(item);
        }
        return true;
    }

    /// <summary>
    /// Returns whatever protector is current at call time. Each request therefore picks up a
    /// replacement installed through Locale.
    /// </summary>
    protected KeyProtector GetKeyProtector()
    {
        return keyProtector;
    }

    /// <summary>
    /// Reads the file and hands its text to Load. Sealed files are decrypted first with the
    /// protector's KeyName. It returns false, with Status describing why, if a gate blocks the
    /// call, a read fails or Load fails.
    /// </summary>
    public bool LoadFile(string path)
    {
        // With a 9003 or 9002 status already set, it returns false and leaves Status untouched.
        if (9003 == Status.ErrorCode || 9002 == Status.ErrorCode)
            return false;
        // Unlike the matching check in Load, this path also writes 9020 into Status, so a
        // read-only protector is reported even when Status was 0.
        if (Status.ErrorCode == 9020 || keyProtector.IsReadOnly)
        {
            Status = new ServiceException(9020);
            return false;
        }
        bool result = false;
        try
        {
            // The SealedFile checks decide the path. Only a sealed file whose ReadPayload succeeds
            // passes its decrypted Text to Load; otherwise the file's own Error becomes Status.
            if (SealedFile.IsSealedFile(path))
            {
                SealedFile file = new SealedFile(path, keyProtector.KeyName);
                if (!file.ReadPayload())
                    Status = file.Error;
                else
                    result = Load(file.Text);
            }
            else
                result = Load(System.IO.File.ReadAllText(path));
        }
        catch (Exception ex)
        {
            result = false;
            Status = new ServiceException(9200, ex);
        }
        return result;
    }
    /// <summary>
    /// Parses and validates the XML through a DocumentLoader, then applies it with ApplyXml. Both
    /// flags are cleared before any check, so an early return leaves them false.
    /// </summary>
    public virtual bool Load(string xml)
    {
        IsLoaded = false;
        IsValidated = false;
        if (9003 == Status.ErrorCode || 9002 == Status.ErrorCode)
            return false;
        // This gate returns false without changing Status, so a caller going through Load directly
        // sees the earlier Status value.
        if (Status.ErrorCode == 9020 || keyProtector.IsReadOnly)
            return false;
        DocumentLoader loader = new DocumentLoader(keyProtector, xml);
        // Validation stays at the loader's default unless the document was created with
        // validateSchema false.
        if (!ValidateSchema)
            loader.Validation = ValidationMode.None;
        if (!loader.Load())
        {
            // The lookup runs on the loader's SourceDocument after the load has failed. It selects
            // only a CONFIGURATION element whose TAG attribute equals 'HIDE EXCEPTIONS TO IXSAVEX'
            // exactly.
            XmlNode configNode = loader.SourceDocument.SelectSingleNode("QFORM/Procuration/CONFIGURATION[@TAG='HIDE EXCEPTIONS TO IXSAVEX' ]");
            // Loading failed. The status becomes 9226 only when all of these hold: the protector
            // level is Restricted, the backup was not restored, and the CONFIGURATION node tagged
            // 'HIDE EXCEPTIONS TO IXSAVEX' is either missing or has a value that differs from
            // "IXSAVEX" (compared case-insensitively). In every other case the loader's own error
            // is kept.
            if (loader.Protector.Settings.Mode == ProtectionLevel.Restricted && loader.Backup != BackupState.Restored && configNode == null || loader.Protector.Settings.Mode == ProtectionLevel.Restricted && loader.Backup != BackupState.Restored && configNode != null && string.Compare(configNode.Value, "IXSAVEX", StringComparison.OrdinalIgnoreCase) != 0)
                Status = new ServiceException(9226);
            else
                Status = loader.Error;
            // On failure, the fields, sections and LoadedXml keep their previous values, because
            // ApplyXml is never reached.
            return false;
        }
        // The flags are set before ApplyXml runs, and LoadedXml then holds the loader's parsed
        // document.
        IsLoaded = true;
        IsValidated = true;
        LoadedXml = loader.Document;
        return ApplyXml(LoadedXml);
    }

    /// <summary>
    /// Writes content as given. Sealed targets are encrypted through SealedFile using the
    /// protector's KeyName, and plain targets are written as text. Unlike LoadFile, it does not
    /// check Status or IsReadOnly first.
    /// </summary>
    public virtual bool SaveFile(string path, string content)
    {
        try
        {
            if (SealedFile.IsSealedFile(path))
            {
                SealedFile file = new SealedFile(path, keyProtector.KeyName);
                // A failed Write copies the file's Error into Status and returns before
                // ReleaseHandle is reached.
                if (!file.Write(content))
                {
                    Status = file.Error;
                    return false;
                }
            }
            else
                System.IO.File.WriteAllText(path, content);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9200, ex);
            return false;
        }
        // This runs in its own try block. Once the content has been written, a failure in
        // ReleaseHandle is ignored and the save still returns true.
        try
        {
            StorageHelper.ReleaseHandle(path);
        }
        catch (Exception)
        {
        }
        return true;
    }

    /// <summary>
    /// Builds a new document rooted at RetirementServices_Procuration with a config/General path,
    /// and adds each value as a child of General. Values are read through the virtual properties,
    /// not the fields, so an override's values are what get serialized.
    /// </summary>
    internal virtual XmlDocument CreateDocument()
    {
        XmlDocument document = XmlHelper.CreateDocument("RetirementServices_Procuration");
        XmlElement config = XmlHelper.AddElement(ref document, "config", "");
        XmlElement general = XmlHelper.AddChildElement(ref document, ref config, "General", "");
        // Strings are written only when non-empty. For example, an empty Title produces no
        // Procuration_ID element at all.
        if (!string.IsNullOrEmpty(Title))
            XmlHelper.AddChildElement(ref document, ref general, "Procuration_ID", Title);
        // Account_ID and Customer_ID are written even when their values are 0.
        XmlHelper.AddIntChild(ref document, ref general, "Account_ID", Sequence);
        if (!string.IsNullOrEmpty(Code))
            XmlHelper.AddChildElement(ref document, ref general, "Alias", Code);
        XmlHelper.AddIntChild(ref document, ref general, "Customer_ID", Revision);
        // These two elements are always written, and their values come from the Amount and Tax
        // sections, not from the flat fields.
        XmlHelper.AddIntChild(ref document, ref general, "CustomerNumber", Amount.Rank);
        XmlHelper.AddIntChild(ref document, ref general, "FIComments", Tax.Priority);
        if (!string.IsNullOrEmpty(ProcessId))
            XmlHelper.AddChildElement(ref document, ref general, "PlanName", ProcessId);
        if (!string.IsNullOrEmpty(Remark))
            XmlHelper.AddChildElement(ref document, ref general, "PlanType", Remark);
        // DateTime.MinValue marks an unset date, so a date equal to it is never written.
        if (StartDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "LeaveStartDate", StartDate);
        if (EndDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "LeaveEndDate", EndDate);
        if (ReviewDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "SurrenderDate", ReviewDate);
        if (!string.IsNullOrEmpty(PrimaryName))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText1", PrimaryName);
        if (!string.IsNullOrEmpty(SecondaryName))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText2", SecondaryName);
        if (!string.IsNullOrEmpty(Street))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText3", Street);
        if (!string.IsNullOrEmpty(City))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText4", City);
        if (!string.IsNullOrEmpty(Region))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText5", Region);
        if (!string.IsNullOrEmpty(PostalCode))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText6", PostalCode);
        if (!string.IsNullOrEmpty(CountryCode))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText7", CountryCode);
        if (!string.IsNullOrEmpty(Phone))
            XmlHelper.AddChildElement(ref document, ref general, "CustomText8", Phone);
        if (!string.IsNullOrEmpty(Email))
            XmlHelper.AddChildElement(ref document, ref general, "CurInfoCode_Provider_String", Email);
        if (!string.IsNullOrEmpty(Website))
            XmlHelper.AddChildElement(ref document, ref general, "AtRiskInfoCode_Provider_String", Website);
        // From here on, a numeric value of exactly 0 is treated as unset and produces no element,
        // so a genuine zero cannot appear in the output.
        if (TotalLines != 0)
            XmlHelper.AddIntChild(ref document, ref general, "CurInfoCode", TotalLines);
        if (LineCount != 0)
            XmlHelper.AddIntChild(ref document, ref general, "AtRiskInfoCode", LineCount);
        if (ItemCount != 0)
            XmlHelper.AddIntChild(ref document, ref general, "ERInfoCode", ItemCount);
        if (PageCount != 0)
            XmlHelper.AddIntChild(ref document, ref general, "ParticipantLoanOutstandingCount", PageCount);
        if (Priority != 0)
            XmlHelper.AddIntChild(ref document, ref general, "ParticipantLoanDefaultCount", Priority);
        if (DueDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "DOB", DueDate);
        if (IssueDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "DateHired", IssueDate);
        if (PaymentDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "DateDistROP", PaymentDate);
        if (CancelDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "DateOfTermination", CancelDate);
        if (ExpiryDate != System.DateTime.MinValue)
            XmlHelper.AddDateChild(ref document, ref general, "DistributionEffectiveDate", ExpiryDate);
        // Decimals use the same rule: 0.0M is omitted, and any other value, negatives included, is
        // written.
        if (SubTotal != 0.0M)
            XmlHelper.AddDecimalChild(ref document, ref general, "NextYearProjBal", SubTotal);
        if (TaxAmount != 0.0M)
            XmlHelper.AddDecimalChild(ref document, ref general, "TotalBenefitBalance", TaxAmount);
        if (DiscountAmount != 0.0M)
            XmlHelper.AddDecimalChild(ref document, ref general, "ParticipantLoanOutstandingBalancePrincipal", DiscountAmount);
        if (ShippingFee != 0.0M)
            XmlHelper.AddDecimalChild(ref document, ref general, "ParticipantLoanOutstandingBalanceInterest", ShippingFee);
        if (Balance != 0.0M)
            XmlHelper.AddDecimalChild(ref document, ref general, "TotalExceptionsDistributionsBalance", Balance);
        if (!string.IsNullOrEmpty(Currency))
            XmlHelper.AddChildElement(ref document, ref general, "ParticipantState", Currency);
        if (!string.IsNullOrEmpty(Language))
            XmlHelper.AddChildElement(ref document, ref general, "ParticipantCountry", Language);
        if (Year != 0)
            XmlHelper.AddIntChild(ref document, ref general, "VestingPercentageInWholeNumbers", Year);
        if (Month != 0)
            XmlHelper.AddIntChild(ref document, ref general, "ParticipantType", Month);
        // A parseable value becomes nested elements inside a CustomFields element. Anything else
        // becomes that element's text. For example, "<a>1</a>" nests an a element, while "a<b" is
        // kept as the literal text.
        if (!string.IsNullOrEmpty(ExtraXmlText))
        {
            bool isValidXml = true;
            XmlDocument extraDocument = new XmlDocument();
            // With XmlResolver set to null, external DTDs and entities in the fragment are not
            // fetched while parsing.
            extraDocument.XmlResolver = null;
            try
            {
                extraDocument.LoadXml(ExtraXmlText);
            }
            catch
            {
                isValidXml = false;
            }
            if (isValidXml)
            {
                // The merge goes into a fresh CustomFields document first, so the fragment's own
                // root ends up beneath a CustomFields element under General.
                XmlDocument customFields = XmlHelper.CreateDocument("CustomFields");
                XmlHelper.MergeDocument(ref customFields, extraDocument);
                XmlHelper.AppendDocumentTo(ref document, ref general, customFields);
            }
            else
                XmlHelper.AddChildElement(ref document, ref general, "CustomFields", ExtraXmlText);
        }
        if (Generation != 0)
            XmlHelper.AddIntChild(ref document, ref general, "Balance_ID", Generation);
        if (!string.IsNullOrEmpty(TaxCode))
            XmlHelper.AddChildElement(ref document, ref general, "BenefitStatement", TaxCode);
        if (!string.IsNullOrEmpty(RegistrationCode))
            XmlHelper.AddChildElement(ref document, ref general, "SPDS", RegistrationCode);
        if (!string.IsNullOrEmpty(ContractNumber))
            XmlHelper.AddChildElement(ref document, ref general, "QDIA", ContractNumber);
        if (!string.IsNullOrEmpty(ProjectCode))
            XmlHelper.AddChildElement(ref document, ref general, "EoyRequestStatement", ProjectCode);
        if (!string.IsNullOrEmpty(OrderNumber))
            XmlHelper.AddChildElement(ref document, ref general, "NomineeForm", OrderNumber);
        if (!string.IsNullOrEmpty(BatchNumber))
            XmlHelper.AddChildElement(ref document, ref general, "READOC", BatchNumber);
        if (!string.IsNullOrEmpty(AccountCode))
            XmlHelper.AddChildElement(ref document, ref general, "RepaymentNotification", AccountCode);
        if (!string.IsNullOrEmpty(CostCenter))
            XmlHelper.AddChildElement(ref document, ref general, "DebitCardAppForm", CostCenter);
        // Written only when true, as the text produced by bool.ToString(), which is "True".
        if (IsFinal)
            XmlHelper.AddChildElement(ref document, ref general, "SecondaryMailToAddress", IsFinal.ToString());
        // The sections are appended after all flat values, in the same order in which ApplyXml
        // rebuilds them.
        XmlHelper.AppendDocumentTo(ref document, ref general, Identity.ToXml());
        XmlHelper.AppendDocumentTo(ref document, ref general, Contact.ToXml());
        XmlHelper.AppendDocumentTo(ref document, ref general, Reference.ToXml());
        XmlHelper.AppendDocumentTo(ref document, ref general, Amount.ToXml());
        XmlHelper.AppendDocumentTo(ref document, ref general, Tax.ToXml());
        XmlHelper.AppendDocumentTo(ref document, ref general, Note.ToXml());
        XmlHelper.AppendDocumentTo(ref document, ref general, Schedule.ToXml());
        return document;
    }

    /// <summary>
    /// This is the value copied into every request's UseEncryption.
    /// </summary>
    internal bool IsOnline
    {
        get
        {
            return IsOnlineMode;
        }
    }
    public int Version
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
    public string Channel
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
    public string Remark
    {
        get
        {
            return RemarkText;
        }
        set
        {
            RemarkText = value;
        }
    }
    /// <summary>
    /// The getter returns the protector's KeyName. The setter builds a new KeyProtector with the
    /// given name but the same KeyBlob and IvBlob. Requests built afterwards use the new protector;
    /// its LastError is not copied into Status.
    /// </summary>
    public string Locale
    {
        get
        {
            return keyProtector.KeyName;
        }
        set
        {
            keyProtector = new KeyProtector(value, keyProtector.KeyBlob, keyProtector.IvBlob);
        }
    }
    /// <summary>
    /// Virtual, so every internal assignment to Status goes through any override.
    /// </summary>
    public virtual ServiceException Status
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
    /// <summary>
    /// Like the other data properties below, the getter returns the backing field that ApplyXml
    /// filled, and the setter always throws in this class.
    /// </summary>
    public virtual string Title
    {
        get
        {
            return DocumentTitle;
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
    public virtual string Code
    {
        get
        {
            return CodeText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual int Revision
    {
        get
        {
            return RevisionNumber;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    /// <summary>
    /// The same value backs several requests. SendDeviceInfo, ProcessDeviceInfoResponse,
    /// RequestLicense and TryLoadFromNode overwrite it. RequestVersion, RequestCertificate, Logout
    /// and SendHeartbeat refuse to run while it is empty.
    /// </summary>
    public virtual string ProcessId
    {
        get
        {
            return ProcessIdText;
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
            return StartDateRaw;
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
            return EndDateRaw;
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
            return ReviewDateRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string PrimaryName
    {
        get
        {
            return PrimaryNameRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string SecondaryName
    {
        get
        {
            return SecondaryNameRaw;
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
            return StreetRaw;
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
            return CityRaw;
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
            return RegionRaw;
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
            return PostalCodeRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string CountryCode
    {
        get
        {
            return CountryCodeRaw;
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
            return PhoneRaw;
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
            return EmailRaw;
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
            return WebsiteRaw;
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
            return DueDateRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual DateTime IssueDate
    {
        get
        {
            return IssueDateRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual DateTime PaymentDate
    {
        get
        {
            return PaymentDateRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual DateTime CancelDate
    {
        get
        {
            return CancelDateRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual DateTime ExpiryDate
    {
        get
        {
            return ExpiryDateRaw;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual int TotalLines
    {
        get
        {
            return TotalLinesValue;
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
    public virtual int Priority
    {
        get
        {
            return PriorityValue;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual decimal SubTotal
    {
        get
        {
            return SubTotalValue;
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
    public virtual decimal ShippingFee
    {
        get
        {
            return ShippingFeeValue;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual decimal Balance
    {
        get
        {
            return BalanceValue;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string Currency
    {
        get
        {
            return CurrencyText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string Language
    {
        get
        {
            return LanguageText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual int Year
    {
        get
        {
            return YearValue;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual int Month
    {
        get
        {
            return MonthValue;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    /// <summary>
    /// CreateDocument reads ExtraXmlText directly rather than this property, so an override of
    /// ExtraXml does not change what is serialized.
    /// </summary>
    public virtual string ExtraXml
    {
        get
        {
            return ExtraXmlText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual int Generation
    {
        get
        {
            return GenerationValue;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string TaxCode
    {
        get
        {
            return TaxCodeText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string RegistrationCode
    {
        get
        {
            return RegistrationText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string ContractNumber
    {
        get
        {
            return ContractText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string ProjectCode
    {
        get
        {
            return ProjectText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string OrderNumber
    {
        get
        {
            return OrderText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string BatchNumber
    {
        get
        {
            return BatchText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string AccountCode
    {
        get
        {
            return AccountText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual string CostCenter
    {
        get
        {
            return CostCenterText;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual bool IsFinal
    {
        get
        {
            return IsFinalFlag;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    /// <summary>
    /// The section getters return the live objects, so callers edit the section in place. Only the
    /// setters throw.
    /// </summary>
    public virtual ReportSection Identity
    {
        get
        {
            return identity;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual FormField Contact
    {
        get
        {
            return contact;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual GroupSettings Reference
    {
        get
        {
            return reference;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual Notice Amount
    {
        get
        {
            return amount;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual ProtocolEntry Tax
    {
        get
        {
            return tax;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual SeverityEntry Note
    {
        get
        {
            return note;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    public virtual BoxSettings Schedule
    {
        get
        {
            return schedule;
        }
        set
        {
            throw new InvalidOperationException("Can't set property from parent class");
        }
    }
    /// <summary>
    /// The setter allows the caller to restore an id, so a response can be processed with the same
    /// id its request was built with.
    /// </summary>
    public string SessionId
    {
        get
        {
            return SessionKey;
        }
        set
        {
            SessionKey = value;
        }
    }
    /// <summary>
    /// Requests built or responses processed after this call carry the new GUID string in
    /// RequestGuid.
    /// </summary>
    public void RenewSessionId()
    {
        SessionId = Guid.NewGuid().ToString();
    }
    /// <summary>
    /// This is the offline half of the device-info exchange: it returns the request XML without
    /// sending it. Version goes into Count, Channel into VersionText and Remark into Reason. On
    /// failure it returns "" and Status holds the request's LastError.
    /// </summary>
    public virtual string BuildDeviceInfoRequest(int priority, string subject)
    {
        DeviceInfoRequest request = new DeviceInfoRequest(GetKeyProtector());
        request.Priority = priority;
        request.Subject = subject;
        request.Count = Version;
        request.VersionText = Channel;
        request.Reason = Remark;
        // The payload is attached only when there are active fragments. With none, Payload keeps
        // the request's default.
        if (ActiveFragmentList.Count > 0)
            request.Payload = InventoryItem.BuildDocument(ActiveFragmentList);
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        string xml = request.GetProcessedXml();
        if (string.IsNullOrEmpty(xml))
        {
            Status = request.LastError;
            return "";
        }
        return xml;
    }
    /// <summary>
    /// The overloads without a priority pass Sequence as the priority.
    /// </summary>
    public virtual bool SendDeviceInfo(string subject, string serviceUrl)
    {
        return SendDeviceInfo(Sequence, subject, serviceUrl);
    }
    public virtual bool SendDeviceInfo(string subject, DeviceXmlLoader client)
    {
        return SendDeviceInfo(Sequence, subject, client);
    }
    /// <summary>
    /// Creating the client and setting its URL both happen inside the try. A failure there becomes
    /// status 9100, and no request is made.
    /// </summary>
    public virtual bool SendDeviceInfo(int priority, string subject, string serviceUrl)
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
            client.ServiceUrl = serviceUrl;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return SendDeviceInfo(priority, subject, client);
    }
    /// <summary>
    /// The online path sets the same fields as BuildDeviceInfoRequest plus Client, but does not set
    /// RequestGuid. After RunRequest succeeds, the request's Comment becomes ProcessId, which makes
    /// the ProcessId-gated calls possible.
    /// </summary>
    public virtual bool SendDeviceInfo(int priority, string subject, DeviceXmlLoader client)
    {
        DeviceInfoRequest request = new DeviceInfoRequest(GetKeyProtector());
        request.Priority = priority;
        request.Subject = subject;
        request.Count = Version;
        request.VersionText = Channel;
        request.Reason = Remark;
        if (ActiveFragmentList.Count > 0)
            request.Payload = InventoryItem.BuildDocument(ActiveFragmentList);
        request.Client = client;
        request.UseEncryption = IsOnline;
        if (!request.RunRequest())
        {
            Status = request.LastError;
            return false;
        }
        ProcessIdText = request.Comment;
        return true;
    }
    /// <summary>
    /// Parses the response text with no resolver. Malformed XML becomes status 9001, and the root
    /// element goes to the node overload.
    /// </summary>
    public virtual bool ProcessDeviceInfoResponse(string xml)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }
        return ProcessDeviceInfoResponse(document.DocumentElement);
    }
    /// <summary>
    /// Processes a device-info response against the current SessionId and IsOnline. On success, the
    /// request's Comment replaces ProcessId, just as in the online path.
    /// </summary>
    public virtual bool ProcessDeviceInfoResponse(XmlNode node)
    {
        DeviceInfoRequest request = new DeviceInfoRequest(GetKeyProtector());
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        if (!request.ProcessXml(ref node))
        {
            Status = request.LastError;
            return false;
        }
        ProcessIdText = request.Comment;
        return true;
    }
    /// <summary>
    /// Sends ProcessId as Name without checking it for emptiness, unlike RequestVersion.
    /// </summary>
    public virtual string BuildVersionRequest()
    {
        VersionRequest request = new VersionRequest(GetKeyProtector());
        request.Name = ProcessId;
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        request.VersionText = Channel;
        string xml = request.GetProcessedXml();
        if (string.IsNullOrEmpty(xml))
        {
            Status = request.LastError;
            return "";
        }
        return xml;
    }
    /// <summary>
    /// Uses a new client whose ServiceUrl is left at its default.
    /// </summary>
    public virtual bool RequestVersion(ref string secret)
    {
        return RequestVersion(new VersionXmlLoader(), ref secret);
    }
    public virtual bool RequestVersion(string serviceUrl, ref string secret)
    {
        VersionXmlLoader client;
        try
        {
            client = new VersionXmlLoader();
            client.ServiceUrl = serviceUrl;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return RequestVersion(client, ref secret);
    }
    /// <summary>
    /// The secret is cleared first, so every failure path returns "" to the caller. With no
    /// ProcessId it fails with 9009 and makes no request. On success, the secret comes from the
    /// request's Secret.
    /// </summary>
    public virtual bool RequestVersion(VersionXmlLoader client, ref string secret)
    {
        secret = "";
        if (string.IsNullOrEmpty(ProcessId))
        {
            Status = new ServiceException(9009);
            return false;
        }
        VersionRequest request = new VersionRequest(GetKeyProtector());
        request.Name = ProcessId;
        request.Client = client;
        request.UseEncryption = IsOnline;
        request.VersionText = Channel;
        if (!request.RunRequest())
        {
            Status = request.LastError;
            return false;
        }
        secret = request.Secret;
        return true;
    }
    /// <summary>
    /// Parses the text with no resolver; malformed XML gives status 9001. The root element then
    /// goes to the node overload.
    /// </summary>
    public virtual bool TryImport(string xml, ref string secret)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }
        return TryImport(document.DocumentElement, ref secret);
    }
    /// <summary>
    /// Processes a version response. The secret argument is changed only on success, so a failed
    /// call leaves the caller's value as it was.
    /// </summary>
    public virtual bool TryImport(XmlNode node, ref string secret)
    {
        VersionRequest request = new VersionRequest(GetKeyProtector());
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        if (!request.ProcessXml(ref node))
        {
            Status = request.LastError;
            return false;
        }
        secret = request.Secret;
        return true;
    }
    /// <summary>
    /// In license requests, Version goes into Width and Remark into Caption, and the active
    /// fragments are attached as payload when any exist. It returns "" with Status set on failure.
    /// </summary>
    public virtual string BuildLicenseRequest(int level, string title)
    {
        DeviceLicenseRequest request = new DeviceLicenseRequest(GetKeyProtector());
        request.Level = level;
        request.Title = title;
        request.Width = Version;
        request.VersionText = Channel;
        request.Caption = Remark;
        request.RequestGuid = SessionId;
        if (ActiveFragmentList.Count > 0)
            request.Payload = InventoryItem.BuildDocument(ActiveFragmentList);
        request.UseEncryption = IsOnline;
        string xml = request.GetProcessedXml();
        if (string.IsNullOrEmpty(xml))
        {
            Status = request.LastError;
            return "";
        }
        return xml;
    }
    /// <summary>
    /// These two overloads pass Sequence as the level.
    /// </summary>
    public virtual bool RequestLicense(string title, string serviceUrl, ref string footer)
    {
        return RequestLicense(Sequence, title, serviceUrl, ref footer);
    }
    public virtual bool RequestLicense(string title, DeviceXmlLoader client, ref string footer)
    {
        return RequestLicense(Sequence, title, client, ref footer);
    }
    /// <summary>
    /// Client construction or URL failure becomes status 9100 before any request is made.
    /// </summary>
    public virtual bool RequestLicense(int level, string title, string serviceUrl, ref string footer)
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
            client.ServiceUrl = serviceUrl;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return RequestLicense(level, title, client, ref footer);
    }
    /// <summary>
    /// Uses a new client with its default ServiceUrl.
    /// </summary>
    public virtual bool RequestLicense(int level, string title, ref string footer)
    {
        return RequestLicense(level, title, new DeviceXmlLoader(), ref footer);
    }
    /// <summary>
    /// The footer is cleared first, so failures return "". On success, the request's Tooltip
    /// replaces ProcessId and its Footer is handed back.
    /// </summary>
    public virtual bool RequestLicense(int level, string title, DeviceXmlLoader client, ref string footer)
    {
        footer = "";
        DeviceLicenseRequest request = new DeviceLicenseRequest(GetKeyProtector());
        request.Level = level;
        request.Title = title;
        request.Width = Version;
        request.VersionText = Channel;
        request.Caption = Remark;
        request.RequestGuid = SessionId;
        if (ActiveFragmentList.Count > 0)
            request.Payload = InventoryItem.BuildDocument(ActiveFragmentList);
        request.Client = client;
        request.UseEncryption = IsOnline;
        if (!request.RunRequest())
        {
            Status = request.LastError;
            return false;
        }
        ProcessIdText = request.Tooltip;
        footer = request.Footer;
        return true;
    }
    /// <summary>
    /// Parses a license response with no resolver; malformed text gives status 9001.
    /// </summary>
    public virtual bool TryLoadFromNode(string xml, ref string footer)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }
        return TryLoadFromNode(document.DocumentElement, ref footer);
    }
    /// <summary>
    /// Mirrors the online license result: Tooltip becomes ProcessId and Footer is returned. The
    /// footer is reset to "" before processing.
    /// </summary>
    public virtual bool TryLoadFromNode(XmlNode node, ref string footer)
    {
        footer = "";
        DeviceLicenseRequest request = new DeviceLicenseRequest(GetKeyProtector());
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        if (!request.ProcessXml(ref node))
        {
            Status = request.LastError;
            return false;
        }
        ProcessIdText = request.Tooltip;
        footer = request.Footer;
        return true;
    }
    /// <summary>
    /// ProcessId goes into Serial and Channel into Label, and there is no empty-ProcessId check. It
    /// returns "" with Status set on failure.
    /// </summary>
    public virtual string BuildCertificateRequest()
    {
        CertificateRequest request = new CertificateRequest(GetKeyProtector());
        request.Serial = ProcessId;
        request.Label = Channel;
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        string xml = request.GetProcessedXml();
        if (string.IsNullOrEmpty(xml))
        {
            Status = request.LastError;
            return "";
        }
        return xml;
    }
    /// <summary>
    /// Only the client's construction sits in the try; no URL is set.
    /// </summary>
    public virtual bool RequestCertificate()
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return RequestCertificate(client);
    }
    public virtual bool RequestCertificate(string serviceUrl)
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
            client.ServiceUrl = serviceUrl;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return RequestCertificate(client);
    }
    /// <summary>
    /// Fails with 9009 before making any request when ProcessId is empty. A successful certificate
    /// request leaves ProcessId and every other field unchanged.
    /// </summary>
    public virtual bool RequestCertificate(DeviceXmlLoader client)
    {
        if (string.IsNullOrEmpty(ProcessId))
        {
            Status = new ServiceException(9009);
            return false;
        }
        CertificateRequest request = new CertificateRequest(GetKeyProtector());
        request.Serial = ProcessId;
        request.Label = Channel;
        request.Client = client;
        request.UseEncryption = IsOnline;
        if (!request.RunRequest())
        {
            Status = request.LastError;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Malformed response text gives status 9001 before any processing.
    /// </summary>
    public virtual bool ProcessCertificateResponse(string xml)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }
        return ProcessCertificateResponse(document.DocumentElement);
    }
    /// <summary>
    /// Checks a certificate response against the current SessionId. It only reports success or
    /// failure; nothing from the response is stored here.
    /// </summary>
    public virtual bool ProcessCertificateResponse(XmlNode node)
    {
        CertificateRequest request = new CertificateRequest(GetKeyProtector());
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        if (!request.ProcessXml(ref node))
        {
            Status = request.LastError;
            return false;
        }
        return true;
    }
    /// <summary>
    /// ProcessId is sent as Nonce. Like the other Build methods, it returns "" and sets Status on
    /// failure.
    /// </summary>
    public virtual string BuildLogoutRequest()
    {
        LogoutRequest request = new LogoutRequest(GetKeyProtector());
        request.Nonce = ProcessId;
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        string xml = request.GetProcessedXml();
        if (string.IsNullOrEmpty(xml))
        {
            Status = request.LastError;
            return "";
        }
        return xml;
    }
    /// <summary>
    /// Creates a default client; a construction failure becomes status 9100.
    /// </summary>
    public virtual bool Logout()
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return Logout(client);
    }
    public virtual bool Logout(string serviceUrl)
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
            client.ServiceUrl = serviceUrl;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return Logout(client);
    }
    /// <summary>
    /// Requires a non-empty ProcessId (otherwise 9009). A successful logout does not clear
    /// ProcessId or SessionId.
    /// </summary>
    public virtual bool Logout(DeviceXmlLoader client)
    {
        if (string.IsNullOrEmpty(ProcessId))
        {
            Status = new ServiceException(9009);
            return false;
        }
        LogoutRequest request = new LogoutRequest(GetKeyProtector());
        request.Nonce = ProcessId;
        request.Client = client;
        request.UseEncryption = IsOnline;
        if (!request.RunRequest())
        {
            Status = request.LastError;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Despite its name, this processes a logout response. Malformed text gives status 9001.
    /// </summary>
    public virtual bool ReadFromNode(string xml)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }
        return ReadFromNode(document.DocumentElement);
    }
    /// <summary>
    /// Runs the logout response through a LogoutRequest with the current SessionId. Nothing from
    /// the response is stored.
    /// </summary>
    public virtual bool ReadFromNode(XmlNode node)
    {
        LogoutRequest request = new LogoutRequest(GetKeyProtector());
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        if (!request.ProcessXml(ref node))
        {
            Status = request.LastError;
            return false;
        }
        return true;
    }
    /// <summary>
    /// ProcessId is sent as Identifier, along with the caller's revision, without checking
    /// ProcessId for emptiness.
    /// </summary>
    public virtual string BuildHeartbeatRequest(int revision)
    {
        HeartbeatRequest request = new HeartbeatRequest(GetKeyProtector());
        request.Identifier = ProcessId;
        request.Revision = revision;
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        string xml = request.GetProcessedXml();
        if (string.IsNullOrEmpty(xml))
        {
            Status = request.LastError;
            return "";
        }
        return xml;
    }
    public virtual bool SendHeartbeat(int revision)
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return SendHeartbeat(client, revision);
    }
    public virtual bool SendHeartbeat(string serviceUrl, int revision)
    {
        DeviceXmlLoader client;
        try
        {
            client = new DeviceXmlLoader();
            client.ServiceUrl = serviceUrl;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9100, ex);
            return false;
        }
        return SendHeartbeat(client, revision);
    }
    /// <summary>
    /// Requires a non-empty ProcessId (otherwise 9009), then sends the heartbeat with the given
    /// revision. The reply changes no fields.
    /// </summary>
    public virtual bool SendHeartbeat(DeviceXmlLoader client, int revision)
    {
        if (string.IsNullOrEmpty(ProcessId))
        {
            Status = new ServiceException(9009);
            return false;
        }
        HeartbeatRequest request = new HeartbeatRequest(GetKeyProtector());
        request.Identifier = ProcessId;
        request.Revision = revision;
        request.Client = client;
        request.UseEncryption = IsOnline;
        if (!request.RunRequest())
        {
            Status = request.LastError;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Malformed response text gives status 9001.
    /// </summary>
    public virtual bool ProcessHeartbeatResponse(string xml)
    {
        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }
        return ProcessHeartbeatResponse(document.DocumentElement);
    }
    /// <summary>
    /// Validates the heartbeat response against the current SessionId and IsOnline; success stores
    /// nothing.
    /// </summary>
    public virtual bool ProcessHeartbeatResponse(XmlNode node)
    {
        HeartbeatRequest request = new HeartbeatRequest(GetKeyProtector());
        request.RequestGuid = SessionId;
        request.UseEncryption = IsOnline;
        if (!request.ProcessXml(ref node))
        {
            Status = request.LastError;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers are seen by MatchCount and the
    /// next ApplyXml clear.
    /// </summary>
    public List<InventoryItem> ParsedFragmentList
    {
        get
        {
            return ParsedFragments;
        }
    }
    public List<InventoryItem> ActiveFragmentList
    {
        get
        {
            return ActiveFragments;
        }
    }
    /// <summary>
    /// Counts the parsed items that have at least one equal item among the active ones, using
    /// InventoryItem's == operator. The break stops at the first match, so duplicates among active
    /// items add nothing, while duplicates among parsed items each count. For example, parsed [A,
    /// B, A] against active [A, C] gives 2.
    /// </summary>
    public int MatchCount
    {
        get
        {
            int count = 0;
            foreach (InventoryItem parsed in ParsedFragmentList)
            {
                foreach (InventoryItem active in ActiveFragmentList)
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
    /// <summary>
    /// Adds to the shared Sources list only. The new source's items reach ActiveFragments only when
    /// RefreshActiveFragments runs again.
    /// </summary>
    public void AddSource(InventorySource source)
    {
        Sources.Add(source);
    }
    /// <summary>
    /// Appends every item of every source without clearing the list first. For example, two sources
    /// with three items each give six entries after construction, and a second call makes twelve.
    /// </summary>
    public void RefreshActiveFragments()
    {
        foreach (InventorySource source in Sources)
        {
            foreach (InventoryItem item in source.GetItems())
                ActiveFragmentList.Add(item);
        }
    }
}
