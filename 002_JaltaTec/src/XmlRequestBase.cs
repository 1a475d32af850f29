/*
 * Runs one request/response exchange with a remote service over XML. RunRequest takes the
 * subclass's XML from GetRawXml and stamps it with RequestGuid through TransformXml. Unless
 * encryption and decryption are both off, it also passes the text through a Decryptor bound to the
 * KeyProtector context. A public transport method chosen by MethodName receives the text through
 * reflection. ProcessXml then loads the reply with DocumentLoader and checks its content, result
 * code, optional base64 payload and echoed GUID. Most failure paths return false and leave a
 * ServiceException in LastError.
 */
using System;
using System.Text;
using System.Xml;
using System.Reflection;

internal abstract class XmlRequestBase : RequestBase
{
    public XmlRequestBase(string requestAction, string requestMethodName, HttpTransportBase transport, KeyProtector keyContext)
    {
        Action = requestAction;
        MethodName = requestMethodName;
        context = keyContext;
        Client = transport;
    }

    private readonly KeyProtector context;

    public KeyProtector Context
    {
        get => context;
    }

    private string action = "";

    public string Action
    {
        get => action;
        set => action = value;
    }

    private string methodName = "";

    public string MethodName
    {
        get => methodName;
        set => methodName = value;
    }

    private int errorNumber;

    public int ErrorNumber
    {
        get => errorNumber;
        set => errorNumber = value;
    }

    public abstract string GetRawXml();
    private string errorMessage = "";

    public virtual string ErrorMessage
    {
        get => errorMessage;
        set => errorMessage = value;
    }

    /// <summary>
    /// Starts as ServiceException(0) rather than null, so it can be read before any request runs.
    /// </summary>
    private ServiceException lastError = new ServiceException(0);

    public virtual ServiceException LastError
    {
        get => lastError;
        set => lastError = value;
    }

    private HttpTransportBase client;

    public HttpTransportBase Client
    {
        get => client;
        set => client = value;
    }

    private bool useEncryption = true;

    public virtual bool UseEncryption
    {
        get => useEncryption;
        set => useEncryption = value;
    }

    private bool requiresDecryption = true;

    /// <summary>
    /// Reads as true whenever UseEncryption is on, whatever value is stored; the setter takes
    /// effect only while UseEncryption is off. Example: with UseEncryption true, setting false
    /// still reads true; with UseEncryption false, setting false reads false.
    /// </summary>
    public virtual bool RequiresDecryption
    {
        get
        {
            if (!requiresDecryption)
            {
                if (UseEncryption)
                    return true;
            }

            return requiresDecryption;
        }

        set
        {
            if (!UseEncryption)
                requiresDecryption = value;
        }
    }

    private XmlNode responseNode;

    public virtual XmlNode ResponseNode
    {
        get => responseNode;
        set => responseNode = value;
    }

    /// <summary>
    /// Each instance gets a new GUID at construction, and later runs on the same instance reuse it
    /// until RenewGuid is called.
    /// </summary>
    private string requestGuid = Guid.NewGuid().ToString();

    public virtual string RequestGuid
    {
        get => requestGuid;
        set => requestGuid = value;
    }

    private TransformMode mode = TransformMode.Stamp;

    public virtual TransformMode Mode
    {
        get => mode;
        set => mode = value;
    }

    private bool retried;

    public virtual bool Retried
    {
        get => retried;
        set => retried = value;
    }

    /// <summary>
    /// Reflection finds a public instance method named MethodName on the transport's runtime type
    /// and passes the XML as its only argument. Exceptions thrown inside that method arrive wrapped
    /// in TargetInvocationException, which is why RunRequest unwraps InnerException.
    /// </summary>
    internal virtual XmlNode InvokeService(string xml) => (XmlNode)Client.GetType().InvokeMember(MethodName, BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.Public, null, Client, new object[] { xml });

    public virtual string GetProcessedXml()
    {
        string rawXml = GetRawXml();
        // An empty result makes RunRequest stop with false; LastError is not set on this path.
        if (string.IsNullOrEmpty(rawXml))
            return "";
        if (!UseEncryption)
        {
            if (!RequiresDecryption)
                return rawXml;
        }

        // Stamping happens before the Decryptor sees the text. Malformed raw XML can throw from
        // TransformXml here instead of being reported through LastError.
        var decryptor = new Decryptor(Context, TransformXml(rawXml));
        if (!UseEncryption)
            decryptor.Validation = ValidationMode.None;
        if (!decryptor.Process())
        {
            LastError = decryptor.LastError;
            return "";
        }

        return decryptor.OutputXml;
    }

    public virtual void RenewGuid() => RequestGuid = Guid.NewGuid().ToString();

    public virtual bool ProcessXml(ref string xml)
    {
        var document = new XmlDocument();
        // A null resolver keeps XmlDocument from fetching external DTDs or entities while it
        // parses the reply.
        document.XmlResolver = null;
        try
        {
            document.LoadXml(xml);
        }
        catch (Exception ex)
        {
            LastError = new ServiceException(9001, ex);
            return false;
        }

        var node = (XmlNode)document;
        if (ProcessXml(ref node))
        {
            // The caller's string is replaced only on success, with the loader's processed
            // document.
            xml = node.OuterXml;
            return true;
        }

        return false;
    }

    public virtual bool ProcessXml(ref XmlNode node)
    {
        var loader = new DocumentLoader(Context, node);
        // Signature checking is off for replies; when encryption is off, validation is off too.
        loader.VerifySignature = false;
        if (!UseEncryption)
            loader.Validation = ValidationMode.None;
        if (!loader.Process())
        {
            // When the loader fails, the unprocessed node is kept as ResponseNode so it can be
            // inspected.
            ResponseNode = node;
            LastError = loader.LastError;
            return false;
        }

        ResponseNode = loader.Document;
        node = ResponseNode;
        if (!ValidateContent(node))
            return false;
        int resultCode = 0;
        string resultMessage = "";
        XmlHelper.ReadInt(loader.Document.DocumentElement, Strings.GetString(68), ref resultCode);
        XmlHelper.ReadString(loader.Document.DocumentElement, Strings.GetString(110), ref resultMessage);
        ErrorNumber = resultCode;
        ErrorMessage = resultMessage;
        // A nonzero result code fails the request even when the document itself was valid.
        // ErrorNumber and ErrorMessage keep the server's values either way.
        if (resultCode != 0)
        {
            LastError = new ServiceException(9102, resultCode, new Exception(Strings.GetString(396) + resultCode.ToString()));
            return false;
        }

        string encodedContent = string.Empty;
        XmlHelper.ReadString(loader.Document.DocumentElement, Strings.GetString(431), ref encodedContent);
        // Only at ProtectionLevel.Encoded is the content element read as base64 UTF-8 text and
        // decoded in place. An invalid base64 value throws FormatException out of this method.
        if (Context.Level == ProtectionLevel.Encoded && !string.IsNullOrEmpty(encodedContent))
        {
            byte[] contentBytes = Convert.FromBase64String(encodedContent);
            string decodedContent = Encoding.UTF8.GetString(contentBytes, 0, contentBytes.Length);
            if (string.IsNullOrEmpty(decodedContent))
            {
                LastError = new ServiceException(9001, resultCode, new Exception(Strings.GetString(396) + resultCode.ToString()));
                return false;
            }

            var contentNode = loader.Document.DocumentElement.SelectSingleNode(Strings.GetString(431));
            if (contentNode == null)
            {
                LastError = new ServiceException(9001, resultCode, new Exception(Strings.GetString(396) + resultCode.ToString()));
                return false;
            }

            // Assigning InnerXml parses the decoded text as an XML fragment, and malformed text
            // throws XmlException.
            contentNode.InnerXml = decodedContent;
        }

        // GUID rules by mode: None skips the check; Stamp accepts a reply with no GUID but rejects
        // a different one; StampRequired rejects both a missing and a different GUID.
        if (Mode != TransformMode.None)
        {
            string responseGuid = "";
            XmlHelper.ReadString(loader.Document.DocumentElement, Strings.GetString(437), ref responseGuid);
            if (string.IsNullOrEmpty(responseGuid))
            {
                if (Mode == TransformMode.StampRequired)
                {
                    LastError = new ServiceException(9008);
                    return false;
                }
            }
            else if (responseGuid != RequestGuid)
            {
                LastError = new ServiceException(9008);
                return false;
            }
        }

        return true;
    }

    public virtual bool ValidateContent(XmlNode node)
    {
        // Runs before the result code is read, so a reply without this node fails here even when
        // it reports success.
        var contentNode = node.SelectSingleNode(Strings.GetString(473));
        if (contentNode is null || string.IsNullOrEmpty(contentNode.InnerText))
        {
            lastError = new ServiceException(9026);
            return false;
        }

        return true;
    }

    public virtual bool RunRequest()
    {
        string requestXml = string.Empty;
        if (UseEncryption || RequiresDecryption)
        {
            // Any error already recorded on the key context blocks the request, except code 9019,
            // which lets it proceed.
            if (Context.LastError.ErrorCode != 0 && Context.LastError.ErrorCode != 9019)
            {
                LastError = Context.LastError;
                return false;
            }

            // A read-only context is refused before any XML is built.
            if (Context.IsReadOnly)
            {
                LastError = new ServiceException(9020);
                return false;
            }

            requestXml = GetProcessedXml();
        }
        else
            requestXml = TransformXml(GetRawXml());
        // Empty XML, from GetRawXml or from a failed decryption step, ends the request before any
        // call is made.
        if (string.IsNullOrEmpty(requestXml))
            return false;
        XmlNode response;
        try
        {
            response = InvokeService(requestXml);
        }
        catch (Exception ex)
        {
            // There is one fallback: when the service URL starts with the checked prefix, its
            // first eight characters are replaced with another prefix and the call is repeated
            // once. The rewritten URL stays on Client for later requests.
            if (retried || !Client.ServiceUrl.StartsWith(Strings.GetString(492), StringComparison.OrdinalIgnoreCase))
            {
                LastError = new ServiceException(9101, ex.InnerException is null ? ex : ex.InnerException);
                return false;
            }

            Client.ServiceUrl = Strings.GetString(487) + Client.ServiceUrl.Substring(8);
            try
            {
                response = InvokeService(requestXml);
                return ProcessXml(ref response);
            }
            catch (Exception retryException)
            {
                LastError = new ServiceException(9101, retryException.InnerException is null ? retryException : retryException.InnerException);
                return false;
            }
        }

        // Reply processing runs outside the try, so its exceptions, such as a FormatException on
        // bad base64, reach the caller.
        return ProcessXml(ref response);
    }

    public static ResultCode ParseResultCode(string code)
    {
        // The comparison ignores surrounding whitespace and letter case; a null code throws
        // NullReferenceException from Trim.
        string normalized = code.Trim().ToUpperInvariant();
        // The FNV hash only picks a candidate case, and the string comparison inside each case
        // confirms the match, so a hash collision cannot return the wrong code. Input matching
        // none of the nine strings returns Code9.
        switch (HashHelper.ComputeFnvHash(normalized))
        {
            case 1474823750U:
                {
                    if (normalized == Strings.GetString(504))
                        return ResultCode.Code1;
                    break;
                }

            case 1135757423U:
                {
                    if (normalized == Strings.GetString(500))
                        return ResultCode.Code2;
                    break;
                }

            case 912236127U:
                {
                    if (normalized == Strings.GetString(268))
                        return ResultCode.Code4;
                    break;
                }

            case 1410273130U:
                {
                    if (normalized == Strings.GetString(284))
                        return ResultCode.Code8;
                    break;
                }

            case 1942912716U:
                {
                    if (normalized == Strings.GetString(256))
                        return ResultCode.Code7;
                    break;
                }

            case 2246359087U:
                {
                    if (normalized == Strings.GetString(511))
                        return ResultCode.OK;
                    break;
                }

            case 2892315813U:
                {
                    if (normalized == Strings.GetString(264))
                        return ResultCode.Code5;
                    break;
                }

            case 3076339336U:
                {
                    if (normalized == Strings.GetString(496))
                        return ResultCode.Code3;
                    break;
                }

            case 3623588609U:
                {
                    if (normalized == Strings.GetString(260))
                        return ResultCode.Code6;
                    break;
                }
        }

        return ResultCode.Code9;
    }

    protected virtual string TransformXml(string xml)
    {
        // Because && binds tighter than ||, the XML passes through untouched when Mode is None, or
        // when there is no RequestGuid and the mode is not StampRequired.
        if (Mode == TransformMode.None || string.IsNullOrEmpty(RequestGuid) && Mode != TransformMode.StampRequired)
            return xml;
        var document = new XmlDocument();
        document.XmlResolver = null;
        document.LoadXml(xml);
        return TransformDocument(document);
    }

    protected virtual string TransformDocument(XmlDocument document)
    {
        if (Mode == TransformMode.None)
            return document.OuterXml;
        string existingGuid = "";
        // A GUID already present under either of two element names means the document was stamped
        // before. It is returned as is, and RequestGuid is not compared with it.
        XmlHelper.ReadString(document.DocumentElement, Strings.GetString(280), ref existingGuid);
        if (string.IsNullOrEmpty(existingGuid))
            XmlHelper.ReadString(document.DocumentElement, Strings.GetString(300), ref existingGuid);
        if (!string.IsNullOrEmpty(existingGuid))
            return document.OuterXml;
        if (string.IsNullOrEmpty(RequestGuid))
        {
            // StampRequired makes a new GUID instead of giving up, so a stamp is always added in
            // that mode.
            if (Mode == TransformMode.StampRequired)
                RenewGuid();
            else
                return document.OuterXml;
        }

        // The GUID element goes under the node found at this path when one exists; otherwise
        // AddElement adds it at document level.
        var parent = (XmlElement)document.DocumentElement.SelectSingleNode(Strings.GetString(308));
        if (parent is null)
            XmlHelper.AddElement(ref document, Strings.GetString(280), RequestGuid);
        else
            XmlHelper.AddChildElement(ref document, ref parent, Strings.GetString(280), RequestGuid);
        return document.OuterXml;
    }

    /// <summary>
    /// Controls both the stamping of outgoing XML and the check of the GUID echoed in replies.
    /// </summary>
    public enum TransformMode
    {
        None,
        Stamp,
        StampRequired
    }

    /// <summary>
    /// Returned by ParseResultCode; Code9 is the fallback for unrecognized input.
    /// </summary>
    public enum ResultCode
    {
        OK,
        Code1,
        Code2,
        Code3,
        Code4,
        Code5,
        Code6,
        Code7,
        Code8,
        Code9
    }
}
