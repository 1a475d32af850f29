using System;
using System.Collections.Generic;

/// <summary>
/// Drives the floating-licence service calls for one session and keeps the session document on disk
/// at FilePath.
/// </summary>
internal class DocumentSession
  {
    #region CONSTRUCTORS

    /// <summary>
    /// Instantiates a session with the provided key store session and file path.
    /// </summary>
    /// <param name="keyStore"></param>
    /// <param name="requiresEncryptionFlag"></param>
    /// <param name="allowPlainTextFlag"></param>
    /// <param name="ruleSetList"></param>
    /// <param name="path"></param>
    /// <param name="loadExisting"></param>
    public DocumentSession( KeyStoreSession keyStore, bool requiresEncryptionFlag, bool allowPlainTextFlag, List<FragmentProvider> ruleSetList, string path, bool loadExisting )
    {
      //initialize flags
      requiresEncryption = requiresEncryptionFlag;
      allowPlainText = allowPlainTextFlag;

      //rule sets
      ruleSets = ruleSetList;
      filePath = path;

      //file handler
      fileHandler = new FileHandler( path );

      //collect rules
      RebuildRules();

      //key store session
      this.keyStore = keyStore;

      //load the stored document
      if ( loadExisting )
      {
        // The constructor reads the file at path. A missing or malformed file throws from
        // XmlDocument.Load and is not caught here. A decryption or service status error is copied
        // into LastError instead.
        session = new DocumentState( this.keyStore, path, requiresEncryptionFlag, allowPlainTextFlag );

        //check for error
        if ( 0 != session.Error.ErrorCode )
        {
          lastError = session.Error;
        }
      }
    }

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Opens a session with the provided number and key
    /// </summary>
    /// <param name="number">session number</param>
    /// <param name="key">session key</param>
    /// <returns>bool</returns>
    public bool Store( int number, string key )
    {
      return Store( number, key, new ServiceTransport() );
    }

    /// <summary>
    /// Opens a session with the provided number and key
    /// </summary>
    /// <param name="number">session number</param>
    /// <param name="key">session key</param>
    /// <param name="transport">transport</param>
    /// <returns>bool</returns>
    public bool Store( int number, string key, ServiceTransport transport )
    {
      return StoreWith( number, key, string.Empty, transport );
    }

    /// <summary>
    /// Opens a session with the provided number and keys
    /// </summary>
    /// <param name="number">session number</param>
    /// <param name="key">session key</param>
    /// <param name="optionalKey">optional key</param>
    /// <param name="transport">transport</param>
    /// <returns>bool</returns>
    public bool StoreWith( int number, string key, string optionalKey, ServiceTransport transport )
    {
      OpenCall call = new OpenCall( transport, keyStore );

      //set session number
      call.SessionNumber = number;

      //set session key
      call.SessionKey = key;

      //set optional key
      call.OptionalKey = optionalKey;

      //handle rules
      if ( Rules.Count > 0 )
      {
        call.ExtraPayload = LicenseEntry.hvf( Rules );
      }

      // On success Execute replaces Session with the response document, so Session below is the
      // new one.
      if ( ! Execute( call ) )
      {
        return false;
      }

      //write the session file - optional
      if ( strictMode )
      {
        //check for errors
        if ( ! string.IsNullOrEmpty( filePath ) && ! Session.Save( filePath ) ) { lastError = Session.Error; return false; }
      }

      return true;
    }

    /// <summary>
    /// Polls the current session.
    /// </summary>
    /// <returns>bool</returns>
    public bool Commit()
    {
      return Commit( new ServiceTransport() );
    }

    /// <summary>
    /// Polls the current session.
    /// </summary>
    /// <param name="transport">transport</param>
    /// <returns>bool</returns>
    public bool Commit( ServiceTransport transport )
    {
      // Poll, close, checkout and check-in all need a session from the file or an earlier open.
      // Otherwise they fail with 9208 and make no service call.
      if ( null == Session ) { lastError = new ErrorInfo(9208); return false; }
      PollCall call = new PollCall( transport, keyStore );

      //required
      call.SessionToken = Session.Digest;
      call.Note = FilePath;

      //optional
      call.SendNote = strictMode;

      //handle rules
      if ( Rules.Count > 0 )
      {
        call.ExtraPayload = LicenseEntry.hvf( Rules );
      }

      if ( ! Execute( call ) )
      {
        return false;
      }

      //check for errors
      if ( strictMode && ! string.IsNullOrEmpty( Session.Payload ) && ! Session.Save( Session.Payload ) ) { lastError = Session.Error; return false; }

      return true;
    }

    /// <summary>
    /// Closes the current session.
    /// </summary>
    /// <returns>bool</returns>
    public bool Remove()
    {
      return Remove( new ServiceTransport() );
    }

    /// <summary>
    /// Closes the current session.
    /// </summary>
    /// <returns>bool</returns>
    public bool Remove( ServiceTransport transport )
    {
      if ( null == Session ) { lastError = new ErrorInfo(9208); return false; }
      CloseCall call = new CloseCall( transport, keyStore );

      //required
      call.SessionToken = Session.Digest;
      call.RequiresEncryption = requiresEncryption;
      call.AllowPlainText = allowPlainText;

      //execute
      if ( call.SendAndParse() ) 
      { 
        Discard(); 

        return true; 
      }

      //override message
      lastError = call.LastError;

      return false;
    }

    /// <summary>
    /// Checks out the given amount in the current session.
    /// </summary>
    /// <param name="amount">amount</param>
    /// <returns>bool</returns>
    public bool Append( decimal amount )
    {
      return Append( amount, new ServiceTransport() );
    }

    /// <summary>
    /// Checks out the given amount in the current session.
    /// </summary>
    /// <param name="amount">amount</param>
    /// <returns>bool</returns>
    public bool Append( decimal amount, ServiceTransport transport )
    {
      if ( null == Session ) { lastError = new ErrorInfo(9208); return false; }
      CheckoutCall call = new CheckoutCall( transport, keyStore );

      //required
      call.SessionToken = Session.Digest;
      call.Note = FilePath;
      call.Amount = amount;

      //handle rules
      if ( Rules.Count > 0 ) { call.ExtraPayload = LicenseEntry.hvf( Rules ); }

      if ( Execute( call ) )
      {
        //check for errors
        if ( ! Session.Save( Session.Payload ) ) { lastError = Session.Error; return false; }

        //make the session file read only
        DeleteFile();

        //success
        return true;
      }

      //failure
      return false;
    }

    /// <summary>
    /// Checks in the current session.
    /// </summary>
    /// <returns>bool</returns>
    public bool Prune()
    {
      return Prune( new ServiceTransport() );
    }

    /// <summary>
    /// Checks in the current session.
    /// </summary>
    /// <returns>bool</returns>
    public bool Prune( ServiceTransport transport )
    {
      //ensure the session was initialized
      if ( null == Session ) { lastError = new ErrorInfo(9208); return false; }

      //nothing to check in outside of a trial
      if ( ! Session.IsTrial ) { return true; }//okay

      CheckinCall call = new CheckinCall( transport, keyStore );

      //required
      call.SessionToken = Session.Digest;
      call.Note = Session.Payload;

      //optional
      call.SendNote = strictMode;

      //handle rules
      if ( Rules.Count > 0 ) { call.ExtraPayload = LicenseEntry.hvf( Rules ); }

      if ( Execute( call ) )
      {
        //remove the cached file
        DeleteCache();

        //check for errors
        if ( strictMode && ! string.IsNullOrEmpty( Session.Payload ) && ! Session.Save( Session.Payload ) ) { lastError = Session.Error; return false; }

        //success
        return true;
      }

      //failure
      return false;
    }

    /// <summary>
    /// Rebuilds the rule list from the rule sets
    /// </summary>
    public void RebuildRules()
    {
      //clear list for processing
      rules.Clear();

      // Entries are added in provider order, and duplicates are kept.
      foreach ( FragmentProvider provider in ruleSets )
      {
        //collect entries
        foreach( LicenseEntry entry in provider.htr() )
        {
          rules.Add( entry );
        }
      }
    }

    /// <summary>
    /// Removes the cached file and releases the session
    /// </summary>
    public void Discard()
    {
      //remove cached file
      DeleteCache();

      //clear reference
      session = null;
    }

    /// <summary>
    /// Makes the session file read only
    /// </summary>
    public void DeleteFile()
    {
      //set read only
      if ( System.IO.File.Exists( FilePath ) ) { FileHandler.gum(); }
    }

    /// <summary>
    /// Restores write access to the session file
    /// </summary>
    public void ReleaseLock()
    {
      //unset read only attributes
      FileHandler.gun();
    }

    /// <summary>
    /// Deletes the session file
    /// </summary>
    public void DeleteCache()
    {
      //restore write access
      ReleaseLock();

      //delete
      try
      {
        //delete cache
        if ( System.IO.File.Exists( FilePath ) ) { System.IO.File.Delete( FilePath ); }
      }
      catch ( System.Exception ) { }
    }

    #endregion

    #region PROPERTIES  

    /// <summary>
    /// When set, the session document is written to disk after each successful call.
    /// </summary>
    public bool StrictMode
    {
      get
      {
        return strictMode;
      }
      set
      {
        strictMode = value;
      }
    } 

    /// <summary>
    /// Session document as parsed from the last response or the stored file.
    /// </summary>
    public DocumentState Session
    {
      get
      {
        return session;
      }

    }

    /// <summary>
    /// Session file path
    /// </summary>
    public string FilePath
    {
      get
      {
        return filePath;
      }
    }

    /// <summary>
    /// Session file handler
    /// </summary>
    public FileHandler FileHandler
    {
      get
      {
        return fileHandler;
      }

    }

    /// <summary>
    /// Session status
    /// </summary>
    public ErrorInfo LastError
    {
      get
      {
        return lastError;
      }

    }

    /// <summary>
    /// Rule sets
    /// </summary>
    public List<FragmentProvider> RuleSets
    {
      get
      {
        return ruleSets;
      }
    }

    /// <summary>
    /// Rules sent with each call
    /// </summary>
    public List<LicenseEntry> Rules
    {
      get
      {
        return rules;
      }
    }

    #endregion

    #region INTERNAL METHODS

    /// <summary>
    /// Generic service call
    /// </summary>
    /// <param name="call">service call</param>
    private bool Execute( FloatingServiceCall call )
    {
      call.RequiresEncryption = requiresEncryption;
      call.AllowPlainText = allowPlainText;

      //execute
      if ( call.SendAndParse() )
      {
        // Only successful calls replace the session. On failure the old session stays and
        // LastError holds the call's error.
        session = call.Request;

        return true;
      }

      //override message
      lastError = call.LastError;

      //failure
      return false;
    }

    #endregion

    private enum DocumentPhase : int
    {
      Unspecified = 0,
      Created = 1,
      Loaded = 2,
      Saved = 3,
      Deleted = 4,
    }

    #region MEMBER VARIABLES

    //session descriptors
    private bool requiresEncryption = true;
    private bool allowPlainText = true;
    private DocumentState session;
    private KeyStoreSession keyStore;

    //write the session file after each call
    private bool strictMode = false;

    //session file
    private string filePath = string.Empty;
    private FileHandler fileHandler; //session file handler
    private ErrorInfo lastError = new ErrorInfo( 0 ); //status

    //rule sets
    private List<FragmentProvider> ruleSets = new List<FragmentProvider>();
    // rules sent with each call
    private List<LicenseEntry> rules = new List<LicenseEntry>();

    #endregion
  }
