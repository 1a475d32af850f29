/*
 * Holds RSA key material for a session, either by loading a LicenseFile from an author key and IV
 * or by taking two RsaXmlCipher objects directly. Each key-buffer property and StoreName use the
 * loaded LicenseFile first. They fall back to the cipher fields only when no LicenseFile exists,
 * which is the case for the internal constructor and after Clear or Dispose. The constructors
 * throw no load failures; they record them in an ErrorInfo that callers read through Status.
 */
using System;
using System.Security.Permissions;
using System.Text;

internal class KeyStoreSession: IDisposable
{
    #region Private fields

    /// <summary>
    /// These cipher fields back the four key-buffer properties only while protectedDecryptor is
    /// null; the internal constructor fills just protectedRKData and protectedEData.
    /// </summary>
    private RsaXmlCipher protectedRKData = null;
    private RsaXmlCipher protectedEData = null;
    private RsaXmlCipher protectedRKIV = null;
    private RsaXmlCipher protectedEIV = null;
    private LicenseFile protectedDecryptor;
    private bool disposed = false;

    #endregion

    #region Private variables

    private String myVerInfo = String.Empty;
    /// <summary>
    /// Starts as ErrorInfo(0) and is replaced by initialize or loadEncryptionKeys when a load fails
    /// or a warning applies.
    /// </summary>
    private ErrorInfo nsReturn = new ErrorInfo(0);

    #endregion

    #region Constructors

    public KeyStoreSession(String authorKey, String authorIV)
    {
        initialize(authorKey, authorIV);
    }

    /// <summary>
    /// The bool argument is ignored; the body does exactly what the two-argument constructor does.
    /// </summary>
    [Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the AuthorEncryptionKey constructor that does not specify the KeyStore.", false)]
    public KeyStoreSession(String authorKey, String authorIV, bool KeyStore)
    {
        initialize(authorKey, authorIV);
    }

    /// <summary>
    /// No LicenseFile is created here, so PrimaryKeyBuffer returns AppServerIV, SecondaryKeyBuffer
    /// returns AppServerKey, both aux buffers return null, and ProtectionLevel cannot be read.
    /// </summary>
    internal KeyStoreSession(String verInfo, RsaXmlCipher AppServerIV, RsaXmlCipher AppServerKey)
    {
        myVerInfo = verInfo;
        protectedRKData = AppServerIV;
        protectedEData = AppServerKey;
    }
    private void initialize(String authorKey, String authorIV)
    {
        // The decryptor is initialized with the key before TryLoad reads the IV string. On failure
        // its LastError becomes Status and the method stops, but protectedDecryptor stays set, so
        // the properties still read from it.
        protectedDecryptor = new LicenseFile();
        protectedDecryptor.initialize(authorKey);
        if (!protectedDecryptor.TryLoad(authorIV))
        {
            nsReturn = protectedDecryptor.LastError;
            return;
        }

        // A LicenseFile with an expiry still loads, but Status then carries 9019, the same
        // condition HasWarning reports.
        if (protectedDecryptor.HasExpiry)
            nsReturn = new ErrorInfo(9019);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Delegates to the six-argument overload with both extra XML strings built from empty byte
    /// arrays, so only the primary key and IV come from the caller.
    /// </summary>
    private void loadEncryptionKeys(String verInfo, String authorIV, String authorKey, bool keyStore)
    {
        System.Text.ASCIIEncoding headerByteStringValue = new System.Text.ASCIIEncoding();

        loadEncryptionKeys(verInfo, authorIV, authorKey, headerByteStringValue.GetString(new byte[] { }), headerByteStringValue.GetString(new byte[] { }), keyStore);
    }

    private void loadEncryptionKeys(String verInfo, String authorIV, String authorKey, String authorKey2, String authorIV2, bool keyStore)
    {
        myVerInfo = verInfo;

        // Comparing the enum as int sends Version2 and every later SamplingRate value down the
        // four-cipher path; earlier values build only protectedRKData and protectedEData.
        if ((int)protectedDecryptor.LicenseType >= (int)SamplingRate.Version2)
        {

            if (keyStore)
            {
                protectedRKData = new RsaXmlCipher();
                protectedRKIV = new RsaXmlCipher();
                protectedEData = new RsaXmlCipher(4096);
                protectedEIV = new RsaXmlCipher(4096);
            }
            else
            {
                protectedRKData = new RsaXmlCipher();
                protectedRKIV = new RsaXmlCipher();
                protectedEData = new RsaXmlCipher(4096);
                protectedEIV = new RsaXmlCipher(4096);
            }

            // Each import block stops at its first failure, stores the exception in Status and
            // returns, so ciphers in later blocks stay unimported; 9003 marks a failure in the
            // first block and 9002 in the second.
            try
            {
                protectedRKData.ImportXml(authorIV);
                protectedRKIV.ImportXml(authorKey2);
            }
            catch (Exception ex)
            {
                nsReturn = new ErrorInfo(9003, ex);
                return;
            }
            try
            {
                protectedEData.ImportXml(authorKey);
                protectedRKIV.ImportXml(authorIV2);
            }
            catch (Exception ex)
            {
                nsReturn = new ErrorInfo(9002, ex);
                return;
            }

        }
        else
        {
            if (keyStore)
            {
                protectedRKData = new RsaXmlCipher();
                protectedEData = new RsaXmlCipher();
            }
            else
            {
                protectedRKData = new RsaXmlCipher();
                protectedEData = new RsaXmlCipher();
            }

            try
            {
                protectedRKData.ImportXml(authorIV);
            }
            catch (Exception ex)
            {
                nsReturn = new ErrorInfo(9003, ex);
                return;
            }
            try
            {
                protectedEData.ImportXml(authorKey);
            }
            catch (Exception ex)
            {
                nsReturn = new ErrorInfo(9002, ex);
                return;
            }
            try
            {
                protectedRKData.ImportXml(authorIV);
            }
            catch (Exception ex)
            {
                nsReturn = new ErrorInfo(9003, ex);
                return;
            }
            try
            {
                protectedEData.ImportXml(authorKey);
            }
            catch (Exception ex)
            {
                nsReturn = new ErrorInfo(9002, ex);
            }
        }
    }

    #endregion
    
#region Public properties

    internal RsaXmlCipher PrimaryKeyBuffer
    {
        get
        {
            // The LicenseFile's signature wins when one is loaded; otherwise the cipher passed in
            // or built by this class is returned.
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.PrimarySignature;
            }

            return protectedRKData;
        }
    }

    internal RsaXmlCipher SecondaryKeyBuffer
    {
        get
        {
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.SecondarySignature;
            }

            return protectedEData;
        }
    }

    internal RsaXmlCipher PrimaryAuxBuffer
    {
        get
        {
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.PrimaryKey;
            }

            return protectedRKIV;
        }
    }

    internal RsaXmlCipher SecondaryAuxBuffer
    {
        get
        {
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.SecondaryKey;
            }

            return protectedEIV;
        }
    }

    internal LicenseFile Settings
    {
        get
        {
            return protectedDecryptor;
        }
    }

    public String StoreName
    {
        get
        {
            // Returns the licensee name from the loaded LicenseFile, otherwise the verInfo string,
            // which Clear and Dispose empty.
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.LicenseeName;
            }

            return myVerInfo;
        }
    }

    /// <summary>
    /// Allows a client to retrieve exception, error or warning data returned
    /// by a method in this class.
    /// </summary>
    public ErrorInfo Status
    {
        get { return nsReturn; }
    }

    public bool HasWarning
    {
        get {
            // HasWarning and IsLocked return false whenever no LicenseFile is held, including
            // after Clear or Dispose.
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.HasExpiry;
            }

            return false;
        }
    }

    /// <summary>
    /// Returns true if the author encryption string is expired.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            if (protectedDecryptor != null)
            {
                return protectedDecryptor.IsExpired;
            }

            return false;
        }
    }

    internal SamplingRate ProtectionLevel
    {
        // Reads protectedDecryptor without a null check, so it needs a session built from an
        // author key and IV that has not been cleared or disposed.
        get { return this.protectedDecryptor.LicenseType; }
    }

    #endregion

    /// <summary>
    /// Immediately sets to null references to sensitive data.
    /// </summary>
    [Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.", false)]
    public void Clear()
    {
        // Wipes the LicenseFile through ClearSensitiveData and drops it. After that, the
        // properties fall back to the cipher fields, which are then cleared and set to null as
        // well.
        if (protectedDecryptor != null)
        {
            protectedDecryptor.ClearSensitiveData();
            protectedDecryptor = null;
        }
        
        if (!String.IsNullOrEmpty(myVerInfo))
        {
            myVerInfo = "";
        }
        
        if (protectedRKData != null)
        {
            protectedRKData.Clear();
            protectedRKData = null;
        }

        if (protectedEData != null)
        {
            protectedEData.Clear();
            protectedEData = null;
        }

    }

#region IDisposable implementation
    protected virtual void Dispose(bool disposing)
    {
        // The disposed flag makes every call after the first do nothing; only the disposing path
        // releases the LicenseFile and the two cipher fields.
        if (!this.disposed)
        {
            if (disposing)
            {
                if (protectedDecryptor != null)
                {
                    protectedDecryptor.Dispose();
                    protectedDecryptor = null;
                }

                if (!String.IsNullOrEmpty(myVerInfo))
                {
                    myVerInfo = String.Empty;
                }

                if (protectedRKData != null)
                {
                    protectedRKData.Dispose();
                    protectedRKData = null;
                }

                if (protectedEData != null)
                {
                    protectedEData.Dispose();
                    protectedEData = null;
                }
            }


            disposed = true;
        }
    }
    /// <summary>
    /// Runs the cleanup in Dispose(bool) with disposing set to true.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in the overloaded call method above.
        Dispose(true);
    }
#endregion
}
