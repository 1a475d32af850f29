using System;
using System.Collections.Generic;

/// <summary>
/// Validates a session's entries and times. The session must already hold a document, or the
/// constructors and Check throw on Session access.
/// </summary>
internal class DocumentValidator : CheckBase
  {
    public DocumentValidator( DocumentSession session)
    {
      Document = session;

      Data.lxr = -1;
      Data.lxs = Document.Session.Entries;
      Data.lxt = Document.Rules;
    }
    
    /// <summary>
    /// Instantiate a validator for the provided session
    /// </summary>
    /// <param name="session">session</param>
    /// <param name="checkAll">check all entries</param>
    /// <param name="unused">not used</param>
    /// <param name="strict">strict mode</param>
    public DocumentValidator( DocumentSession session, bool checkAll, int unused, bool strict )
    {
      //session
      Document = session;

      //strict mode
      strictMode = strict;

      // With checkAll false the entry check runs on empty lists.
      if ( checkAll )
      {
        //check all entries
        Data.lxr = -1;
        Data.lxs  = Document.Session.Entries;
        Data.lxt = Document.Rules;
      }
      else 
      {
        //check no entries
        Data.lxr  = 0;
        Data.lxs  = new System.Collections.Generic.List<LicenseEntry>();
        Data.lxt  = new System.Collections.Generic.List<LicenseEntry>();
      }
    }

    /// <summary>
    /// Instantiate a validator using the provided session and check
    /// </summary>
    /// <param name="session">session</param>
    /// <param name="check">activation check</param>
    public DocumentValidator( DocumentSession session, ActivationCheck check )
    {
      //session
      document = session;

      //activation check
      data = check;
    }

    /// <summary>
    /// Checks the entries, the expiry time, the renew time and, in strict mode, 
    /// that the session file path matches the stored payload.
    /// </summary>
    /// <returns>bool</returns>
    public override bool Check()
    {
      //check entries
      if ( ( null != Data ) && ( ! Data.Check() ) )
      {
        //error
        hwv = ((CheckBase)Data).lxu;

        //done
        return false;
      }

      //ensure the expiry time is not too far ahead
      if ( (int)System.DateTime.UtcNow.Subtract(Document.Session.ExpiresUtc).TotalMinutes < -1d * maxAgeMinutes ) 
      { 
        hwv = new ErrorInfo(9202); 
        
        return false; 
      }

      //ensure the renew time has not passed
      if ( (int)Document.Session.RenewUtc.Subtract( System.DateTime.UtcNow ).TotalMinutes < 0 )
      {
        hwv = new ErrorInfo(9203);
        
        return false;
      }

      //ensure the session file matches the payload
      if ( strictMode && Document.Session.IsTrial && Document.FilePath != Document.Session.Payload ) 
      {
        hwv = new ErrorInfo(9207);

        return false;
      }

      return true;
    }

    #region PROPERTIES

    /// <summary>
    /// When set, the session file path must match the stored payload.
    /// </summary>
    public bool Strict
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
    /// session reference
    /// </summary>
    public DocumentSession Document
    {
      get
      {
        return document;
      }
      set
      {
        document = value;
      }
    }

    /// <summary>
    /// activation check reference
    /// </summary>
    public ActivationCheck Data
    {
      get
      {
        return data;
      }
      set
      {
        data = value;
      }
    }

    /// <summary>
    /// tolerance in minutes
    /// </summary>
    public double MaxAgeMinutes
    {
      get
      {
        return maxAgeMinutes;
      }
      set
      {
        maxAgeMinutes = value;
      }
    }

    #endregion

    public enum ValidationLevel : int
    {
      Disabled = 0,
      Warning = 1,
      Enforced = 2,
    }

    #region MEMBER VARIABLES

    //session reference
    private DocumentSession document;

    //activation check
    private ActivationCheck data = new ActivationCheck();

    //strict mode flag
    private bool strictMode = true;

    //tolerance in minutes
    private double maxAgeMinutes = 10;

    #endregion
  }
