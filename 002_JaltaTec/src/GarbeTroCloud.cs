/// <summary>
/// Builds XML request bodies for several remote service calls and reads their XML replies into
/// typed properties. Each request class derives from XmlRequestBase. A caller fills the settable
/// properties, GetRawXml checks the required ones and serializes them, and ProcessXml copies reply
/// elements back into fields that are exposed through read-only properties, after a validation
/// step. Each request is bound at construction to a transport: ResourceXmlFactory, VersionXmlLoader
/// or DeviceXmlLoader. Each of these is an HttpTransportBase that takes its service URL from a
/// resource string, posts request text through PostXmlRequest, and either parses the reply into an
/// XmlDocument or throws the stored error. When validation fails, GetRawXml sets LastError and
/// returns an empty string instead of throwing, and ServerAddress splits a pipe-separated address
/// string from a status reply into its parts.
/// </summary>
internal class StatusRequest : XmlRequestBase
{

    /// <summary>
    /// Sent only when positive. GetRawXml needs at least one of offset and limit to be positive
    /// before it builds a request.
    /// </summary>
    private int offset;

    private string filter = "";

    private int limit;

    private string userName = "";

    /// <summary>
    /// Starts from a string-table value rather than empty. GetRawXml still refuses to build a
    /// request if a caller sets it to null or empty.
    /// </summary>
    private string password = Strings.GetString(15161);

    private bool includeDetails;

    private string token = "";

    /// <summary>
    /// Holds ResultCode.Code9 until ProcessXml reaches the status read. A reply rejected earlier,
    /// by validation or by a nonzero error number, leaves this default in place.
    /// </summary>
    private ResultCode status = ResultCode.Code9;

    private int total;

    private string message = "";

    /// <summary>
    /// Stays None until a reply is parsed. ParseProtocolKind also yields None for any text it does
    /// not recognize.
    /// </summary>
    private ProtocolKind protocol = ProtocolKind.None;

    private string signature = "";

    /// <summary>
    /// Null until ProcessXml gets past the error-number check. Read Server only after ProcessXml
    /// has returned true.
    /// </summary>
    private ServerAddress server;

    private string reference = "";

    /// <summary>
    /// MinValue marks an expiry that has not been read from a reply yet.
    /// </summary>
    private System.DateTime expiry = System.DateTime.MinValue;

    private string endpoint = "";

    /// <summary>
    /// Passes a new ResourceXmlFactory as the transport and no KeyProtector to the base. The two
    /// assignments only restate what the overrides below enforce anyway.
    /// </summary>
    public StatusRequest() :
            base(Strings.GetString(15162), Strings.GetString(15172), new ResourceXmlFactory(), null)
    {
        this.UseEncryption = false;
        this.RequiresDecryption = false;
    }

    /// <summary>
    /// Returns the request markup, or an empty string with LastError set to code 9001 when the
    /// input is invalid. UserName, Password and Token are all required, plus a positive Offset or a
    /// positive Limit. Example: Offset 0, Limit 20 and all three strings set passes; the offset
    /// element is left out and the limit element holds 20. Offset 0 and Limit 0 fails even when
    /// every string is set.
    /// </summary>
    public override string GetRawXml()
    {
        // && binds tighter than ||, so the paging test is (Offset < 1 && Limit < 1) as a whole.
        // That result is OR-ed with each empty-string test, and any single true term rejects the
        // request.
        if (((this.Offset < 1) && (this.Limit < 1) || (string.IsNullOrEmpty(this.UserName) || (string.IsNullOrEmpty(this.Password) || string.IsNullOrEmpty(this.Token)))))
        {
            this.LastError = new ServiceException(9001);
            return "";
        }
        // The root element name comes from the string table. Children are appended in a fixed
        // order, and the optional ones are skipped when unset.
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(15221));
        if ((this.Offset > 0))
        {
            XmlHelper.AddIntElement(ref xl, Strings.GetString(14470), this.Offset);
        }
        // A null or empty Filter produces no element at all, not an empty one.
        if (!string.IsNullOrEmpty(this.Filter))
        {
            XmlHelper.AddElement(ref xl, Strings.GetString(14488), this.Filter);
        }
        if ((this.Limit > 0))
        {
            XmlHelper.AddIntElement(ref xl, Strings.GetString(14483), this.Limit);
        }
        // The three credential strings are written without further checks, because the guard above
        // already rejected null or empty values.
        XmlHelper.AddElement(ref xl, Strings.GetString(14501), this.UserName);
        XmlHelper.AddElement(ref xl, Strings.GetString(14521), this.Password);
        // bool.ToString gives "True" or "False", so this flag is always sent, unlike the optional
        // elements above.
        XmlHelper.AddElement(ref xl, Strings.GetString(14540), this.IncludeDetails.ToString());
        XmlHelper.AddElement(ref xl, Strings.GetString(14557), this.Token);
        return xl.OuterXml;
    }

    /// <summary>
    /// Returns false when content validation fails or when the reply carries a nonzero error
    /// number. Otherwise it copies the reply values into the result fields and returns true. Unlike
    /// the subclasses below, which call base.ProcessXml, this override calls ValidateContent and
    /// sets ResponseNode itself.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if (!this.ValidateContent(response))
        {
            return false;
        }
        // Reparses the reply's outer markup into a new document with XmlResolver set to null, so
        // external resources named in the markup are not resolved. The root of that document
        // becomes the ResponseNode used by all reads below.
        System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
        xml.XmlResolver = null;
        xml.LoadXml(response.OuterXml);
        this.ResponseNode = xml.DocumentElement;
        // et starts at 0, so the reply counts as error-free unless ReadInt stores a nonzero value
        // into it.
        int et = 0;
        XmlHelper.ReadInt(base.ResponseNode, Strings.GetString(14428), ref et);
        this.ErrorNumber = et;
        if ((et != 0))
        {
            // Code 9102 carries the server number twice: as a value and inside an inner exception.
            // The inner message is a string-table prefix followed by the number; for et = 42 it is
            // that prefix plus "42".
            this.LastError = new ServiceException(9102, et, new System.Exception(Strings.GetString(13079) + et.ToString()));
            return false;
        }

        string tempLocalFile = "";
        XmlHelper.ReadString(base.ResponseNode, Strings.GetString(12598), ref tempLocalFile);
        // The raw text goes through XmlRequestBase.ParseResultCode because the field holds an
        // enum, not a string.
        this.status = XmlRequestBase.ParseResultCode(tempLocalFile);

        string tempFileType = string.Empty;
        XmlHelper.ReadString(ResponseNode, Strings.GetString(12623), ref tempFileType);
        // Unknown protocol text becomes None through ParseProtocolKind instead of raising an
        // error.
        this.protocol = StatusRequest.ParseProtocolKind(tempFileType);

        string tempDownloadPathAndFilename = "";
        XmlHelper.ReadString(ResponseNode, Strings.GetString(12610), ref tempDownloadPathAndFilename);
        // Each parse that gets this far replaces Server with a new ServerAddress built from this
        // text.
        this.server = new ServerAddress(tempDownloadPathAndFilename);

        // The remaining values are read by ref straight into the backing fields of the read-only
        // properties.
        XmlHelper.ReadInt(ResponseNode, Strings.GetString(12634), ref this.total);
        XmlHelper.ReadString(ResponseNode, Strings.GetString(12655), ref this.message);
        XmlHelper.ReadString(ResponseNode, Strings.GetString(12669), ref this.signature);
        XmlHelper.ReadString(ResponseNode, Strings.GetString(12661), ref this.reference);
        XmlHelper.ReadDateTime(ResponseNode, Strings.GetString(10440), ref this.expiry);
        XmlHelper.ReadString(ResponseNode, Strings.GetString(10595), ref this.endpoint);
        return true;
    }
    /// <summary>
    /// Trims the text and upper-cases it with the invariant culture before comparing, so
    /// surrounding spaces and letter case in the reply do not matter, as long as the string-table
    /// entries are stored in upper case. The five candidates are tested in order and the first
    /// match wins; anything else maps to None.
    /// </summary>
    private static StatusRequest.ProtocolKind ParseProtocolKind(string value)
    {
        string upper = value.Trim().ToUpperInvariant();
        if (upper == Strings.GetString(9227))
        {
          return StatusRequest.ProtocolKind.Basic;
        }

        if (upper == Strings.GetString(9677))
        {
          return StatusRequest.ProtocolKind.Digest;
        }

        if (upper == Strings.GetString(56276))
        {
          return StatusRequest.ProtocolKind.Bearer;
        }

        if (upper == Strings.GetString(56301))
        {
          return StatusRequest.ProtocolKind.OAuth;
        }

        if (upper == Strings.GetString(56299))
        {
          return StatusRequest.ProtocolKind.Custom;
        }

        return StatusRequest.ProtocolKind.None;
    }

    /// <summary>
    /// The getter always reports false. The setter ignores its value and stores false in the base,
    /// so no caller can turn encryption on for this request.
    /// </summary>
    public override bool UseEncryption
    {
        get
        {
            return false;
        }
        set
        {
            base.UseEncryption = false;
        }
    }

    /// <summary>
    /// Pinned the same way as UseEncryption: whatever a caller assigns, the reply is never marked
    /// as needing decryption.
    /// </summary>
    public override bool RequiresDecryption
    {
        get
        {
            return false;
        }
        set
        {
            base.RequiresDecryption = false;
        }
    }

    /// <summary>
    /// Paging inputs Offset and Limit are plain storage; their rules live in GetRawXml.
    /// </summary>
    public int Offset
    {
        get
        {
            return this.offset;
        }
        set
        {
            this.offset = value;
        }
    }

    public string Filter
    {
        get
        {
            return this.filter;
        }
        set
        {
            this.filter = value;
        }
    }

    public int Limit
    {
        get
        {
            return this.limit;
        }
        set
        {
            this.limit = value;
        }
    }

    public string UserName
    {
        get
        {
            return this.userName;
        }
        set
        {
            this.userName = value;
        }
    }

    public string Password
    {
        get
        {
            return this.password;
        }
        set
        {
            this.password = value;
        }
    }

    public bool IncludeDetails
    {
        get
        {
            return this.includeDetails;
        }
        set
        {
            this.includeDetails = value;
        }
    }

    public string Token
    {
        get
        {
            return this.token;
        }
        set
        {
            this.token = value;
        }
    }

    /// <summary>
    /// Status through Endpoint have no setters. Only ProcessXml fills them.
    /// </summary>
    public ResultCode Status
    {
        get
        {
            return this.status;
        }
    }

    public int Total
    {
        get
        {
            return this.total;
        }
    }

    public string Message
    {
        get
        {
            return this.message;
        }
    }

    public StatusRequest.ProtocolKind Protocol
    {
        get
        {
            return this.protocol;
        }
    }

    public string Signature
    {
        get
        {
            return this.signature;
        }
    }

    public ServerAddress Server
    {
        get
        {
            return this.server;
        }
    }

    public string Reference
    {
        get
        {
            return this.reference;
        }
    }

    public System.DateTime Expiry
    {
        get
        {
            return this.expiry;
        }
    }

    public string Endpoint
    {
        get
        {
            return this.endpoint;
        }
    }

    /// <summary>
    /// The numeric values are set explicitly. None (0) is both the field's starting value and the
    /// fallback of ParseProtocolKind.
    /// </summary>
    public enum ProtocolKind : int
    {
        None = 0,

        Basic = 1,

        Digest = 2,

        Bearer = 3,

        OAuth = 4,

        Custom = 5,
    }
}

/// <summary>
/// Holds the parts of one address string. Any part other than host can stay at its initial value:
/// empty strings and port 0.
/// </summary>
internal class ServerAddress
{

    private string host = "";

    private int port;

    private string path = "";

    private string query = "";

    private string fragment = "";

    /// <summary>
    /// First replaces one substring with another. Text that does not contain the marker string then
    /// becomes the host alone, with port 0 and empty path, query and fragment. Otherwise the text
    /// is split on '|' into positional parts. Example, when the split branch is taken: "h|8080|/a"
    /// gives host "h", port 8080, path "/a", and empty query and fragment.
    /// </summary>
    public ServerAddress(string address)
    {
        // The replacement runs before the marker test, so it can change whether the marker is
        // found.
        address = address.Replace(Strings.GetString(56072), Strings.GetString(56089));
        if (!address.Contains(Strings.GetString(56144)))
        {
            this.host = address;
            return;
        }
        string[] args = address.Split(new char[] {
                        System.Convert.ToChar("|")});
        this.host = args[0];
        // TryParse writes 0 into port when the text is not a number. That lets such text fall
        // through to the prefix-based defaults below.
        int.TryParse(args[1], out this.port);
        // When no port was given, a default is chosen from the start of the host text, compared
        // without regard to case. A host that matches none of the three prefixes keeps port 0.
        if ((this.port == 0))
        {
            if (this.host.StartsWith(Strings.GetString(55454), System.StringComparison.OrdinalIgnoreCase))
            {
                this.port = 80;
            }
            else
            {
                if (this.host.StartsWith(Strings.GetString(55463), System.StringComparison.OrdinalIgnoreCase))
                {
                    this.port = 443;
                }
                else
                {
                    if (this.host.StartsWith(Strings.GetString(56914), System.StringComparison.OrdinalIgnoreCase))
                    {
                        this.port = 21;
                    }
                }
            }
        }
        // The extra parts are optional and positional: a third part is the path, a fourth the
        // query and a fifth the fragment. Parts beyond the fifth are ignored.
        if ((args.Length >= 3))
        {
            this.path = args[2];
        }
        if ((args.Length >= 4))
        {
            this.query = args[3];
        }
        if ((args.Length >= 5))
        {
            this.fragment = args[4];
        }
    }

    public string Host
    {
        get
        {
            return this.host;
        }
    }

    public int Port
    {
        get
        {
            return this.port;
        }
    }

    public string Path
    {
        get
        {
            return this.path;
        }
    }

    public string Query
    {
        get
        {
            return this.query;
        }
    }

    public string Fragment
    {
        get
        {
            return this.fragment;
        }
    }
}

/// <summary>
/// Configures a ConfigurationCall with two string-table values and a ResourceXmlFactory transport.
/// It adds no members of its own.
/// </summary>
internal class RegistrationRequest : ConfigurationCall
{

    /// <summary>
    /// Creates its own transport. The cast gives null the type KeyProtector, so overload resolution
    /// picks a base constructor with that parameter type.
    /// </summary>
    public RegistrationRequest() :
            base(Strings.GetString(57243), Strings.GetString(53948), new ResourceXmlFactory(), ((KeyProtector)(null)))
    {
    }

    /// <summary>
    /// Lets a caller supply the transport. It passes different string-table entries to the base
    /// than the parameterless form does.
    /// </summary>
    public RegistrationRequest(ResourceXmlFactory transport) :
            base(Strings.GetString(53960), Strings.GetString(53978), transport, ((KeyProtector)(null)))
    {
    }
}

/// <summary>
/// Sends up to four input values and, on success, copies nineteen reply values into read-only
/// properties. It follows the same validate, serialize and parse cycle as StatusRequest.
/// </summary>
internal class UpdateCheckRequest : XmlRequestBase
{

    private string productName = string.Empty;

    private int buildNumber;

    private string downloadUrl = string.Empty;

    /// <summary>
    /// Serves as both input and output: GetRawXml sends it when positive, and ProcessXml overwrites
    /// it with the value from the reply.
    /// </summary>
    private int releaseId;

    private int resultCode2;

    private string checksum = string.Empty;

    private string hash = string.Empty;

    private string language = string.Empty;

    private string platform = string.Empty;

    private string description = string.Empty;

    private string notes = string.Empty;

    private string author = string.Empty;

    private string date = string.Empty;

    private string publisher = string.Empty;

    private string license = string.Empty;

    private string homepage = string.Empty;

    private string copyright = string.Empty;

    private string category = string.Empty;

    private string tags = string.Empty;

    private string summary = string.Empty;

    private string details = string.Empty;

    private int flags;

    /// <summary>
    /// Both constructors force encryption off. They differ only in whether the transport is created
    /// here or supplied by the caller, and in the string-table entries passed to the base.
    /// </summary>
    public UpdateCheckRequest() :
            base(Strings.GetString(9498), Strings.GetString(9504), new ResourceXmlFactory(), null)
    {
        this.UseEncryption = false;
        this.RequiresDecryption = false;
    }

    public UpdateCheckRequest(ResourceXmlFactory transport) :
            base(Strings.GetString(9550), Strings.GetString(9556), transport, null)
    {
        this.UseEncryption = false;
        this.RequiresDecryption = false;
    }

    /// <summary>
    /// Accepts two shapes of input. With DownloadUrl empty, it needs BuildNumber of at least 1 and
    /// a ProductName; with DownloadUrl set, it needs ReleaseId of at least 1 instead. A failure
    /// sets LastError to code 9001 and returns an empty string. Example: DownloadUrl empty,
    /// BuildNumber 0 and ProductName set fails. DownloadUrl set, ReleaseId 7 and BuildNumber 0
    /// passes and sends only the URL and release id elements.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.DownloadUrl) == true))
        {
            if (((this.BuildNumber < 1) ||
                        (string.IsNullOrEmpty(this.ProductName) ==
                            true)))
            {
                this.LastError = new ServiceException(9001);
                return string.Empty;
            }
        }
        else if ((this.ReleaseId < 1))
        {
            this.LastError = new ServiceException(9001);
            return string.Empty;
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(9570));
        // Each element is written only when it carries a value. So a field that neither branch
        // checked is still sent if it is set, for example a ProductName alongside a DownloadUrl.
        if ((this.BuildNumber > 0))
        {
            XmlHelper.AddIntElement(ref xl, Strings.GetString(55945), this.BuildNumber);
        }
        if ((string.IsNullOrEmpty(this.ProductName) == false))
        {
            XmlHelper.AddElement(ref xl, Strings.GetString(55939), this.ProductName);
        }
        if ((string.IsNullOrEmpty(this.DownloadUrl) == false))
        {
            XmlHelper.AddElement(ref xl, Strings.GetString(55962), this.DownloadUrl);
        }
        if ((this.ReleaseId > 0))
        {
            XmlHelper.AddIntElement(ref xl, Strings.GetString(55977), this.ReleaseId);
        }
        return xl.OuterXml;
    }

    /// <summary>
    /// Uses the same validation and error-number handling as StatusRequest.ProcessXml, with this
    /// class's own string-table element names and error prefix. On success it reads all nineteen
    /// reply values and returns true.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((this.ValidateContent(response) == false))
        {
            return false;
        }
        // The reply is reparsed into a new document without a resolver, and every read below goes
        // through the root of that document.
        System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
        xml.XmlResolver = null;
        xml.LoadXml(response.OuterXml);
        this.ResponseNode = xml.DocumentElement;
        int et = 0;
        XmlHelper.ReadInt(this.ResponseNode, Strings.GetString(55971), ref et);
        this.ErrorNumber = et;
        if ((et != 0))
        {
            this.LastError = new ServiceException(9102, et, new System.Exception(Strings.GetString(55988) + et.ToString()));
            return false;
        }
        XmlHelper.ReadInt(this.ResponseNode, Strings.GetString(56024), ref this.resultCode2);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(56045), ref this.checksum);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(56033), ref this.hash);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(56059), ref this.language);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(56050), ref this.platform);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55813), ref this.description);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55836), ref this.notes);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55835), ref this.author);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55849), ref this.date);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55842), ref this.publisher);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55866), ref this.copyright);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55856), ref this.license);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55886), ref this.homepage);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55882), ref this.category);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55872), ref this.tags);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55913), ref this.summary);
        XmlHelper.ReadString(this.ResponseNode, Strings.GetString(55935), ref this.details);
        // Overwrites the ReleaseId the caller set before sending, so after a successful reply the
        // property reflects the server's value.
        XmlHelper.ReadInt(this.ResponseNode, Strings.GetString(55922), ref this.releaseId);
        XmlHelper.ReadInt(this.ResponseNode, Strings.GetString(56196), ref this.flags);
        return true;
    }

    /// <summary>
    /// Pinned to false like the StatusRequest overrides, so neither constructor nor caller can
    /// enable encryption.
    /// </summary>
    public override bool UseEncryption
    {
        get
        {
            return false;
        }
        set
        {
            base.UseEncryption = false;
        }
    }

    public override bool RequiresDecryption
    {
        get
        {
            return false;
        }
        set
        {
            base.RequiresDecryption = false;
        }
    }

    public int BuildNumber
    {
        get
        {
            return this.buildNumber;
        }
        set
        {
            this.buildNumber = value;
        }
    }

    public string ProductName
    {
        get
        {
            return this.productName;
        }
        set
        {
            this.productName = value;
        }
    }

    public string DownloadUrl
    {
        get
        {
            return this.downloadUrl;
        }
        set
        {
            this.downloadUrl = value;
        }
    }

    public int ReleaseId
    {
        get
        {
            return this.releaseId;
        }
        set
        {
            this.releaseId = value;
        }
    }

    public int ResultCode2
    {
        get
        {
            return this.resultCode2;
        }
    }

    public string Checksum
    {
        get
        {
            return this.checksum;
        }
    }

    public string Hash
    {
        get
        {
            return this.hash;
        }
    }

    public string Language
    {
        get
        {
            return this.language;
        }
    }

    public string Platform
    {
        get
        {
            return this.platform;
        }
    }

    public string Description
    {
        get
        {
            return this.description;
        }
    }

    public string Notes
    {
        get
        {
            return this.notes;
        }
    }

    public string Author
    {
        get
        {
            return this.author;
        }
    }

    public string Date
    {
        get
        {
            return this.date;
        }
    }

    public string Publisher
    {
        get
        {
            return this.publisher;
        }
    }

    public string Copyright
    {
        get
        {
            return this.copyright;
        }
    }

    public string License
    {
        get
        {
            return this.license;
        }
    }

    public string Homepage
    {
        get
        {
            return this.homepage;
        }
    }

    public string Category
    {
        get
        {
            return this.category;
        }
    }

    public string Summary
    {
        get
        {
            return this.summary;
        }
    }

    public string Details
    {
        get
        {
            return this.details;
        }
    }

    public string Tags
    {
        get
        {
            return this.tags;
        }
    }

    public int Flags
    {
        get
        {
            return this.flags;
        }
    }
}

/// <summary>
/// A transport whose service URL comes from a resource string. Each Load method posts the request
/// text through PostXmlRequest with its own string-table argument and returns the parsed reply.
/// </summary>
internal class ResourceXmlFactory : HttpTransportBase
{

    /// <summary>
    /// A URL that IsLocalServiceUrl accepts switches to the process's default credentials and
    /// clears serviceUrlOverridden. Any other URL sets serviceUrlOverridden to true and leaves the
    /// credential setting as the base left it.
    /// </summary>
    public ResourceXmlFactory()
    {
        this.ServiceUrl = PLUSManaged.Properties.Resources.LocalizedText3;
        if (this.IsLocalServiceUrl(this.ServiceUrl))
        {
            this.UseDefaultCredentials = true;
            this.serviceUrlOverridden = false;
            return;
        }
        this.serviceUrlOverridden = true;
    }

    /// <summary>
    /// On success, parses the reply message into a new XmlDocument with XmlResolver cleared.
    /// LoadXml throws XmlException if the message is not well-formed XML. On failure, throws the
    /// Error stored in the result, so callers get either a document or an exception from this
    /// method.
    /// </summary>
    public System.Xml.XmlNode LoadAccountXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(56219));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Follows the same pattern as LoadAccountXml with a different string argument. The remaining
    /// Load methods differ only in that string and in whether they take text or a node.
    /// </summary>
    public System.Xml.XmlNode LoadBillingXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(56239));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Posts requestNode.InnerXml, which is the markup of the node's children without the node's
    /// own start and end tags, so the wrapper element itself is not sent. A null node throws before
    /// anything is posted.
    /// </summary>
    public System.Xml.XmlNode LoadAccountXmlFromNode(System.Xml.XmlNode requestNode)
    {
        OperationResult result = this.PostXmlRequest(requestNode.InnerXml, Strings.GetString(56226));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Posts request text with its own string-table argument; the reply handling is the same as in
    /// LoadAccountXml.
    /// </summary>
    public System.Xml.XmlNode LoadPolicyXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(56244));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Node form of LoadPolicyXml. It sends only the children's markup and uses a different string
    /// argument from the text form.
    /// </summary>
    public System.Xml.XmlNode LoadPolicyXmlFromNode(System.Xml.XmlNode requestNode)
    {
        OperationResult result = this.PostXmlRequest(requestNode.InnerXml, Strings.GetString(56265));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    public System.Xml.XmlNode LoadProfileXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(56290));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Node form of LoadProfileXml. It passes its own string argument, not the one used by
    /// LoadProfileXml.
    /// </summary>
    public System.Xml.XmlNode LoadProfileXmlFromNode(System.Xml.XmlNode requestNode)
    {
        OperationResult result = this.PostXmlRequest(requestNode.InnerXml, Strings.GetString(56070));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    public System.Xml.XmlNode LoadDeviceXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(56091));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Sends the node's inner markup, like the other FromNode methods, and returns the parsed reply
    /// or throws.
    /// </summary>
    public System.Xml.XmlNode LoadDeviceXmlFromNode(System.Xml.XmlNode requestNode)
    {
        OperationResult result = this.PostXmlRequest(requestNode.InnerXml, Strings.GetString(56109));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Last of the Load methods on this transport, with the same success and failure behavior as
    /// the others.
    /// </summary>
    public System.Xml.XmlNode LoadLicenseXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(56126));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }
}

/// <summary>
/// Sends a name, optional version text and a UTC timestamp inside a container element, after the
/// context's key name. After base handling succeeds, it reads one string from the reply into
/// Secret.
/// </summary>
internal class VersionRequest : XmlRequestBase
{

    private string name = "";

    private string versionText = "";

    private string secret = "";

    /// <summary>
    /// The default transport is a new VersionXmlLoader. The KeyProtector goes to the base
    /// unchanged, unlike the requests on ResourceXmlFactory, which pass null.
    /// </summary>
    public VersionRequest(KeyProtector protector) :
            base(Strings.GetString(56138), Strings.GetString(56146), new VersionXmlLoader(), protector)
    {
    }

    public VersionRequest(VersionXmlLoader transport, KeyProtector protector) :
            base(Strings.GetString(56163), Strings.GetString(55433), transport, protector)
    {
    }

    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    public string Secret
    {
        get
        {
            return this.secret;
        }
        set
        {
            this.secret = value;
        }
    }

    public string VersionText
    {
        get
        {
            return this.versionText;
        }
        set
        {
            this.versionText = value;
        }
    }

    /// <summary>
    /// Converts through versionText. The getter parses with System.Version, which throws on empty
    /// or malformed text, so it works only once VersionText holds something like "1.2.3". The
    /// setter stores value.ToString() and throws if value is null.
    /// </summary>
    public System.Version VersionInfo
    {
        get
        {
            return new System.Version(this.versionText);
        }
        set
        {
            this.versionText = value.ToString();
        }
    }

    /// <summary>
    /// Requires Name. A null or empty Name sets LastError to code 9009 and returns an empty string.
    /// Context.KeyName comes from the base and is written first, at document level, outside the
    /// container.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.Name) == true))
        {
            this.LastError = new ServiceException(9009);
            return "";
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(55446));
        XmlHelper.AddElement(ref xl, Strings.GetString(55486), this.Context.KeyName);
        // Adds an empty container element at document level, then fills it through
        // AddChildElement, passing the document and element by ref.
        System.Xml.XmlElement xe = XmlHelper.AddElement(ref xl, Strings.GetString(55502), "");
        XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55490), this.Name);
        // The version element is optional: empty VersionText sends nothing rather than an empty
        // value.
        if ((string.IsNullOrEmpty(this.VersionText) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55507), this.VersionText);
        }
        string dateElementName = Strings.GetString(55520);
        // DateTime.Now converted with ToUniversalTime is the current UTC time. Both the format
        // string and the appended suffix come from the string table.
        System.DateTime utcNow = System.DateTime.Now;
        utcNow = utcNow.ToUniversalTime();
        XmlHelper.AddChildElement(ref xl, ref xe, dateElementName, utcNow.ToString(Strings.GetString(55537)) + Strings.GetString(55539));
        return xl.OuterXml;
    }

    /// <summary>
    /// Leaves validation and error handling to the base and reads the extra value only if that
    /// succeeds. The read uses the response node passed in, not ResponseNode.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((base.ProcessXml(ref response) == false))
        {
            return false;
        }
        XmlHelper.ReadString(response, Strings.GetString(55309), ref this.secret);
        return true;
    }
}

/// <summary>
/// Built by the same rule as ResourceXmlFactory, but with a different resource URL and a single
/// Load method.
/// </summary>
internal class VersionXmlLoader : HttpTransportBase
{

    public VersionXmlLoader()
    {
        this.ServiceUrl = PLUSManaged.Properties.Resources.LocalizedText2;
        if (this.IsLocalServiceUrl(this.ServiceUrl))
        {
            this.UseDefaultCredentials = true;
            this.serviceUrlOverridden = false;
            return;
        }
        this.serviceUrlOverridden = true;
    }

    /// <summary>
    /// Returns the parsed reply, or throws the result's Error when the post fails.
    /// </summary>
    public System.Xml.XmlNode LoadVersionXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(55337));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }
}

/// <summary>
/// Sends a container of numeric and text settings plus an optional embedded document, and reads a
/// comment and two counters back. Its validation follows the two-shape rule also used by
/// UpdateCheckRequest and DeviceLicenseRequest.
/// </summary>
internal class DeviceInfoRequest : XmlRequestBase
{

    private int priority;

    private string subject = "";

    private string body = "";

    private int count;

    private int index;

    /// <summary>
    /// Timeout and interval start at 1000 and are sent on every request, even when the caller never
    /// changes them.
    /// </summary>
    private int timeout = 1000;

    private int interval = 1000;

    /// <summary>
    /// Retries and attempts are never sent. They only receive values from the reply in ProcessXml.
    /// </summary>
    private int retries;

    private int attempts;

    private bool urgent;

    private string reason = "";

    /// <summary>
    /// Sent when non-empty, then overwritten from the reply by ProcessXml, so after a successful
    /// call it no longer holds the caller's text.
    /// </summary>
    private string comment = "";

    private string versionText = "";

    /// <summary>
    /// An optional document appended inside the container. Null means nothing is appended.
    /// </summary>
    private System.Xml.XmlDocument payload;

    public DeviceInfoRequest(KeyProtector protector) :
            base(Strings.GetString(55358), Strings.GetString(55365), new DeviceXmlLoader(), protector)
    {
    }

    public DeviceInfoRequest(DeviceXmlLoader transport, KeyProtector protector) :
            base(Strings.GetString(55376), Strings.GetString(55423), transport, protector)
    {
    }

    public int Priority
    {
        get
        {
            return this.priority;
        }
        set
        {
            this.priority = value;
        }
    }

    public string Subject
    {
        get
        {
            return this.subject;
        }
        set
        {
            this.subject = value;
        }
    }

    public string Body
    {
        get
        {
            return this.body;
        }
        set
        {
            this.body = value;
        }
    }

    public int Count
    {
        get
        {
            return this.count;
        }
        set
        {
            this.count = value;
        }
    }

    public int Index
    {
        get
        {
            return this.index;
        }
        set
        {
            this.index = value;
        }
    }

    public int Timeout
    {
        get
        {
            return this.timeout;
        }
        set
        {
            this.timeout = value;
        }
    }

    public int Interval
    {
        get
        {
            return this.interval;
        }
        set
        {
            this.interval = value;
        }
    }

    public int Retries
    {
        get
        {
            return this.retries;
        }
        set
        {
            this.retries = value;
        }
    }

    public int Attempts
    {
        get
        {
            return this.attempts;
        }
        set
        {
            this.attempts = value;
        }
    }

    public bool Urgent
    {
        get
        {
            return this.urgent;
        }
        set
        {
            this.urgent = value;
        }
    }

    public string Reason
    {
        get
        {
            return this.reason;
        }
        set
        {
            this.reason = value;
        }
    }

    public string Comment
    {
        get
        {
            return this.comment;
        }
        set
        {
            this.comment = value;
        }
    }

    public string VersionText
    {
        get
        {
            return this.versionText;
        }
        set
        {
            this.versionText = value;
        }
    }

    public System.Version VersionInfo
    {
        get
        {
            return new System.Version(this.versionText);
        }
        set
        {
            this.versionText = value.ToString();
        }
    }

    public System.Xml.XmlDocument Payload
    {
        get
        {
            return this.payload;
        }
        set
        {
            this.payload = value;
        }
    }

    /// <summary>
    /// Accepts two shapes of input. With Body empty, it needs Priority of at least 1 and a Subject;
    /// with Body set, it needs Count of at least 1 instead. A failure sets LastError to code 9001
    /// and returns an empty string. Example: Body "b" with Count 0 fails. Body empty, Priority 2
    /// and Subject "s" passes even with Count 0, and the count element is then left out.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.Body) == true))
        {
            if (((this.Priority < 1) ||
                        (string.IsNullOrEmpty(this.Subject) ==
                            true)))
            {
                this.LastError = new ServiceException(9001);
                return "";
            }
        }
        else if ((this.Count < 1))
        {
            this.LastError = new ServiceException(9001);
            return "";
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(55690));
        // The key name from the base context sits at document level, ahead of the container that
        // holds every other value.
        XmlHelper.AddElement(ref xl, Strings.GetString(55697), this.Context.KeyName);
        System.Xml.XmlElement xe = XmlHelper.AddElement(ref xl, Strings.GetString(55713), "");
        // Priority and Subject are written unconditionally. In the Body branch, a Priority of 0 or
        // an empty Subject is still sent as it is.
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(55733), this.Priority);
        XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55759), this.Subject);
        if ((string.IsNullOrEmpty(this.Body) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55750), this.Body);
        }
        // Count and Index are written only when non-zero, so negative values are sent while zero
        // is left out.
        if ((this.Count != 0))
        {
            XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(55765), this.Count);
        }
        if ((this.Index != 0))
        {
            XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(55791), this.Index);
        }
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(55778), this.Timeout);
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(55796), this.Interval);
        // When Urgent is true, the element holds a fixed string-table value. When false, the
        // element is left out entirely rather than written as false.
        if ((this.Urgent == true))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55566), Strings.GetString(55578));
        }
        if ((string.IsNullOrEmpty(this.Reason) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55569), this.Reason);
        }
        if ((string.IsNullOrEmpty(this.Comment) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55584), this.Comment);
        }
        // Same UTC timestamp construction as VersionRequest, with this class's own element name,
        // format and suffix.
        string dateElementName = Strings.GetString(55601);
        System.DateTime utcNow = System.DateTime.Now;
        utcNow = utcNow.ToUniversalTime();
        XmlHelper.AddChildElement(ref xl, ref xe, dateElementName, utcNow.ToString(Strings.GetString(55622)) + Strings.GetString(55616));
        if ((string.IsNullOrEmpty(this.VersionText) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(55618), this.VersionText);
        }
        // The payload is appended after every other child, so it always ends up last in the
        // container.
        if ((this.Payload != null))
        {
            XmlHelper.AppendDocumentTo(ref xl, ref xe, this.Payload);
        }
        return xl.OuterXml;
    }

    /// <summary>
    /// Runs the base handling first. Only on success does it copy three reply values, read from the
    /// node passed in, over the comment, retries and attempts fields.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((base.ProcessXml(ref response) == false))
        {
            return false;
        }
        XmlHelper.ReadString(response, Strings.GetString(55635), ref this.comment);
        XmlHelper.ReadInt(response, Strings.GetString(56962), ref this.retries);
        XmlHelper.ReadInt(response, Strings.GetString(57039), ref this.attempts);
        return true;
    }
}

/// <summary>
/// Mirrors DeviceInfoRequest with different field names and string-table entries. It sends a
/// container of settings and an optional document, then reads four values back.
/// </summary>
internal class DeviceLicenseRequest : XmlRequestBase
{

    private int level;

    private string title = "";

    private string description = "";

    private int width;

    private int height;

    /// <summary>
    /// Margin and padding start at 1000 and are always sent, so an untouched request still carries
    /// both.
    /// </summary>
    private int margin = 1000;

    private int padding = 1000;

    /// <summary>
    /// Rank and weight are never sent; only ProcessXml sets them.
    /// </summary>
    private int rank;

    private int weight;

    private bool visible;

    private string caption = "";

    private string tooltip = "";

    private string versionText = "";

    private System.Xml.XmlDocument payload;

    /// <summary>
    /// Never written by GetRawXml. It is filled only from the reply.
    /// </summary>
    private string footer = "";

    /// <summary>
    /// Creates a new DeviceXmlLoader when none is supplied. The KeyProtector goes to the base
    /// unchanged.
    /// </summary>
    public DeviceLicenseRequest(KeyProtector protector) :
            base(Strings.GetString(57080), Strings.GetString(56839), new DeviceXmlLoader(), protector)
    {
    }

    public DeviceLicenseRequest(DeviceXmlLoader transport, KeyProtector protector) :
            base(Strings.GetString(56871), Strings.GetString(56882), transport, protector)
    {
    }

    public int Level
    {
        get
        {
            return this.level;
        }
        set
        {
            this.level = value;
        }
    }

    public string Title
    {
        get
        {
            return this.title;
        }
        set
        {
            this.title = value;
        }
    }

    public string Description
    {
        get
        {
            return this.description;
        }
        set
        {
            this.description = value;
        }
    }

    public int Width
    {
        get
        {
            return this.width;
        }
        set
        {
            this.width = value;
        }
    }

    public int Height
    {
        get
        {
            return this.height;
        }
        set
        {
            this.height = value;
        }
    }

    public int Margin
    {
        get
        {
            return this.margin;
        }
        set
        {
            this.margin = value;
        }
    }

    public int Padding
    {
        get
        {
            return this.padding;
        }
        set
        {
            this.padding = value;
        }
    }

    public int Rank
    {
        get
        {
            return this.rank;
        }
        set
        {
            this.rank = value;
        }
    }

    public int Weight
    {
        get
        {
            return this.weight;
        }
        set
        {
            this.weight = value;
        }
    }

    public bool Visible
    {
        get
        {
            return this.visible;
        }
        set
        {
            this.visible = value;
        }
    }

    public string Caption
    {
        get
        {
            return this.caption;
        }
        set
        {
            this.caption = value;
        }
    }

    public string Tooltip
    {
        get
        {
            return this.tooltip;
        }
        set
        {
            this.tooltip = value;
        }
    }

    public string VersionText
    {
        get
        {
            return this.versionText;
        }
        set
        {
            this.versionText = value;
        }
    }

    public System.Version VersionInfo
    {
        get
        {
            return new System.Version(this.versionText);
        }
        set
        {
            this.versionText = value.ToString();
        }
    }

    public System.Xml.XmlDocument Payload
    {
        get
        {
            return this.payload;
        }
        set
        {
            this.payload = value;
        }
    }

    public string Footer
    {
        get
        {
            return this.footer;
        }
        set
        {
            this.footer = value;
        }
    }

    /// <summary>
    /// Accepts two shapes of input. With Description empty, it needs Level of at least 1 and a
    /// Title; with Description set, it needs Width of at least 1. A failure sets LastError to code
    /// 9001 and returns an empty string. Example: Description "d" with Width 0 fails. Description
    /// empty, Level 3 and Title "t" passes, and width and height are then sent only if non-zero.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.Description) == true))
        {
            if (((this.Level < 1) ||
                        (string.IsNullOrEmpty(this.Title) ==
                            true)))
            {
                this.LastError = new ServiceException(9001);
                return "";
            }
        }
        else if ((this.Width < 1))
        {
            this.LastError = new ServiceException(9001);
            return "";
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(56939));
        XmlHelper.AddElement(ref xl, Strings.GetString(57227), this.Context.KeyName);
        System.Xml.XmlElement xe = XmlHelper.AddElement(ref xl, Strings.GetString(57253), "");
        // Level and Title are always written, even in the Description branch, where neither was
        // checked.
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(57273), this.Level);
        XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(57267), this.Title);
        if ((string.IsNullOrEmpty(this.Description) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(57290), this.Description);
        }
        if ((this.Width != 0))
        {
            XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(57305), this.Width);
        }
        // Height is checked by neither validation branch. It is sent whenever it is non-zero,
        // including negative values.
        if ((this.Height != 0))
        {
            XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(57299), this.Height);
        }
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(57318), this.Margin);
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(57336), this.Padding);
        // Visible works like Urgent in DeviceInfoRequest: a fixed string-table value when true, no
        // element at all when false.
        if ((this.Visible == true))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(57330), Strings.GetString(57118));
        }
        if ((string.IsNullOrEmpty(this.Caption) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(57109), this.Caption);
        }
        if ((string.IsNullOrEmpty(this.Tooltip) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(57124), this.Tooltip);
        }
        // The timestamp is the current UTC time, formatted with a string-table pattern and suffix.
        string dateElementName = Strings.GetString(57141);
        System.DateTime utcNow = System.DateTime.Now;
        utcNow = utcNow.ToUniversalTime();
        XmlHelper.AddChildElement(ref xl, ref xe, dateElementName, utcNow.ToString(Strings.GetString(57162)) + Strings.GetString(57156));
        if ((string.IsNullOrEmpty(this.VersionText) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(57158), this.VersionText);
        }
        // The optional payload is appended last, inside the container.
        if ((this.Payload != null))
        {
            XmlHelper.AppendDocumentTo(ref xl, ref xe, this.Payload);
        }
        return xl.OuterXml;
    }

    /// <summary>
    /// After base success, it overwrites the tooltip the caller may have sent and fills rank,
    /// weight and footer from the reply.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((base.ProcessXml(ref response) == false))
        {
            return false;
        }
        XmlHelper.ReadString(response, Strings.GetString(57175), ref this.tooltip);
        XmlHelper.ReadInt(response, Strings.GetString(56475), ref this.rank);
        XmlHelper.ReadInt(response, Strings.GetString(56537), ref this.weight);
        XmlHelper.ReadString(response, Strings.GetString(56351), ref this.footer);
        return true;
    }
}

/// <summary>
/// Sends a serial, an optional label, a timestamp and up to two embedded documents, and reads an
/// issue date back.
/// </summary>
internal class CertificateRequest : XmlRequestBase
{

    private string serial = "";

    private string label = "";

    /// <summary>
    /// IssuedOn stays MinValue until a successful ProcessXml reads a date from the reply.
    /// </summary>
    private System.DateTime issuedOn = System.DateTime.MinValue;

    private System.Xml.XmlDocument certificate;

    private System.Xml.XmlDocument certificateChain;

    public CertificateRequest(KeyProtector protector) :
            base(Strings.GetString(56394), Strings.GetString(56401), new DeviceXmlLoader(), protector)
    {
    }

    public CertificateRequest(DeviceXmlLoader transport, KeyProtector protector) :
            base(Strings.GetString(56441), Strings.GetString(56708), transport, protector)
    {
    }

    public string Serial
    {
        get
        {
            return this.serial;
        }
        set
        {
            this.serial = value;
        }
    }

    public string Label
    {
        get
        {
            return this.label;
        }
        set
        {
            this.label = value;
        }
    }

    /// <summary>
    /// Parses the label as a System.Version, so it throws when the label is empty or not in version
    /// form. The setter replaces the label with the version's text.
    /// </summary>
    public System.Version VersionInfo
    {
        get
        {
            return new System.Version(this.label);
        }
        set
        {
            this.label = value.ToString();
        }
    }

    public System.Xml.XmlDocument Certificate
    {
        get
        {
            return this.certificate;
        }
        set
        {
            this.certificate = value;
        }
    }

    public System.Xml.XmlDocument CertificateChain
    {
        get
        {
            return this.certificateChain;
        }
        set
        {
            this.certificateChain = value;
        }
    }

    public System.DateTime IssuedOn
    {
        get
        {
            return this.issuedOn;
        }
    }

    /// <summary>
    /// Requires Serial. A null or empty Serial sets LastError to code 9009 and returns an empty
    /// string. The element order is key name, then the optional chain element, then the main
    /// container with serial, timestamp, optional label and optional certificate.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.Serial) == true))
        {
            this.LastError = new ServiceException(9009);
            return "";
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(56748));
        XmlHelper.AddElement(ref xl, Strings.GetString(56756), this.Context.KeyName);
        // xe is reused. It first holds the optional chain element, then is reassigned to the main
        // container. The chain therefore sits in its own document-level element, ahead of the
        // container.
        System.Xml.XmlElement xe;
        if ((this.CertificateChain != null))
        {
            xe = XmlHelper.AddElement(ref xl, Strings.GetString(56772), "");
            XmlHelper.AppendDocumentTo(ref xl, ref xe, this.CertificateChain);
        }
        xe = XmlHelper.AddElement(ref xl, Strings.GetString(56799), "");
        XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(56787), this.Serial);
        string dateElementName = Strings.GetString(56800);
        System.DateTime utcNow = System.DateTime.Now;
        utcNow = utcNow.ToUniversalTime();
        XmlHelper.AddChildElement(ref xl, ref xe, dateElementName, utcNow.ToString(Strings.GetString(56817)) + Strings.GetString(56819));
        if ((string.IsNullOrEmpty(this.Label) == false))
        {
            XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(56589), this.Label);
        }
        // The certificate document goes inside the main container, after the label, not next to
        // the chain.
        if ((this.Certificate != null))
        {
            XmlHelper.AppendDocumentTo(ref xl, ref xe, this.Certificate);
        }
        return xl.OuterXml;
    }

    /// <summary>
    /// After base success, it reads the issue date with ReadLocalDate into issuedOn. If this point
    /// is not reached, the field keeps its previous value.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((base.ProcessXml(ref response) == false))
        {
            return false;
        }
        XmlHelper.ReadLocalDate(response, Strings.GetString(56578), ref this.issuedOn, false);
        return true;
    }
}

/// <summary>
/// Sends a nonce and a UTC timestamp inside a container element and reads nothing beyond what the
/// base handles.
/// </summary>
internal class LogoutRequest : XmlRequestBase
{

    private string nonce = "";

    public LogoutRequest(KeyProtector protector) :
            base(Strings.GetString(56655), Strings.GetString(56666), new DeviceXmlLoader(), protector)
    {
    }

    public LogoutRequest(DeviceXmlLoader transport, KeyProtector protector) :
            base(Strings.GetString(56675), Strings.GetString(53902), transport, protector)
    {
    }

    public string Nonce
    {
        get
        {
            return this.nonce;
        }
        set
        {
            this.nonce = value;
        }
    }

    /// <summary>
    /// Requires Nonce. A null or empty Nonce sets LastError to code 9009 and returns an empty
    /// string. Otherwise the body holds the key name, then the container with the nonce and
    /// timestamp.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.Nonce) == true))
        {
            this.LastError = new ServiceException(9009);
            return "";
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(53911));
        XmlHelper.AddElement(ref xl, Strings.GetString(53301), this.Context.KeyName);
        System.Xml.XmlElement xe = XmlHelper.AddElement(ref xl, Strings.GetString(53317), "");
        XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(53375), this.Nonce);
        string dateElementName = Strings.GetString(53678);
        System.DateTime utcNow = System.DateTime.Now;
        utcNow = utcNow.ToUniversalTime();
        XmlHelper.AddChildElement(ref xl, ref xe, dateElementName, utcNow.ToString(Strings.GetString(53725)) + Strings.GetString(53714));
        return xl.OuterXml;
    }

    /// <summary>
    /// Adds no handling of its own: it returns the outcome of base.ProcessXml unchanged.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((base.ProcessXml(ref response) == false))
        {
            return false;
        }
        return true;
    }
}

/// <summary>
/// Sends an identifier and a revision number, and reads a sequence number and an expiry date from
/// the reply.
/// </summary>
internal class HeartbeatRequest : XmlRequestBase
{

    private int sequence;

    private string identifier = string.Empty;

    /// <summary>
    /// Starts at 1 and is always sent, so a request with no explicit Revision still reports
    /// revision 1.
    /// </summary>
    private int revision = 1;

    private System.DateTime expiresOn = System.DateTime.MinValue;

    public HeartbeatRequest(KeyProtector protector) :
            base(Strings.GetString(53990), Strings.GetString(53773), new DeviceXmlLoader(), protector)
    {
    }

    public HeartbeatRequest(DeviceXmlLoader transport, KeyProtector protector) :
            base(Strings.GetString(53781), Strings.GetString(53792), transport, protector)
    {
    }

    public string Identifier
    {
        get
        {
            return this.identifier;
        }
        set
        {
            this.identifier = value;
        }
    }

    /// <summary>
    /// Write-only. Only GetRawXml reads the stored value.
    /// </summary>
    public int Revision
    {
        set
        {
            this.revision = value;
        }
    }

    public int Sequence
    {
        get
        {
            return this.sequence;
        }
    }

    public System.DateTime ExpiresOn
    {
        get
        {
            return this.expiresOn;
        }
    }

    /// <summary>
    /// Requires Identifier. A null or empty Identifier sets LastError to code 9009 and returns an
    /// empty string. Unlike the other requests here, no timestamp is added.
    /// </summary>
    public override string GetRawXml()
    {
        if ((string.IsNullOrEmpty(this.Identifier) == true))
        {
            this.LastError = new ServiceException(9009);
            return string.Empty;
        }
        System.Xml.XmlDocument xl = XmlHelper.CreateDocument(Strings.GetString(53832));
        XmlHelper.AddElement(ref xl, Strings.GetString(53840), this.Context.KeyName);
        System.Xml.XmlElement xe = XmlHelper.AddElement(ref xl, Strings.GetString(53856), string.Empty);
        XmlHelper.AddChildElement(ref xl, ref xe, Strings.GetString(53876), this.Identifier);
        // Writes the field directly, because Revision has no getter.
        XmlHelper.AddIntChild(ref xl, ref xe, Strings.GetString(54149), this.revision);
        return xl.OuterXml;
    }

    /// <summary>
    /// After base success, it fills sequence and expiresOn from the node passed in. Both keep their
    /// earlier values when the base rejects the reply.
    /// </summary>
    public override bool ProcessXml(ref System.Xml.XmlNode response)
    {
        if ((base.ProcessXml(ref response) == false))
        {
            return false;
        }
        XmlHelper.ReadInt(response, Strings.GetString(54165), ref this.sequence);
        XmlHelper.ReadLocalDate(response, Strings.GetString(54214), ref this.expiresOn, false);
        return true;
    }
}

/// <summary>
/// Default transport for the device, license, certificate, logout and heartbeat requests in this
/// file. It follows the same URL and credential rule as the other two transports.
/// </summary>
internal class DeviceXmlLoader : HttpTransportBase
{

    /// <summary>
    /// A local service URL uses default credentials and clears serviceUrlOverridden. Any other URL
    /// sets serviceUrlOverridden to true.
    /// </summary>
    public DeviceXmlLoader()
    {
        this.ServiceUrl = PLUSManaged.Properties.Resources.LocalizedText1;
        if (this.IsLocalServiceUrl(this.ServiceUrl))
        {
            this.UseDefaultCredentials = true;
            this.serviceUrlOverridden = false;
            return;
        }
        this.serviceUrlOverridden = true;
    }

    /// <summary>
    /// Posts the request text with its own string-table argument and returns the reply parsed
    /// without a resolver, or throws the result's Error.
    /// </summary>
    public System.Xml.XmlNode LoadTokenXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(54258));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Same success and failure behavior as LoadTokenXml, with a different string argument.
    /// </summary>
    public System.Xml.XmlNode LoadSessionXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(54041));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    public System.Xml.XmlNode LoadKeyXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(54073));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Same pattern again: either a parsed document or the stored error is thrown.
    /// </summary>
    public System.Xml.XmlNode LoadCertificateXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(54081));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }

    /// <summary>
    /// Last Load method of this transport. It behaves like the others, differing only in its string
    /// argument.
    /// </summary>
    public System.Xml.XmlNode LoadNoticeXml(string request)
    {
        OperationResult result = this.PostXmlRequest(request, Strings.GetString(54126));
        if (result.Succeeded)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(result.Message);
            return xml;
        }
        throw result.Error;
    }
}
