using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Holds one decrypted session document. The encrypted original is kept in Document, and Save
/// writes that original, not the decrypted form.
/// </summary>
internal class DocumentState 
  {
    #region CONSTRUCTORS

    /// <summary>
    /// Instantiates the session document from an XML document
    /// </summary>
    public DocumentState( KeyStoreSession keyStore, System.Xml.XmlDocument source, bool fullScope, bool fullMode )
    {
      Initialize( keyStore, source, fullScope, fullMode );
    }

    /// <summary>
    /// Instantiates the session document from an XML file
    /// </summary>
    public DocumentState( KeyStoreSession keyStore, string path, bool fullScope, bool fullMode )
    {
      System.Xml.XmlDocument source = new System.Xml.XmlDocument();
      // A null resolver stops external entities and DTDs in the file from being fetched.
      source.XmlResolver = null;
      source.Load( path );
      Initialize( keyStore, source, fullScope, fullMode );
    }

    #endregion

    #region PROPERTIES

    public string Digest
    {
      get
      {
        return digest;
      }
    }

    public string Nonce
    {
      get
      {
        return nonce;
      }
    }

    public System.DateTime CreatedUtc
    {
      get
      {
        return createdUtc;
      }
    }

    public System.DateTime ExpiresUtc
    {
      get
      {
        return expiresUtc;
      }
    }

    public System.DateTime RenewUtc
    {
      get
      {
        return renewUtc;
      }
    }

    public int Version
    {
      get
      {
        return version;
      }
    }

    public int Build
    {
      get
      {
        return build;
      }
    }

    public bool IsTrial
    {
      get
      {
        return isTrial;
      }
    }

    public int Seats
    {
      get
      {
        return seats;
      }
    }

    public int Devices
    {
      get
      {
        return devices;
      }
    }

    public int Sessions
    {
      get
      {
        return sessions;
      }
    }

    public int Modules
    {
      get
      {
        return modules;
      }
    }

    public int Features
    {
      get
      {
        return features;
      }
    }

    public int Cycles
    {
      get
      {
        return cycles;
      }
    }

    public int Slots
    {
      get
      {
        return slots;
      }
    }

    public decimal Fee
    {
      get
      {
        return fee;
      }
    }

    public decimal Rate
    {
      get
      {
        return rate;
      }
    }

    public ErrorInfo Error
    {
      get
      {
        return error;
      }
    }

    public string Payload
    {
      get
      {
        return payload;
      }
    }

    public System.Xml.XmlDocument Document
    {
      get
      {
        return document;
      }
    }

    public System.Collections.Generic.List<LicenseEntry> Entries
    {
      get
      {
        return entries;
      }
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Keeps a copy of the source, decrypts it and reads its fields
    /// </summary>
    private void Initialize( KeyStoreSession keyStore, System.Xml.XmlDocument source, bool fullScope, bool fullMode )
    {
      //keep the original document
      document.XmlResolver = null;
      // The copy is made before decryption, so Save always writes the document as received.
      document.LoadXml( source.OuterXml );

      XmlDecryptionProcessor processor = new XmlDecryptionProcessor( keyStore, source );

      if ( ! fullScope ) processor.Scope = Priority.Low;

      if ( ! fullMode ) processor.Mode = Severity.Low;

      // On decryption failure every field keeps its default (empty strings, MinValue dates, zero
      // counts, no entries), and only Error is set.
      if ( ! processor.Process() )
      {
        error = processor.Error;
        return;
      }

      source = processor.ResultDocument;

      int status = 0;
      string statusText = "";

      // Missing elements leave the defaults in place. For example, a missing expiry leaves
      // DateTime.MinValue.
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(108426), ref status );
      XmlHelper.ReadInnerXml( source.DocumentElement, ResourceStrings2.Lookup(108471), ref statusText );
      XmlHelper.ReadInnerXml( source.DocumentElement, ResourceStrings2.Lookup(108377), ref digest );
      XmlHelper.ReadInnerXml( source.DocumentElement, ResourceStrings2.Lookup(108232), ref nonce );
      XmlHelper.ReadDateTime( source.DocumentElement, ResourceStrings2.Lookup(102646), ref createdUtc );
      XmlHelper.ReadDateTime( source.DocumentElement, ResourceStrings2.Lookup(102574), ref expiresUtc );
      XmlHelper.ReadDateTime( source.DocumentElement, ResourceStrings2.Lookup(99608), ref renewUtc );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(129737), ref version );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(129765), ref build );
      XmlHelper.ReadBool( source.DocumentElement, ResourceStrings2.Lookup(127622), ref isTrial );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(127573), ref seats );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(122268), ref devices );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(122294), ref sessions );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(119857), ref modules );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(117719), ref features );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(117642), ref cycles );
      XmlHelper.ReadInt( source.DocumentElement, ResourceStrings2.Lookup(117665), ref slots );
      XmlHelper.ReadDecimal( source.DocumentElement, ResourceStrings2.Lookup(117619), ref fee );
      XmlHelper.ReadDecimal( source.DocumentElement, ResourceStrings2.Lookup(117540), ref rate );
      XmlHelper.ReadInnerXml( source.DocumentElement, ResourceStrings2.Lookup(117123), ref payload );

      //collect the entries
      entries.Clear();

      foreach ( System.Xml.XmlNode node in source.GetElementsByTagName( ResourceStrings2.Lookup(116929) ) )
      {
        LicenseEntry entry;

        // Entries that fail to parse are skipped without any error.
        if ( LicenseEntry.hve( node.OuterXml, out entry ) )
        {
          entries.Add( entry );
        }
      }

      //report a status returned by the service
      if ( status != 0 )
      {
        error = new ErrorInfo( 9102, status, new System.Exception( ResourceStrings2.Lookup(116884) + status.ToString() + ResourceStrings2.Lookup(118776) + ErrorInfo.DescribeSubCode( status ) ) );
      }
    }

    /// <summary>
    /// Writes the original document to a file
    /// </summary>
    /// <param name="path">file path</param>
    /// <returns>bool</returns>
    public bool Save( string path )
    {
      try
      {
        document.Save( path );
      }
      catch ( System.Exception ex )
      {
        // A failed write records 9206 in Error. Callers copy that error into their own LastError.
        error = new ErrorInfo( 9206, ex );
        return false;
      }

      return true;
    }

    #endregion

    #region MEMBER VARIABLES

    private int version;
    private int build;
    private bool isTrial;
    private int seats;
    private int devices;
    private int sessions;
    private int modules;
    private int features;
    private int cycles;
    private int slots;
    private decimal fee;
    private decimal rate;

    //original document
    private System.Xml.XmlDocument document = new System.Xml.XmlDocument();

    private string payload = "";
    private string digest = "";
    private string nonce = "";

    private System.DateTime createdUtc = System.DateTime.MinValue;
    private System.DateTime expiresUtc = System.DateTime.MinValue;
    private System.DateTime renewUtc = System.DateTime.MinValue;

    private System.Collections.Generic.List<LicenseEntry> entries = new System.Collections.Generic.List<LicenseEntry>();

    //status of instance
    private ErrorInfo error = new ErrorInfo( 0 );

    #endregion
  }
