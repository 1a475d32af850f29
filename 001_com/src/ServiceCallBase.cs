/// <summary>
/// Base for one request and reply exchange: a subclass supplies the request markup through
/// GetXmlText, and SendAndParse drives the rest. After checking the session state, ExecuteRequest
/// adds a checksum token through PrepareRequestText and encrypts the text. InvokeService then calls
/// the Transport method named by MethodName, and TryParseNode decrypts, validates and reads the
/// reply. The stages record failures in LastError and signal them by returning false or an empty
/// string. ChecksumToken links the two sides, since a reply that carries a token must carry the one
/// sent.
/// </summary>
internal abstract class ServiceCallBase : IXmlConfigItem
{
    /// <summary>
    /// None skips the token on both sides. Optional adds and checks it only when it is present.
    /// Required creates one when it is empty and rejects a reply without it.
    /// </summary>
    public enum ChecksumMode2
    {
        None = 0,
        Optional = 1,
        Required = 2
    }
    /// <summary>
    /// ParseResultCode maps status text to these values; TryParseNode reads a numeric code instead
    /// and does not use this enum.
    /// </summary>
    public enum ResultCode
    {
        OK = 0,
        Busy = 1,
        Unauthorized = 2,
        NotFound = 3,
        Timeout = 4,
        InvalidResponse = 5,
        Expired = 6,
        Closed = 7,
        Disabled = 8,
        Unknown = 9
    }
    private KeyStoreSession m_objAppContext;
    /// <summary>
    /// Declared as HttpTransport, but InvokeService looks the method up by name on the runtime
    /// type. The instance's class must therefore declare a public method named MethodName, as
    /// ServiceTransport does.
    /// </summary>
    private HttpTransport m_objTransport;
    private int m_nResultCode = 0;
    private string m_strResultDescription = "";
    private ErrorInfo m_objResult = new ErrorInfo(0);
    private bool m_bRequiresEncryption = true;
    private bool m_bAllowPlainText = true;
    private bool m_bAllowUrlFallback = false;

    public abstract string GetXmlText();

    private System.Xml.XmlNode m_xmlResult = null;
    private string m_strService = "";
    private string m_strProtocol = "";
    private ChecksumMode2 m_eRequestStampType = ChecksumMode2.Optional;
    /// <summary>
    /// Each instance starts with its own GUID, so the token sent and expected differs per call
    /// object unless it is set or regenerated.
    /// </summary>
    private string m_strMessageID = System.Guid.NewGuid().ToString();

    public ServiceCallBase(string strService, string strProtocol, HttpTransport objTransport, KeyStoreSession objContext)
    {
        m_strService = strService;
        m_strProtocol = strProtocol;
        m_objAppContext = objContext;
        m_objTransport = objTransport;
    }
    /// <summary>Property AppContext (KeyStoreSession) </summary>

    public KeyStoreSession AppContext
    {
        get
        {
            return m_objAppContext;
        }
    }
    /// <summary>Property ServiceName (System.String) </summary>

    public string ServiceName
    {
        get
        {
            return m_strService;
        }

        set
        {
            m_strService = value;
        }
    }
    /// <summary>Property MethodName (System.String) </summary>

    public string MethodName
    {
        get
        {
            return m_strProtocol;
        }

        set
        {
            m_strProtocol = value;
        }
    }
    /// <summary>Property ErrorCode (System.Int32) </summary>

    public int ErrorCode
    {
        get
        {
            return m_nResultCode;
        }

        set
        {
            m_nResultCode = value;
        }
    }
    /// <summary>Property ErrorMessage (System.String) </summary>

    public virtual string ErrorMessage
    {
        get
        {
            return m_strResultDescription;
        }

        set
        {
            m_strResultDescription = value;
        }
    }
    /// <summary>Property LastError (ErrorInfo) </summary>

    public virtual ErrorInfo LastError
    {
        get
        {
            return m_objResult;
        }

        set
        {
            m_objResult = value;
        }
    }
    /// <summary>Property Transport (HttpTransport) </summary>

    public HttpTransport Transport
    {
        get
        {
            return m_objTransport;
        }

        set
        {
            m_objTransport = value;
        }
    }
    /// <summary>Property RequiresEncryption (System.Boolean) </summary>

    public virtual bool RequiresEncryption
    {
        get
        {
            return m_bRequiresEncryption;
        }

        set
        {
            m_bRequiresEncryption = value;
        }
    }
    /// <summary>Property AllowPlainText (System.Boolean) </summary>

    public virtual bool AllowPlainText
    {
        // Reads true whenever RequiresEncryption is true, whatever was stored. Example: stored
        // false with RequiresEncryption true reads as true. It can read false only when encryption
        // is not required.
        get
        {
            if (!m_bAllowPlainText)
            {
                if (RequiresEncryption)
                    return true;
            }

            return m_bAllowPlainText;
        }

        // Ignored while RequiresEncryption is true, so RequiresEncryption must be set to false
        // before this setting has any effect.
        set
        {
            if (!RequiresEncryption)
                m_bAllowPlainText = value;
        }
    }
    /// <summary>Property ResponseNode (System.Xml.XmlNode) </summary>

    public virtual System.Xml.XmlNode ResponseNode
    {
        get
        {
            return m_xmlResult;
        }

        set
        {
            m_xmlResult = value;
        }
    }
    /// <summary>Property ChecksumToken (System.String) </summary>

    public virtual string ChecksumToken
    {
        get
        {
            return m_strMessageID;
        }

        set
        {
            m_strMessageID = value;
        }
    }
    /// <summary>Property ChecksumMode (ChecksumMode2) </summary>

    public virtual ChecksumMode2 ChecksumMode
    {
        get
        {
            return m_eRequestStampType;
        }

        set
        {
            m_eRequestStampType = value;
        }
    }
    /// <summary>Property AllowUrlFallback (System.Boolean) </summary>

    public virtual bool AllowUrlFallback
    {
        get
        {
            return m_bAllowUrlFallback;
        }

        set
        {
            m_bAllowUrlFallback = value;
        }
    }

    /// <summary>
    /// Reflection finds a public instance method on Transport's runtime type. Exceptions thrown
    /// inside that method arrive wrapped in a TargetInvocationException, which is why SendAndParse
    /// reports the inner exception.
    /// </summary>
    internal virtual System.Xml.XmlNode InvokeService(string str)
    {
        return (System.Xml.XmlNode)Transport.GetType().InvokeMember(MethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public, null, Transport, new object[] {
            str
        });
    }
    /// <summary>
    /// Returns the text to send, or "" on failure with LastError set by GetXmlText or by the
    /// encryption processor.
    /// </summary>
    public virtual string ExecuteRequest()
    {
        string strMessage = GetXmlText();

        if (string.IsNullOrEmpty(strMessage))
            return "";

        // With no encryption required and plain text not allowed, the built message is returned as
        // is, without the checksum token.
        if (!RequiresEncryption)
        {
            if (!AllowPlainText)
                return strMessage;
        }

        XmlEncryptionProcessor objProcessor = new XmlEncryptionProcessor(AppContext, PrepareRequestText(strMessage));
        if (!RequiresEncryption)
            objProcessor.Scope = Priority.None;

        if (!objProcessor.Process())
        {
            LastError = objProcessor.Error;
            return "";
        }

        return objProcessor.ResultXml;
    }

    public virtual void RegenerateChecksumToken()
    {
        ChecksumToken = System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Parses with no XML resolver and reports malformed text as 9001. On success, strMessage is
    /// replaced with the processed reply's markup.
    /// </summary>
    public virtual bool ParseResponseText(ref string strMessage)
    {
        System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
        xmlDocument.XmlResolver = null;

        try
        {
            xmlDocument.LoadXml(strMessage);
        }
        catch (System.Exception ex)
        {
            LastError = new ErrorInfo(9001, ex);
            return false;
        }

        System.Xml.XmlNode xmlResult = xmlDocument;
        if (TryParseNode(ref xmlResult))
        {
            strMessage = xmlResult.OuterXml;
            return true;
        }

        return false;
    }

    public virtual bool TryParseNode(ref System.Xml.XmlNode xmlResult)
    {
        XmlDecryptionProcessor objProcessor = new XmlDecryptionProcessor(AppContext, xmlResult);
        // Only the node itself is processed, not its descendants.
        objProcessor.SearchDescendants = false;
        if (!RequiresEncryption)
        {
            objProcessor.Scope = Priority.None;
        }
        if (!objProcessor.Process())
        {
            // After a failed decryption, ResponseNode holds the unprocessed input.
            ResponseNode = xmlResult;
            LastError = objProcessor.Error;
            return false;
        }

        ResponseNode = objProcessor.ResultDocument;
        // xmlResult is passed by ref, so the caller gets back the decrypted document.
        xmlResult = ResponseNode;
        if (!ValidateResponseNode(xmlResult))
            return false;

        int nResultCode = 0;
        string strResultDescription = "";

        XmlHelper.ReadInt(objProcessor.ResultDocument.DocumentElement, ResourceStrings2.Lookup(74480), ref nResultCode);
        XmlHelper.ReadInnerXml(objProcessor.ResultDocument.DocumentElement, ResourceStrings2.Lookup(73919), ref strResultDescription);
        // The code and description are stored before the check below, so ErrorCode and
        // ErrorMessage also reflect a failed reply.
        ErrorCode = nResultCode;
        ErrorMessage = strResultDescription;

        // Any non-zero service code fails with 9102, which carries that code.
        if (nResultCode != 0)
        {
            LastError = new ErrorInfo(9102, nResultCode, new System.Exception(ResourceStrings2.Lookup(70612) + nResultCode.ToString()));
            return false;
        }

        string strEncryptedData = string.Empty;
        XmlHelper.ReadInnerXml(objProcessor.ResultDocument.DocumentElement, ResourceStrings2.Lookup(70540), ref strEncryptedData);

        // At High protection the data element holds Base64 text that is decoded as UTF-8 and
        // written back as markup. Example: "PGEvPg==" decodes to "<a/>", which becomes the
        // element's content.
        if (AppContext.ProtectionLevel == SamplingRate.High)
        {
            if (!string.IsNullOrEmpty(strEncryptedData))
            {
                byte[] genericBuffer = System.Convert.FromBase64String(strEncryptedData);
                string strDecoded = System.Text.Encoding.UTF8.GetString(genericBuffer, 0, genericBuffer.Length);

                // An empty decoding, or no element at that path to receive it, fails with 9001.
                if (string.IsNullOrEmpty(strDecoded))
                {
                    LastError = new ErrorInfo(9001, nResultCode, new System.Exception(ResourceStrings2.Lookup(70612) + nResultCode.ToString()));
                    return false;
                }

                System.Xml.XmlNode xmlDataNode = objProcessor.ResultDocument.DocumentElement.SelectSingleNode(ResourceStrings2.Lookup(70540));
                if (xmlDataNode == null)
                {
                    LastError = new ErrorInfo(9001, nResultCode, new System.Exception(ResourceStrings2.Lookup(70612) + nResultCode.ToString()));
                    return false;
                }
                xmlDataNode.InnerXml = strDecoded;
            }
        }

        // Example with Optional and token "abc" sent: a reply without the element passes, and a
        // reply carrying "abd" fails with 9008. With Required, a missing element also fails.
        if (ChecksumMode != ChecksumMode2.None)
        {
            string strMessageId = "";
            XmlHelper.ReadInnerXml(objProcessor.ResultDocument.DocumentElement, ResourceStrings2.Lookup(70544), ref strMessageId);
            if (string.IsNullOrEmpty(strMessageId))
            {
                if (ChecksumMode == ChecksumMode2.Required)
                {
                    LastError = new ErrorInfo(9008);

                    return false;
                }
            }
            else if (strMessageId != ChecksumToken)
            {
                LastError = new ErrorInfo(9008);

                return false;
            }
        }

        return true;
    }
    public virtual bool ValidateResponseNode(System.Xml.XmlNode xmlResult)
    {
        // A reply passes only if a node exists at a looked-up path and its text is non-empty;
        // otherwise the result becomes 9026.
        System.Xml.XmlNode xmlInfo = xmlResult.SelectSingleNode(ResourceStrings2.Lookup(70475));
        if (xmlInfo == null || string.IsNullOrEmpty(xmlInfo.InnerText))
        {
            m_objResult = new ErrorInfo(9026);
            return false;
        }

        return true;
    }
    public virtual bool SendAndParse()
    {
        string strRequest = string.Empty;

        if (RequiresEncryption || AllowPlainText)
        {
            // A session status of 0 or 9019 lets the call go ahead; any other status is copied to
            // LastError.
            if (AppContext.Status.ErrorCode != 0 && AppContext.Status.ErrorCode != 9019)
            {
                LastError = AppContext.Status;
                return false;
            }

            // A locked session stops the call with 9020 before anything is built.
            if (AppContext.IsLocked)
            {
                LastError = new ErrorInfo(9020);
                return false;
            }

            strRequest = ExecuteRequest();
        }
        else
        {
            // Reached only when both flags read false, which AllowPlainText allows only when
            // RequiresEncryption is false. The request then skips ExecuteRequest and goes out with
            // at most a checksum token.
            strRequest = PrepareRequestText(GetXmlText());
        }

        if (string.IsNullOrEmpty(strRequest))
            return false;

        System.Xml.XmlNode xmlResponse;
        try
        {
            xmlResponse = InvokeService(strRequest);
        }
        catch (System.Exception ex)
        {
            // Falls back only when fallback is enabled and the URL starts with a looked-up prefix;
            // otherwise the exception is reported as 9101.
            if (!m_bAllowUrlFallback || !Transport.ServiceUrl.StartsWith(ResourceStrings2.Lookup(70719), System.StringComparison.OrdinalIgnoreCase))
            {
                LastError = new ErrorInfo(9101, ex.InnerException == null ? ex : ex.InnerException);
                return false;
            }

            // Keeps the URL from its ninth character on, behind another looked-up prefix. The
            // change stays on the Transport, so later calls sharing it use the new URL.
            Transport.ServiceUrl = ResourceStrings2.Lookup(68532) + Transport.ServiceUrl.Substring(8);
            try
            {
                xmlResponse = InvokeService(strRequest);
                // Retried once. Errors from the retry or from parsing its reply both end as 9101.
                return TryParseNode(ref xmlResponse);
            }
            catch (System.Exception exRetry)
            {
                LastError = new ErrorInfo(9101, exRetry.InnerException == null ? exRetry : exRetry.InnerException);
                return false;
            }
        }

        return TryParseNode(ref xmlResponse);
    }
    /// <summary>Function ParseResultCode</summary>

    public static ResultCode ParseResultCode(string strValue)
    {
        // Trims and upper-cases before comparing, so surrounding spaces and letter case do not
        // affect the match. Text matching none of the nine looked-up strings yields Unknown.
        string strCode = strValue.Trim().ToUpperInvariant();

        if (strCode == ResourceStrings2.Lookup(68226))
            return ResultCode.OK;
        if (strCode == ResourceStrings2.Lookup(68190))
            return ResultCode.Busy;
        if (strCode == ResourceStrings2.Lookup(68178))
            return ResultCode.Unauthorized;
        if (strCode == ResourceStrings2.Lookup(67479))
            return ResultCode.NotFound;
        if (strCode == ResourceStrings2.Lookup(67499))
            return ResultCode.Timeout;
        if (strCode == ResourceStrings2.Lookup(93287))
            return ResultCode.InvalidResponse;
        if (strCode == ResourceStrings2.Lookup(90227))
            return ResultCode.Expired;
        if (strCode == ResourceStrings2.Lookup(90231))
            return ResultCode.Closed;
        if (strCode == ResourceStrings2.Lookup(90113))
            return ResultCode.Disabled;

        return ResultCode.Unknown;
    }
    protected virtual string PrepareRequestText(string strMessageProcessed)
    {
        // Example: Optional with an empty ChecksumToken returns the text untouched, while Required
        // parses it so PrepareRequestDocument can create a token.
        if (ChecksumMode == ChecksumMode2.None || (string.IsNullOrEmpty(ChecksumToken) && ChecksumMode != ChecksumMode2.Required))
            return strMessageProcessed;

        System.Xml.XmlDocument xmlMessage = new System.Xml.XmlDocument();
        xmlMessage.XmlResolver = null;
        xmlMessage.LoadXml(strMessageProcessed);
        return PrepareRequestDocument(xmlMessage);
    }
    protected virtual string PrepareRequestDocument(System.Xml.XmlDocument xmlMessage)
    {
        if (ChecksumMode == ChecksumMode2.None)
            return xmlMessage.OuterXml;

        string strCompressed = "";
        // A value already present under either looked-up element leaves the document unchanged, so
        // preparing the same text twice does not add a second token.
        XmlHelper.ReadInnerXml(xmlMessage.DocumentElement, ResourceStrings2.Lookup(89582), ref strCompressed);
        if (string.IsNullOrEmpty(strCompressed))
            XmlHelper.ReadInnerXml(xmlMessage.DocumentElement, ResourceStrings2.Lookup(89596), ref strCompressed);

        if (!string.IsNullOrEmpty(strCompressed))
        {
            return xmlMessage.OuterXml;
        }

        if (string.IsNullOrEmpty(ChecksumToken))
        {
            // Only Required creates a missing token; Optional sends without one.
            if (ChecksumMode == ChecksumMode2.Required)
                RegenerateChecksumToken();
            else
                return xmlMessage.OuterXml;
        }

        // The token goes inside the element found at a looked-up path when that element exists,
        // otherwise directly under the root.
        System.Xml.XmlElement xmlSecurity = (System.Xml.XmlElement)xmlMessage.DocumentElement.SelectSingleNode(ResourceStrings2.Lookup(89499));
        if (xmlSecurity == null)
            XmlHelper.AppendElement(ref xmlMessage, ResourceStrings2.Lookup(89582), ChecksumToken);
        else
            XmlHelper.AppendChildElement(ref xmlMessage, ref xmlSecurity, ResourceStrings2.Lookup(89582), ChecksumToken);

        return xmlMessage.OuterXml;

    }

}
