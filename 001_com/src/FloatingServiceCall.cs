/// <summary>
/// Shared request builder for the five session commands. The command name also serves as
/// MethodName, so it picks the method of that name called on ServiceTransport.
/// </summary>
internal abstract class FloatingServiceCall : ServiceCallBase
{
    /// <summary>
    /// The constructor turns each member's name into MethodName with ToString, and GetXmlText also
    /// writes that name into the request. Renaming a member therefore needs a ServiceTransport
    /// method with the new name.
    /// </summary>
    public enum NetworkFloatingServiceCallType
    {
        OpenSession = 0,
        PollSession = 1,
        CloseSession = 2,
        CheckinSession = 3,
        CheckoutSession = 4,
    }
    /// <summary>
    /// Every constructor overwrites this value. It decides which body fields GetXmlText writes.
    /// </summary>
    private NetworkFloatingServiceCallType m_CommandType = NetworkFloatingServiceCallType.PollSession;
    private int m_nSession = 0;
    private string m_strSessionID = "";
    private string m_strObjectReference = "";
    private string m_strAccessKey = string.Empty;
    /// <summary>
    /// Backs Amount, which GetXmlText sends only for CheckoutSession.
    /// </summary>
    private decimal m_dTimeout = 0;

    /// <summary>
    /// Backs ExtraPayload; when it is set, its content is appended inside the request body element.
    /// </summary>
    private System.Xml.XmlDocument m_xmlAppRequest = null;

    /// <summary>
    /// Backs RawResponse. It is null until TryParseNode runs, then holds a separate copy of the
    /// reply as it arrived, before decryption.
    /// </summary>
    private System.Xml.XmlDocument m_xmlNativeRequest = null;
    /// <summary>
    /// Backs SendNote, which only affects the CheckinSession note rule in GetXmlText.
    /// </summary>
    private bool m_bSendNote = false;
    private string m_strCheckinObject = "";
    /// <summary>
    /// Passes a looked-up service name and the call type's name to the base, which keeps them as
    /// ServiceName and MethodName.
    /// </summary>
    public FloatingServiceCall(NetworkFloatingServiceCallType ECallType, ServiceTransport objTransport, KeyStoreSession objContext) : base(ResourceStrings2.Lookup(74140), ECallType.ToString(), objTransport, objContext)
    {
        m_CommandType = ECallType;
    }
    /// <summary>Property SessionNumber (System.Int32) </summary>

    public int SessionNumber
    {
        get
        {
            return m_nSession;
        }
        set
        {
            m_nSession = value;
        }
    }
    /// <summary>Property SessionKey (System.String) </summary>

    public string SessionKey
    {
        get
        {
            return m_strSessionID;
        }

        set
        {
            m_strSessionID = value;
        }
    }
    /// <summary>Property SessionToken (System.String) </summary>

    public string SessionToken
    {
        get
        {
            return m_strObjectReference;
        }
        set
        {
            m_strObjectReference = value;
        }
    }
    /// <summary>Property OptionalKey (System.String) </summary>

    public string OptionalKey
    {
        get
        {
            return m_strAccessKey;
        }

        set
        {
            m_strAccessKey = value;
        }
    }
    /// <summary>Property Amount (System.Decimal) </summary>

    public decimal Amount
    {
        get
        {
            return m_dTimeout;
        }

        set
        {
            m_dTimeout = value;
        }
    }
    /// <summary>Property Note (System.String) </summary>

    public string Note
    {
        get
        {
            return m_strCheckinObject;
        }

        set
        {
            m_strCheckinObject = value;
        }
    }
    /// <summary>Property ExtraPayload (System.Xml.XmlDocument) </summary>

    public System.Xml.XmlDocument ExtraPayload
    {
        get
        {
            return m_xmlAppRequest;
        }

        set
        {
            m_xmlAppRequest = value;
        }
    }
    /// <summary>Property SendNote (System.Boolean) </summary>

    public bool SendNote
    {
        get
        {
            return m_bSendNote;
        }

        set
        {
            m_bSendNote = value;
        }
    }
    /// <summary>Property RawResponse (System.Xml.XmlDocument) </summary>

    public System.Xml.XmlDocument RawResponse
    {
        get
        {
            return m_xmlNativeRequest;
        }
    }

    /// <summary>Property Request (DocumentState) </summary>

    public DocumentState Request
    {
        get
        {
            // Builds a new DocumentState on every read, from AppContext, the raw reply (which may
            // still be null) and the current RequiresEncryption value.
            return new DocumentState(AppContext, RawResponse, RequiresEncryption, true);
        }
    }
    public override string GetXmlText()
    {
        // Precondition: Open needs a non-zero SessionNumber and a non-empty SessionKey, and every
        // other command needs a SessionToken. Example: a PollCall with SessionToken "" sets 9001
        // and returns "", so ExecuteRequest returns "" and SendAndParse returns false without
        // sending.
        if ((m_CommandType != NetworkFloatingServiceCallType.OpenSession && string.IsNullOrEmpty(SessionToken)) || (m_CommandType == NetworkFloatingServiceCallType.OpenSession && (SessionNumber == 0 || string.IsNullOrEmpty(SessionKey))))
        {
            LastError = new ErrorInfo(9001);
            return "";
        }
        try
        {
            // Layout: a root element holding the method name and store name, then one child
            // element that holds the timestamp and the command-specific fields.
            System.Xml.XmlDocument xmlMessage = XmlHelper.CreateDocument(ResourceStrings2.Lookup(74052));
            XmlHelper.AppendElement(ref xmlMessage, ResourceStrings2.Lookup(74070), MethodName);
            XmlHelper.AppendElement(ref xmlMessage, ResourceStrings2.Lookup(74084), AppContext.StoreName);

            System.Xml.XmlElement xmlMessageElement = xmlMessage.CreateElement(ResourceStrings2.Lookup(74100));
            xmlMessage.DocumentElement.AppendChild(xmlMessageElement);


            string t = ResourceStrings2.Lookup(74007);
            // The local time is converted to UTC, then formatted with a looked-up pattern and
            // suffix.
            System.DateTime DtUTC = System.DateTime.Now;
            DtUTC = DtUTC.ToUniversalTime();
            XmlHelper.AppendChildElement(ref xmlMessage, ref xmlMessageElement, t, DtUTC.ToString(ResourceStrings2.Lookup(73944)) + ResourceStrings2.Lookup(73946));


            // Open identifies the session by number and key, and adds OptionalKey only when it is
            // non-empty. The other commands send SessionToken instead.
            if (m_CommandType == NetworkFloatingServiceCallType.OpenSession)
            {
                XmlHelper.AppendChildIntElement(ref xmlMessage, ref xmlMessageElement, ResourceStrings2.Lookup(73948), SessionNumber);
                XmlHelper.AppendChildElement(ref xmlMessage, ref xmlMessageElement, ResourceStrings2.Lookup(73942), SessionKey);
                if (!string.IsNullOrEmpty(OptionalKey))
                {
                    XmlHelper.AppendChildElement(ref xmlMessage, ref xmlMessageElement, ResourceStrings2.Lookup(73953), OptionalKey);
                }
            }
            else
            {
                XmlHelper.AppendChildElement(ref xmlMessage, ref xmlMessageElement, ResourceStrings2.Lookup(73980), SessionToken);
                if (NetworkFloatingServiceCallType.CheckoutSession == m_CommandType)
                {
                    XmlHelper.AppendChildDecimalElement(ref xmlMessage, ref xmlMessageElement, ResourceStrings2.Lookup(73858), Amount);
                }
                // Checkout and Poll always send the note element, even when Note is empty. Checkin
                // sends it only when Note is non-empty and SendNote is true, and Close never sends
                // it.
                if (NetworkFloatingServiceCallType.CheckoutSession == m_CommandType || NetworkFloatingServiceCallType.PollSession == m_CommandType || (NetworkFloatingServiceCallType.CloseSession != m_CommandType && !string.IsNullOrEmpty(m_strCheckinObject) && m_bSendNote))
                {
                    XmlHelper.AppendChildElement(ref xmlMessage, ref xmlMessageElement, ResourceStrings2.Lookup(75465), m_strCheckinObject);
                }
            }
            if (ExtraPayload != null)
            {
                // The payload goes after all the fields written above.
                XmlHelper.AppendDocumentToElement(ref xmlMessage, ref xmlMessageElement, ExtraPayload);
            }

            return xmlMessage.InnerXml;
        }
        catch (System.Exception ex)
        {
            // Any exception while building sets 9001 with the exception attached and returns an
            // empty string, the same result as a failed precondition.
            LastError = new ErrorInfo(9001, ex);
            return "";
        }
    }
    /// <summary>
    /// Copies the reply before the base decrypts it. The copy is re-parsed from OuterXml, so it
    /// does not change when xmlResult is replaced, and it is kept even if base processing then
    /// fails.
    /// </summary>
    public override bool TryParseNode(ref System.Xml.XmlNode xmlResult)
    {
        m_xmlNativeRequest = new System.Xml.XmlDocument();
        m_xmlNativeRequest.XmlResolver = null;
        m_xmlNativeRequest.LoadXml(xmlResult.OuterXml);

        return base.TryParseNode(ref xmlResult);
    }
}
