/*
 * A FormDocument that also holds a list of TimestampedDocument records and a LastUpdated time.
 * Load and the node-import methods fill the document from a processed message and set LastUpdated.
 * Fetch turns the current document into a renewal message through a Decryptor, and Verify and
 * SaveTo consume that message. Verify, CountValid and AllValid run Write, Read or Delete over the
 * records and report failures through Status. CreateDocument adds a UTC timestamp and the active
 * fragment items to the base XML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

internal abstract class RecordStore : FormDocument
{
    /// <summary>
    /// Filled only by AddRecord or through the live Records list; nothing here removes entries.
    /// </summary>
    private List<TimestampedDocument> records = new List<TimestampedDocument>();
    /// <summary>
    /// Stays MinValue until ApplyXml reads a stored time or a node import succeeds; SaveTo and
    /// RetentionRule fail with 9205 when it lies in the future.
    /// </summary>
    private DateTime lastUpdated = DateTime.MinValue;

    public RecordStore(KeyProtector processingMode, bool persist, bool web, int availDays, string personalKey, List<InventorySource> knownReferenceTypes)
        :
        base(processingMode, persist, web, availDays, personalKey, knownReferenceTypes)
    {

    }


    public DateTime LastUpdated
    {
        get
        {
            return lastUpdated;
        }
    }

    public List<TimestampedDocument> Records
    {
        get
        {
            // Returns the live list, so callers that change it change the store directly.
            return records;
        }
    }

    protected override bool ApplyXml(XmlDocument xmlWkt)
    {
        bool rv = false;

        try
        {
            // Read before base.ApplyXml, so the timestamp can change even when the base step then
            // fails.
            XmlHelper.ReadDateTime(xmlWkt, Strings.GetString(33343), ref lastUpdated);

            rv = base.ApplyXml(xmlWkt);

            // These flags are set whatever base.ApplyXml returned, but an exception skips them.
            Identity.IsEditable = true;
            Contact.IsEditable = true;
            Reference.IsEditable = true;
            Amount.IsEditable = true;
            Tax.IsEditable = true;
        }
        catch (Exception ex)
        {
            // Any exception is reported as 9200 with the exception attached.
            Status = new ServiceException(9200, ex);
            return false;
        }

        return rv;
    }

    public override bool Load(string regMsg)
    {
        // Cleared first, so a failed load never leaves them true from a previous call.
        IsLoaded = false;
        IsValidated = false;

        // Stop if class constructor has failed
        if (9003 == Status.ErrorCode || 9002 == Status.ErrorCode)
            return false;

        // The message is processed with this store's key protector. Turning schema validation off
        // selects the mode without hardware buffering, and Strict is set in both cases.
        DocumentLoader msg = new DocumentLoader(base.GetKeyProtector(), regMsg);

        if (! this.ValidateSchema)
            msg.Mode = ValidationMode.NoBufferIdentifiableHardware;

        msg.Strict = true;

        if (!msg.Process())
        {
            // In subscription mode, outside the Registration state, when the processed document
            // lacks a certain node, the failure is reported as 9226 instead of the loader's own
            // error.
            if (msg.Protector.Settings.Mode == ProtectionLevel.Subscription && msg.State != BackupState.Registration && msg.Document.SelectSingleNode(Strings.GetString(33678)) == null)
                Status = new ServiceException(9226);
            else
                Status = msg.Error; // Failure message

            return false;
        }

        // IsLoaded and IsValidated become true before ApplyXml runs, so they stay true even if
        // applying the XML fails and Load returns false.
        LoadedXml = msg.ResultXml;

        IsLoaded = true;
        IsValidated = true;

        return ApplyXml(LoadedXml);
    }

    public override bool TryLoadFromNode(XmlNode xmlSource, ref string drirRegMsg)
    {
        if (!base.TryLoadFromNode(xmlSource, ref drirRegMsg))
            return false;

        try
        {
            // Calls the base class Load, not this class's override, so the DocumentLoader step
            // above is not used here.
            if (! base.Load(drirRegMsg))
            {
                Status = new ServiceException(9001);
                return false;
            }

            // Stamped in UTC only after a successful load, so a failure leaves the previous time.
            lastUpdated = DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }

        return true;
    }

    public override bool TryImport(XmlNode xmlSource, ref string drirRegMsg)
    {
        if (!base.TryImport(xmlSource, ref drirRegMsg))
            return false;

        try
        {
            if (!base.Load(drirRegMsg))
            {
                // Same sequence as TryLoadFromNode, starting from the base TryImport step.
                Status = new ServiceException(9001);
                return false;
            }

            lastUpdated = DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }

        return true;
    }

    public override bool ReadFromNode(XmlNode xmlSub)
    {
        bool rv = base.ReadFromNode(xmlSub);

        if (rv)
        {
            // After a successful read the process id is cleared and both dates are set to
            // yesterday at midnight, local time; e.g. any time on day D gives D-1 00:00.
            ProcessId = "";

            EndDate = System.DateTime.Now.AddDays(-1).Date;  
            ReviewDate = System.DateTime.Now.AddDays(-1).Date;
        }

        return rv;
    }

    public virtual bool Fetch(ref string drirRegMsg)
    {

        // 9020 persists: once it is set, every later call returns here without asking the key
        // protector again.
        if (9003 == Status.ErrorCode || 9002 == Status.ErrorCode || 9020 == Status.ErrorCode) // Stop if class constructor has failed or trying to renew inactive sub
            return false;

        if (base.GetKeyProtector().IsReadOnly)  // Stop if it is an inactive subscription
        {
            Status = new ServiceException(9020);
            return false;
        }

        XmlDocument xmlSub;

        try
        {
            xmlSub = new XmlDocument();
            // Built through the CreateDocument override below, so the XML includes the UTC
            // timestamp and the fragment items.
            xmlSub = this.CreateDocument();
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9001, ex);
            return false;
        }

        Decryptor regMsg = new Decryptor(base.GetKeyProtector(), xmlSub);

        // Schema validation on selects hardware buffering; off selects none.
        if (this.ValidateSchema)
            regMsg.Mode = ValidationMode.BufferIdentifiableHardware;
        else
            regMsg.Mode = ValidationMode.NoBufferIdentifiableHardware;

        regMsg.Feature = FeatureMode.RenewalRegistration;

        if (!regMsg.Process())
        {
            Status = regMsg.Error;

            return false;
        }
        else
        {
            // drirRegMsg is written only on success and keeps the caller's value on failure.
            drirRegMsg = regMsg.OutputText;
        }

        return true;
    }

    /// <summary>
    /// Appends without checking for null or duplicates.
    /// </summary>
    public void AddRecord(TimestampedDocument action)
    {
        records.Add(action);
    }

    public virtual bool Verify(out int actionCount, out int actionFailures)
    {
        return this.Verify(out actionCount, out actionFailures, false);
    }

    /// <summary>
    /// Returns true only when every record's Write accepts the renewal message; actionFailures
    /// counts those accepted writes. Example: with 3 records where the second write fails, the
    /// count is 2, the result is false, and Status holds the failing record's error.
    /// </summary>
    public virtual bool Verify(out int actionCount, out int actionFailures, bool expiredRegistered)
    {
        actionFailures = 0;

        actionCount = records.Count;

        // With no records nothing is fetched and the result is true.
        if (actionCount == 0)
            return true;

        string regMsg = "";

        // A failed Fetch returns false with actionFailures still 0 and Status set by Fetch.
        if (!Fetch(ref regMsg))
            return false;

        foreach (TimestampedDocument action in this.Records)
        {
            // Unless expiredRegistered is set, a record stamped in the future stops the loop with
            // 9205, so the two counts can no longer be equal.
            if (!expiredRegistered && action.Timestamp > DateTime.UtcNow)
            {
                Status = new ServiceException(9205);

                break;
            }

            if (action.Write(regMsg))
                actionFailures++;
            else
                Status = action.LastError;
        }

        return (actionFailures == actionCount);
    }

    public bool CountValid(out int actionCount, out int actionFailures)
    {

        // Like Verify, but uses each record's Read, needs no renewal message and skips the
        // timestamp test; Status ends with the last failing record's error.
        actionCount = records.Count;
        actionFailures = 0;

        if (actionCount == 0)
            return true;

        foreach (TimestampedDocument action in this.Records)
            if (action.Read())
                actionFailures++;
            else
                Status = action.LastError;

        return (actionFailures == actionCount);
    }

    public bool AllValid()
    {

        try
        {
            // Deletes records in order and stops at the first failure, leaving later ones
            // untouched; the list itself is not cleared, and an empty list returns true.
            foreach (TimestampedDocument action in this.Records)
            {
                if (!action.Delete())
                {
                    Status = action.LastError;
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            Status = new ServiceException(9209, ex);
            return false;
        }

        return true;
    }

    public bool SaveTo(string filePath)
    {

        // A LastUpdated in the future refuses the save with 9205 before any message is built.
        if (LastUpdated > DateTime.UtcNow)
        {
            Status = new ServiceException(9205);
            return false;
        }

        string regMsg = "";

        if (! Fetch(ref regMsg))
            return false;

        // The renewal message from Fetch is what base.SaveFile writes to filePath.
        return base.SaveFile(filePath, regMsg);

    }

    public bool WriteRecord(TimestampedDocument action, string filePath)
    {
        try
        {
            // WriteAllText replaces any existing file and writes UTF-8 without a byte order mark.
            File.WriteAllText(filePath, action.Content);

            try
            {
                // Errors from releasing the handle are ignored; by this point the content has
                // already been written.
                StorageHelper.ReleaseHandle(filePath);
            }
            catch (Exception)
            {
            }

        }
        catch (Exception ex)
        {
            Status = new ServiceException(9201, ex);
            return false;
        }

        return true;

    }


    /// <summary>
    /// This property and every one after it down to CostCenter pass get and set straight to a base
    /// backing member, with no checks or conversion.
    /// </summary>
    public override int Sequence
    {
        get
        {
            return base.SequenceValue;
        }
        set
        {
            base.SequenceValue = value;
        }
    }

    public override string Code
    {
        get
        {
            return base.CodeText;
        }

        set
        {
            base.CodeText = value;
        }

    }

    public override int Revision
    {
        get
        {
            return base.RevisionNumber;
        }
        set
        {
            base.RevisionNumber = value;
        }
    }


    public override string ProcessId
    {
        get
        {
            return base.ProcessIdText;
        }
        set
        {
            base.ProcessIdText = value;
        }
    }

    public override DateTime StartDate
    {
        get
        {
            return base.StartDateRaw;
        }

        set
        {
            base.StartDateRaw = value;
        }
    }

    public override DateTime EndDate
    {
        get
        {
            return base.EndDateRaw;
        }
        set
        {
            base.EndDateRaw = value;
        }
    }

    public override DateTime ReviewDate
    {
        get
        {
            return base.ReviewDateRaw;
        }
        set
        {
            base.ReviewDateRaw = value;
        }
    }

    public override string PrimaryName
    {
        get
        {
            return base.PrimaryNameRaw;
        }

        set
        {
            base.PrimaryNameRaw = value;
        }

    }

    public override string SecondaryName
    {
        get
        {
            return base.SecondaryNameRaw;
        }
        set
        {
            base.SecondaryNameRaw = value;
        }
    }

    public override string Street
    {
        get
        {
            return base.StreetRaw;
        }
        set
        {
            base.StreetRaw = value;
        }
    }

    public override string City
    {
        get
        {
            return base.CityRaw;
        }
        set
        {
            base.CityRaw = value;
        }
    }

    public override string Region
    {
        get
        {
            return base.RegionRaw;
        }
        set
        {
            base.RegionRaw = value;
        }
    }


    public override string PostalCode
    {
        get
        {
            return base.PostalCodeRaw;
        }
        set
        {
            base.PostalCodeRaw = value;
        }
    }

    public override string CountryCode
    {
        get
        {
            return base.CountryCodeRaw;
        }
        set
        {
            base.CountryCodeRaw = value;
        }
    }

    public override string Phone
    {
        get
        {
            return base.PhoneRaw;
        }
        set
        {
            base.PhoneRaw = value;
        }
    }

    public override string Email
    {
        get
        {
            return base.EmailRaw;
        }
        set
        {
            base.EmailRaw = value;
        }
    }


    public override string Website
    {
        get
        {
            return base.WebsiteRaw;
        }
        set
        {
            base.WebsiteRaw = value;
        }
    }

    public override DateTime DueDate
    {
        get
        {
            return base.DueDateRaw;
        }
        set
        {
            base.DueDateRaw = value;
        }
    }

    public override DateTime IssueDate
    {
        get
        {
            return base.IssueDateRaw;
        }
        set
        {
            base.IssueDateRaw = value;
        }
    }

    public override DateTime PaymentDate
    {
        get
        {
            return base.PaymentDateRaw;
        }
        set
        {
            base.PaymentDateRaw = value;
        }
    }

    public override DateTime CancelDate
    {
        get
        {
            return base.CancelDateRaw;
        }
        set
        {
            base.CancelDateRaw = value;
        }
    }

    public override DateTime ExpiryDate
    {
        get
        {
            return base.ExpiryDateRaw;
        }
        set
        {
            base.ExpiryDateRaw = value;
        }
    }

    public override int TotalLines
    {
        get
        {
            return base.TotalLinesValue;
        }
        set
        {
            base.TotalLinesValue = value;
        }
    }

    public override int LineCount
    {
        get
        {
            return base.LineCountValue;
        }
        set
        {
            base.LineCountValue = value;
        }
    }

    public override int ItemCount
    {
        get
        {
            return base.ItemCountValue;
        }
        set
        {
            base.ItemCountValue = value;
        }
    }

    public override int PageCount
    {
        get
        {
            return base.PageCountValue;
        }
        set
        {
            base.PageCountValue = value;
        }
    }

    public override int Priority
    {
        get
        {
            return base.PriorityValue;
        }
        set
        {
            base.PriorityValue = value;
        }
    }


    public override decimal SubTotal
    {
        get
        {
            return base.SubTotalValue;
        }
        set
        {
            base.SubTotalValue = value;
        }
    }

    public override decimal TaxAmount
    {
        get
        {
            return base.TaxAmountValue;
        }
        set
        {
            base.TaxAmountValue = value;
        }
    }

    public override decimal DiscountAmount
    {
        get
        {
            return base.DiscountAmountValue;
        }
        set
        {
            base.DiscountAmountValue = value;
        }
    }

    public override decimal ShippingFee
    {
        get
        {
            return base.ShippingFeeValue;
        }
        set
        {
            base.ShippingFeeValue = value;
        }
    }

    public override decimal Balance
    {
        get
        {
            return base.BalanceValue;
        }
        set
        {
            base.BalanceValue = value;
        }
    }

    public override string Currency
    {
        get
        {
            return base.CurrencyText;
        }
        set
        {
            base.CurrencyText = value;
        }
    }

    public override string Language
    {
        get
        {
            return base.LanguageText;
        }
        set
        {
            base.LanguageText = value;
        }
    }


    public override int Year
    {
        get
        {
            return base.YearValue;
        }
        set
        {
            base.YearValue = value;
        }
    }

    public override int Month
    {
        get
        {
            return base.MonthValue;
        }
        set
        {
            base.MonthValue = value;
        }
    }

    public override string ExtraXml
    {
        get
        {
            return base.ExtraXmlText;
        }
        set
        {
            base.ExtraXmlText = value;
        }
    }

    public override int Generation
    {
        get
        {
            return base.GenerationValue;
        }
        set
        {
            base.GenerationValue = value;
        }
    }


    public override string TaxCode
    {
        get
        {
            return base.TaxCodeText;
        }
        set
        {
            base.TaxCodeText = value;
        }
    }

    public override string RegistrationCode
    {
        get
        {
            return base.RegistrationText;
        }
        set
        {
            base.RegistrationText = value;
        }
    }

    public override string ContractNumber
    {
        get
        {
            return base.ContractText;
        }
        set
        {
            base.ContractText = value;
        }
    }

    public override string ProjectCode
    {
        get
        {
            return base.ProjectText;
        }
        set
        {
            base.ProjectText = value;
        }
    }


    public override string OrderNumber
    {
        get
        {
            return base.OrderText;
        }
        set
        {
            base.OrderText = value;
        }
    }

    public override string BatchNumber
    {
        get
        {
            return base.BatchText;
        }
        set
        {
            base.BatchText = value;
        }
    }

    public override string AccountCode
    {
        get
        {
            return base.AccountText;
        }
        set
        {
            base.AccountText = value;
        }
    }

    public override string CostCenter
    {
        get
        {
            return base.CostCenterText;
        }
        set
        {
            base.CostCenterText = value;
        }
    }

    override internal XmlDocument CreateDocument()
    {
        XmlDocument xmlWkt = base.CreateDocument();

        XmlElement regMsg = (XmlElement)xmlWkt.DocumentElement.SelectSingleNode(Strings.GetString(33789));

        // The date child records the UTC time of each build, so two calls give different XML.
        XmlHelper.AddDateChild(ref xmlWkt, ref regMsg, Strings.GetString(33560), DateTime.UtcNow);

        // BuildDocument returns null for an empty list, so the count test keeps null out of the
        // append.
        if (base.ActiveFragmentList.Count > 0)
            XmlHelper.AppendDocumentTo(ref xmlWkt, ref regMsg, InventoryItem.BuildDocument(base.ActiveFragmentList));

        return xmlWkt;

    }
}
