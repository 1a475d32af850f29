internal abstract class DocumentSourceBase : ApiSession
  {
    #region CONSTRUCTOR

    /// <summary>
    /// Instantiates the document source from the parameters provided
    /// </summary>
    public DocumentSourceBase( KeyStoreSession session, bool optionA, bool optionB, int number, string value, System.Collections.Generic.List<FragmentProvider> providers ) : base( session, optionA, optionB, number, value, providers ) {} 

    #endregion

    #region PROPERTIES

    /// <summary>
    /// time of the last update
    /// </summary>
    public System.DateTime LastUpdated
    {
      get
      {
        return lastUpdated;
      }
    }

    /// <summary>
    /// list of document operations
    /// </summary>
    public System.Collections.Generic.List<DocumentStore> Operations
    {
      get
      {
        return operations;
      }
    }

    #endregion

    #region METHODS

    /// <summary>
    /// read the fields of the XML document
    /// </summary>
    /// <param name="document">XML document</param>
    /// <returns></returns>
    protected override bool LoadFields( System.Xml.XmlDocument document )
    {
      bool result = false;

      try
      {
        //read the update time
        XmlHelper.ReadDateTime( document, ResourceStrings2.Lookup(111976), ref lastUpdated );

        //load common fields
        result = base.LoadFields( document );

        //lock the sections
        Header.IsLocked     = true;
        ((LockableBase)Items).IsLocked     = true;
        ((LockableBase)Contact).IsLocked     = true;
        ((LockableBase)Totals).IsLocked     = true;
        ((LockableBase)Tax).IsLocked     = true; 
      }
      catch ( System.Exception ex )
      {
        LastError = new ErrorInfo( 9200, ex );
        return false;
      }

      return result;
    }

    /// <summary>
    /// load the document from XML text
    /// </summary>
    /// <param name="text">XML text</param>
    /// <returns>bool</returns>
    public override bool LoadFromText( string text )
    {
      //initialize
      IsParsed = false;
      IsValidated = false;

      // A load error of 9003 or 9002 from an earlier step is kept: the text is not parsed and the
      // error stays in place.
      if ( 9003 == LastError.ErrorCode || 9002 == LastError.ErrorCode )
      {
        return false;
      }

      XmlDecryptionProcessor processor = new XmlDecryptionProcessor( GetConfig(), text );

      // Unless ValidateOnLoad is set, decryption runs at low scope.
      if ( ! ValidateOnLoad ) processor.Scope = Priority.Low;

      //keep the original content
      processor.KeepOriginal = true;

      //decrypt the document
      if ( ! processor.Process() )
      {
        // When decryption fails at the High setting, below BigEndian level, and the source lacks
        // the looked-up node, the error is reported as 9226 and not as the processor's own error.
        if ( processor.Provider.Settings.lpj == SamplingRate.High && processor.Level != Endianness.BigEndian && null == processor.SourceDocument.SelectSingleNode( ResourceStrings2.Lookup(106551) ) )
        {
          LastError = new ErrorInfo(9226);
        }
        else
        {
          LastError = processor.Error;
        }

        //failure
        return false;
      }

      //load from the decrypted document
      ResponseDocument = processor.ResultDocument;

      // Both flags are set only after decryption succeeds. A later LoadFields failure still
      // returns false but leaves them true.
      IsParsed = true;
      IsValidated = true;

      return LoadFields(ResponseDocument);
    }

    /// <summary>
    /// Parses a record node and loads the resulting XML text
    /// </summary>
    /// <param name="node">record node</param>
    /// <param name="text">resulting XML text</param>
    /// <returns></returns>
    public override bool ParseRecord( System.Xml.XmlNode node, ref string text )
    {
      //parse the record
      if ( ! base.ParseRecord( node, ref text ) ) return false;

      //load the result
      try
      {
        // base.LoadFromText is called, not this class's override, so the decryption step above is
        // skipped for parsed record text.
        if ( ! base.LoadFromText( text ) )
        {
          LastError = new ErrorInfo(9001);
          return false;
        }

        // lastUpdated is stamped only on success and in UTC, which is what Update compares against
        // UtcNow.
        lastUpdated = System.DateTime.UtcNow;
      }
      catch ( System.Exception ex )
      {
        LastError = new ErrorInfo( 9001, ex );
        return false;
      }

      return true;
    }

    /// <summary>
    /// Parses a ticket node and loads the resulting XML text
    /// </summary>
    /// <param name="node">ticket node</param>
    /// <param name="text">resulting XML text</param>
    /// <returns>bool</returns>
    public override bool LoadTicket( System.Xml.XmlNode node, ref string text )
    {
      //parse the ticket
      if ( ! base.LoadTicket( node, ref text ) ) return false;

      //load the result
      try
      {
        // As in ParseRecord, the base loader is used, so ticket text is not decrypted here.
        if ( ! base.LoadFromText( text ) )
        {
          LastError = new ErrorInfo(9001);
          return false;
        }

        lastUpdated = System.DateTime.UtcNow;
      }
      catch ( System.Exception ex )
      {
        LastError = new ErrorInfo( 9001, ex );
        return false;
      }

      return true;
    }

    /// <summary>
    /// Loads the summary and resets the ticket and dates
    /// </summary>
    /// <param name="node">XML node containing the summary</param>
    /// <returns>bool</returns>
    public override bool LoadSummary( System.Xml.XmlNode node )
    {
      bool result = base.LoadSummary( node );

      //check initialization
      if ( result )
      {
        //initialize dates to default values
        Ticket = ""; UpdatedAt = System.DateTime.Now.AddDays(-1).Date; ExpiresAt = System.DateTime.Now.AddDays(-1).Date;
      }

      return result;
    }

    /// <summary>
    /// Encrypts the document and returns the resulting XML
    /// </summary>
    /// <param name="payload">encrypted XML</param>
    /// <returns>bool</returns>
    public virtual bool BuildPayload( ref string payload )
    {
      // 9020 (locked key store) is sticky: after it has been recorded once, no payload is built
      // until LastError changes.
      if ( 9003 == LastError.ErrorCode || 9002 == LastError.ErrorCode || 9020 == LastError.ErrorCode )
      {
        return false;
      }

      //ensure the key store is not locked
      if ( GetConfig().IsLocked )
      {
        LastError = new ErrorInfo(9020);
        return false;
      }

      System.Xml.XmlDocument document;

      XmlEncryptionProcessor processor;

      try
      {
        // This document is replaced at once by ToXmlDocument; only exceptions from building the
        // XML are mapped to 9001.
        document = new System.Xml.XmlDocument();
        document = ToXmlDocument();
      }
      catch ( System.Exception ex )
      {
        LastError = new ErrorInfo( 9001, ex );
        return false;
      }

      //configure the encryption
      processor = new XmlEncryptionProcessor( GetConfig(), document );

      if ( ValidateOnLoad ) processor.Scope = Priority.High;
      else processor.Scope = Priority.Low;

      // Encryption always runs at High mode; only the scope follows ValidateOnLoad.
      processor.Mode = Severity.High;

      if ( ! processor.Process() )
      {
        LastError = processor.Error;
        return false;
      }

      //get results
      payload = processor.ResultXml;

      return true;
    }

    /// <summary>
    /// appends an operation to the document
    /// </summary>
    /// <param name="operation">operation</param>
    public void AddOperation( DocumentStore operation ) 
    { 
      // Order of addition is the order of CheckAll, CheckCompleted and RunOperations.
      operations.Add( operation );
    }

    /// <summary>
    /// Writes all operations of this document
    /// </summary>
    /// <param name="total"></param>
    /// <param name="done"></param>
    /// <returns></returns>
    public virtual bool CheckAll(out int total, out int done)
    {
      return CheckAll(out total, out done, false);
    }

    /// <summary>
    /// Writes all operations of this document
    /// </summary>
    /// <param name="total"></param>
    /// <param name="done"></param>
    /// <param name="ignoreSchedule"></param>
    /// <returns></returns>
    public virtual bool CheckAll( out int total, out int done, bool ignoreSchedule )
    {
      done = 0;
      total = operations.Count;

      // An empty operation list counts as success, and no payload is built, so key store errors
      // are not raised.
      if ( 0 == total ) { return true; }

      string payload = "";

      // One payload is built and the same text is written to every operation.
      if ( ! BuildPayload( ref payload ) ) { return false; }

      //write operations in order
      foreach ( DocumentStore operation in Operations )
      {
        //stop at operations scheduled in the future
        if ( ( ! ignoreSchedule ) && ( operation.Timestamp > System.DateTime.UtcNow ) )
        {
          LastError = new ErrorInfo(9205);
          break;
        }

        // A failed write does not stop the loop. Only the last failing operation's error is kept
        // in LastError.
        if ( operation.Write( payload ) ) { done++; } 
        else { LastError = operation.Error; }
      }

      //success
      return ( done == total );
    }

    /// <summary>
    /// Loads all operations of this document
    /// </summary>
    /// <param name="total"></param>
    /// <param name="done"></param>
    /// <returns></returns>
    public bool CheckCompleted( out int total, out int done )
    {
      total = operations.Count;
      done  = 0;

      if ( 0 == total ) { return true; }

      //load operations in order
      foreach ( DocumentStore operation in Operations )
      {
        // All operations are attempted. LastError holds the error of the last one that failed.
        if ( operation.Load() ) { done++; }
        else { LastError = operation.Error; }
      }

      //success
      return ( done == total );
    }

    /// <summary>
    /// Saves all operations of this document
    /// </summary>
    /// <returns></returns>
    public bool RunOperations()
    {
      try
      {
        foreach ( DocumentStore operation in Operations )
        {
          // Unlike CheckAll, the first failed save stops the loop, and later operations are not
          // saved.
          if ( ! operation.Save() ) { LastError = operation.Error; return false; }
        }
      }
      catch ( System.Exception ex )
      {
        LastError = new ErrorInfo( 9209, ex );
        return false;
      }

      //success
      return true;
    }

    /// <summary>
    /// Writes the encrypted document to a file
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public bool Update( string path )
    {
      //ensure the document is not dated in the future
      if ( LastUpdated > System.DateTime.UtcNow ) { LastError = new ErrorInfo(9205); return false; }

      string payload = "";

      if ( ! BuildPayload( ref payload ) ) { return false; }

      //write the document to the file system
      return base.SaveToPath( path, payload );
    }

    /// <summary>
    /// Writes the last XML of an operation to a file
    /// </summary>
    /// <param name="operation"></param>
    /// <param name="path"></param>
    public bool SaveTo( DocumentStore operation, string path )
    {
      try
      {
        // operation.LastXml is written as is, with no encryption, unlike Update.
        System.IO.File.WriteAllText( path, operation.LastXml );

        try
        {
          // Errors from the hook are ignored. Once the text is on disk the save counts as
          // successful.
          PathUtilities.ReservedHook( path );
        }        
        catch ( System.Exception )
        {
          //do nothing
        }
      }
      catch ( System.Exception ex )
      {
        LastError = new ErrorInfo( 9201, ex );
        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds the XML document and adds the update time and the selected elements
    /// </summary>
    /// <returns>XML document</returns>
    internal override System.Xml.XmlDocument ToXmlDocument()
    {
      System.Xml.XmlDocument document = base.ToXmlDocument();
      // Throws NullReferenceException if the document has no root. In BuildPayload this is caught
      // and reported as 9001.
      System.Xml.XmlElement element = (System.Xml.XmlElement)document.DocumentElement.SelectSingleNode( ResourceStrings2.Lookup(102428) );

      // The update time is stamped at build time, so every call yields a new timestamp.
      XmlHelper.AppendChildDateTimeElement( ref document, ref element, ResourceStrings2.Lookup(104417), System.DateTime.UtcNow );

      if ( SelectedElements.Count > 0 )
      {
        XmlHelper.AppendDocumentToElement( ref document, ref element, LicenseEntry.hvf( SelectedElements ) );
      }

      return document;
    }

    #endregion


    #region INHERITED PROPERTIES 

    /// <summary>
    /// record id
    /// </summary>
    public override int RecordId
    {
      get
      {
        return RecordIdValue;
      }
      set
      {
        RecordIdValue = value;
      }
    }

    /// <summary>
    /// region
    /// </summary>
    public override string Region
    {
      get
      {
        return RegionValue;
      }
      set
      {
        RegionValue = value;
      }
    }

    /// <summary>
    /// sequence
    /// </summary>
    public override int Sequence
    {
      get
      {
        return SequenceValue;
      }
      set
      {
        SequenceValue = value;
      }
    }

    /// <summary>
    /// ticket
    /// </summary>
    public override string Ticket
    {
      get
      {
        return TicketValue;
      }
      set
      {
        TicketValue = value;
      }
    }

    /// <summary>
    /// creation datetime
    /// </summary>
    public override System.DateTime CreatedAt
    {
      get
      {
        return CreatedAtValue;
      }
      set
      {
        CreatedAtValue = value;
      }
    }

    /// <summary>
    /// update datetime
    /// </summary>
    public override System.DateTime UpdatedAt
    {
      get
      {
        return UpdatedAtValue;
      }
      set
      {
        UpdatedAtValue = value;
      }
    }

    /// <summary>
    /// expiry datetime
    /// </summary>
    public override System.DateTime ExpiresAt
    {
      get
      {
        return ExpiresAtValue;
      }
      set
      {
        ExpiresAtValue = value;
      }
    }

    /// <summary>
    /// title
    /// </summary>
    public override string Title
    {
      get
      {
        return TitleValue;
      }
      set
      {
        TitleValue = value;
      }
    }

    /// <summary>
    /// subtitle
    /// </summary>
    public override string Subtitle
    {
      get
      {
        return SubtitleValue;
      }
      set
      {
        SubtitleValue = value;
      }
    }

    /// <summary>
    /// description
    /// </summary>
    public override string Description
    {
      get
      {
        return DescriptionValue;
      }
      set
      {
        DescriptionValue = value;
      }
    }

    /// <summary>
    /// category
    /// </summary>
    public override string Category
    {
      get
      {
        return CategoryValue;
      }
      set
      {
        CategoryValue = value;
      }
    }

    /// <summary>
    /// subcategory
    /// </summary>
    public override string Subcategory
    {
      get
      {
        return SubcategoryValue;
      }
      set
      {
        SubcategoryValue = value;
      }
    }

    /// <summary>
    /// code
    /// </summary>
    public override string Code
    {
      get
      {
        return CodeValue;
      }
      set
      {
        CodeValue = value;
      }
    }

    /// <summary>
    /// alias
    /// </summary>
    public override string Alias
    {
      get
      {
        return AliasValue;
      }
      set
      {
        AliasValue = value;
      }
    }

    /// <summary>
    /// owner
    /// </summary>
    public override string Owner
    {
      get
      {
        return OwnerValue;
      }
      set
      {
        OwnerValue = value;
      }
    }

    /// <summary>
    /// status
    /// </summary>
    public override string Status
    {
      get
      {
        return StatusValue;
      }
      set
      {
        StatusValue = value;
      }
    }

    /// <summary>
    /// remark
    /// </summary>
    public override string Remark
    {
      get
      {
        return RemarkValue;
      }
      set
      {
        RemarkValue = value;
      }
    }

    /// <summary>
    /// start date
    /// </summary>
    public override System.DateTime StartDate
    {
      get
      {
        return StartDateValue;
      }
      set
      {
        StartDateValue = value;
      }
    }

    /// <summary>
    /// end date
    /// </summary>
    public override System.DateTime EndDate
    {
      get
      {
        return EndDateValue;
      }
      set
      {
        EndDateValue = value;
      }
    }

    /// <summary>
    /// due date
    /// </summary>
    public override System.DateTime DueDate
    {
      get
      {
        return DueDateValue;
      }
      set
      {
        DueDateValue = value;
      }
    }

    /// <summary>
    /// closed date
    /// </summary>
    public override System.DateTime ClosedDate
    {
      get
      {
        return ClosedDateValue;
      }
      set
      {
        ClosedDateValue = value;
      }
    }

    /// <summary>
    /// review date
    /// </summary>
    public override System.DateTime ReviewDate
    {
      get
      {
        return ReviewDateValue;
      }
      set
      {
        ReviewDateValue = value;
      }
    }

    /// <summary>
    /// item count
    /// </summary>
    public override int ItemCount
    {
      get
      {
        return ItemCountValue;
      }
      set
      {
        ItemCountValue = value;
      }
    }

    /// <summary>
    /// page count
    /// </summary>
    public override int PageCount
    {
      get
      {
        return PageCountValue;
      }
      set
      {
        PageCountValue = value;
      }
    }

    /// <summary>
    /// line count
    /// </summary>
    public override int LineCount
    {
      get
      {
        return LineCountValue;
      }
      set
      {
        LineCountValue = value;
      }
    }

    /// <summary>
    /// batch count
    /// </summary>
    public override int BatchCount
    {
      get
      {
        return BatchCountValue;
      }
      set
      {
        BatchCountValue = value;
      }
    }

    /// <summary>
    /// retry count
    /// </summary>
    public override int RetryCount
    {
      get
      {
        return RetryCountValue;
      }
      set
      {
        RetryCountValue = value;
      }
    }

    /// <summary>
    /// gross amount
    /// </summary>
    public override decimal GrossAmount
    {
      get
      {
        return GrossAmountValue;
      }
      set
      {
        GrossAmountValue = value;
      }
    }

    /// <summary>
    /// net amount
    /// </summary>
    public override decimal NetAmount
    {
      get
      {
        return NetAmountValue;
      }
      set
      {
        NetAmountValue = value;
      }
    }

    /// <summary>
    /// tax amount
    /// </summary>
    public override decimal TaxAmount
    {
      get
      {
        return TaxAmountValue;
      }
      set
      {
        TaxAmountValue = value;
      }
    }

    /// <summary>
    /// discount amount
    /// </summary>
    public override decimal DiscountAmount
    {
      get
      {
        return DiscountAmountValue;
      }
      set
      {
        DiscountAmountValue = value;
      }
    }

    /// <summary>
    /// balance amount
    /// </summary>
    public override decimal BalanceAmount
    {
      get
      {
        return BalanceAmountValue;
      }
      set
      {
        BalanceAmountValue = value;
      }
    }

    /// <summary>
    /// note
    /// </summary>
    public override string Note
    {
      get
      {
        return NoteValue;
      }
      set
      {
        NoteValue = value;
      }
    }

    /// <summary>
    /// memo
    /// </summary>
    public override string Memo
    {
      get
      {
        return MemoValue;
      }
      set
      {
        MemoValue = value;
      }
    }

    /// <summary>
    /// reminder days
    /// </summary>
    public override int ReminderDays
    {
      get
      {
        return ReminderDaysValue;
      }
      set
      {
        ReminderDaysValue = value;
      }
    }

    /// <summary>
    /// expiry days
    /// </summary>
    public override int ExpiryDays
    {
      get
      {
        return ExpiryDaysValue;
      }
      set
      {
        ExpiryDaysValue = value;
      }
    }

    /// <summary>
    /// payload
    /// </summary>
    public override string Payload
    {
      get
      {
        return PayloadValue;
      }
      set
      {
        PayloadValue = value;
      }
    }

    /// <summary>
    /// priority level
    /// </summary>
    public override int PriorityLevel
    {
      get
      {
        return PriorityLevelValue;
      }
      set
      {
        PriorityLevelValue = value;
      }
    }

    /// <summary>
    /// street
    /// </summary>
    public override string Street
    {
      get
      {
        return StreetValue;
      }
      set
      {
        StreetValue = value;
      }
    }

    /// <summary>
    /// city
    /// </summary>
    public override string City
    {
      get
      {
        return CityValue;
      }
      set
      {
        CityValue = value;
      }
    }

    /// <summary>
    /// province
    /// </summary>
    public override string Province
    {
      get
      {
        return ProvinceValue;
      }
      set
      {
        ProvinceValue = value;
      }
    }

    /// <summary>
    /// postal code
    /// </summary>
    public override string PostalCode
    {
      get
      {
        return PostalCodeValue;
      }
      set
      {
        PostalCodeValue = value;
      }
    }

    /// <summary>
    /// country
    /// </summary>
    public override string Country
    {
      get
      {
        return CountryValue;
      }
      set
      {
        CountryValue = value;
      }
    }

    /// <summary>
    /// phone
    /// </summary>
    public override string Phone
    {
      get
      {
        return PhoneValue;
      }
      set
      {
        PhoneValue = value;
      }
    }

    /// <summary>
    /// e-mail
    /// </summary>
    public override string Email
    {
      get
      {
        return EmailValue;
      }
      set
      {
        EmailValue = value;
      }
    }

    /// <summary>
    /// website
    /// </summary>
    public override string Website
    {
      get
      {
        return WebsiteValue;
      }
      set
      {
        WebsiteValue = value;
      }
    }

    #endregion


    #region MEMBER VARIABLES

    //operation list
    private System.Collections.Generic.List<DocumentStore> operations = new System.Collections.Generic.List<DocumentStore>();

    //update timestamp
    private System.DateTime lastUpdated = System.DateTime.MinValue;

    #endregion
  }
