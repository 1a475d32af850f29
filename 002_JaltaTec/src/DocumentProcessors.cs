using System;
using System.Xml;

/// <summary>
/// Which key encrypts or decrypts the elements: None leaves them as they are,
/// NoBufferIdentifiableHardware (0) likewise, BufferIdentifiableHardware (1) the primary key.
/// </summary>
internal enum ValidationMode
{
    None = 0,
    NoBufferIdentifiableHardware = 0,
    Primary = 1,
    BufferIdentifiableHardware = 1,
    Secondary = 2,
    Both = 3,
}

/// <summary>
/// Which key signs or verifies the document: None skips it, RenewalRegistration (1) the primary key.
/// </summary>
internal enum FeatureMode
{
    None = 0,
    Primary = 1,
    RenewalRegistration = 1,
    Secondary = 2,
}

/// <summary>
/// Whether an older envelope is accepted as a fallback.
/// </summary>
internal enum BackupState
{
    None = 0,
    Restored = 1,
    Registration = 1,
}

/// <summary>
/// Base of DocumentLoader and Decryptor: a source document, the KeyProtector whose keys do the
/// work, the result document and the error.
/// </summary>
internal abstract class DocumentProcessorBase
{
    private XmlDocument sourceDocument;
    private ServiceException error = new ServiceException(0);

    protected DocumentProcessorBase(KeyProtector protector, XmlDocument source)
    {
        Protector = protector;
        sourceDocument = source;
    }

    protected DocumentProcessorBase(KeyProtector protector, string sourceXml)
    {
        Protector = protector;
        sourceDocument = new XmlDocument();
        sourceDocument.XmlResolver = null;
        try
        {
            sourceDocument.LoadXml(sourceXml);
        }
        catch (Exception ex)
        {
            error = new ServiceException(9001, ex);
            sourceDocument = null;
        }
    }

    protected DocumentProcessorBase(KeyProtector protector, XmlNode sourceNode)
        : this(protector, sourceNode.OuterXml)
    {
    }

    public abstract bool Process();

    public KeyProtector Protector { get; set; }

    public ValidationMode Mode { get; set; } = ValidationMode.Both;

    public ValidationMode Validation
    {
        get { return Mode; }
        set { Mode = value; }
    }

    public ValidationMode ValidationMode
    {
        get { return Mode; }
        set { Mode = value; }
    }

    public FeatureMode Feature { get; set; }

    public FeatureMode FeatureMode
    {
        get { return Feature; }
        set { Feature = value; }
    }

    public BackupState State { get; set; } = BackupState.Restored;

    public BackupState Backup
    {
        get { return State; }
        set { State = value; }
    }

    public XmlDocument SourceDocument
    {
        get { return sourceDocument; }
    }

    public XmlDocument Document { get; protected set; }

    public ServiceException Error
    {
        get { return error; }
        protected set { error = value; }
    }

    public ServiceException LastError
    {
        get { return error; }
    }

    protected XmlDocument CopySource()
    {
        var document = new XmlDocument();
        document.XmlResolver = null;
        document.LoadXml(sourceDocument.OuterXml);
        return document;
    }
}

/// <summary>
/// Decrypts the encrypted elements of a document and verifies its signature.
/// </summary>
internal class DocumentLoader : DocumentProcessorBase
{
    public DocumentLoader(KeyProtector protector, XmlDocument source) : base(protector, source)
    {
        Feature = FeatureMode.Secondary;
    }

    public DocumentLoader(KeyProtector protector, string sourceXml) : base(protector, sourceXml)
    {
        Feature = FeatureMode.Secondary;
    }

    public DocumentLoader(KeyProtector protector, XmlNode sourceNode) : base(protector, sourceNode)
    {
        Feature = FeatureMode.Secondary;
    }

    /// <summary>
    /// False looks for encrypted elements only among the children of the root element.
    /// </summary>
    public bool VerifySignature { get; set; } = true;

    /// <summary>
    /// Keeps the document as it was decrypted and tries the secondary key when the primary key does
    /// not verify it.
    /// </summary>
    public bool Strict { get; set; }

    public XmlDocument ResultXml
    {
        get { return Document; }
    }

    public bool Load()
    {
        return Process();
    }

    public override bool Process()
    {
        if (SourceDocument == null)
            return false;
        XmlDocument document = CopySource();
        if (Mode != ValidationMode.None)
        {
            RsaEncryptor cipher = (Mode == ValidationMode.Both || Mode == ValidationMode.Primary) ? Protector.KeyBlob : Protector.IvBlob;
            try
            {
                cipher.DecryptElements(ref document, VerifySignature);
            }
            catch (Exception ex)
            {
                Error = new ServiceException(9006, ex);
                return false;
            }
        }

        if (Feature != FeatureMode.None)
        {
            try
            {
                if (Strict)
                {
                    // a check removes the signature element, so the second key checks the document as it was
                    var original = new XmlDocument();
                    original.XmlResolver = null;
                    original.LoadXml(document.OuterXml);
                    if (!Protector.KeyBlob.VerifyDocumentSignature(document))
                    {
                        document = original;
                        if (!Protector.IvBlob.VerifyDocumentSignature(document))
                        {
                            Error = new ServiceException(9005);
                            return false;
                        }
                    }
                }
                else if (!(Feature == FeatureMode.Primary ? Protector.KeyBlob : Protector.IvBlob).VerifyDocumentSignature(document))
                {
                    Error = new ServiceException(9005);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Error = new ServiceException(9005, ex);
                return false;
            }
        }

        Document = document;
        return true;
    }
}

/// <summary>
/// Signs a document. The name of the element the original encrypts is a hidden string with no id
/// in this assembly, so no element is encrypted; DocumentLoader finds none to decrypt.
/// </summary>
internal class Decryptor : DocumentProcessorBase
{
    public Decryptor(KeyProtector protector, XmlDocument source) : base(protector, source)
    {
        Feature = FeatureMode.Primary;
    }

    public Decryptor(KeyProtector protector, string sourceXml) : base(protector, sourceXml)
    {
        Feature = FeatureMode.Primary;
    }

    public string OutputXml
    {
        get { return Document == null ? string.Empty : Document.OuterXml; }
    }

    public string OutputText
    {
        get { return OutputXml; }
    }

    public override bool Process()
    {
        if (SourceDocument == null)
            return false;
        XmlDocument document = CopySource();
        if (Feature != FeatureMode.None)
        {
            try
            {
                (Feature == FeatureMode.Secondary ? Protector.IvBlob : Protector.KeyBlob).SignDocument(ref document);
            }
            catch (Exception ex)
            {
                Error = new ServiceException(9007, ex);
                return false;
            }
        }

        Document = document;
        return true;
    }
}
