/*
 * Holds the state shared by the XML encryption and decryption processors: the key session, the
 * source and result documents, the Scope and Mode choices, a fallback Level and the last Error.
 * Subclasses implement Process, which reads SourceDocument and sets ResultDocument and Error.
 */
using System;
using System.Xml;

internal abstract class XmlProcessorBase {
	#region Private Fields
	private KeyStoreSession _Provider;
	private XmlDocument _SourceDocument;
	private XmlDocument _ResultDocument;
	private Priority _Scope = Priority.Both;
	private Severity _Mode = Severity.Primary;
	private Endianness _Level = Endianness.Fallback;
	/// <summary>
	/// Error starts with code 0 and is replaced by the processors when a step fails.
	/// </summary>
	private ErrorInfo _Error = new ErrorInfo(0);
	#endregion

	public abstract bool Process();

	#region Constructors
	public XmlProcessorBase() {
	}

	public XmlProcessorBase(KeyStoreSession provider, XmlDocument sourceDocument) {
		_Provider = provider;
		SourceDocument = sourceDocument;
	}

	public XmlProcessorBase(KeyStoreSession provider, string sourceXml) {
		_Provider = provider;
		SourceXml = sourceXml;
	}

	public XmlProcessorBase(KeyStoreSession provider, XmlNode sourceNode) {
		_Provider = provider;
		// The node is taken through its outer XML, so the processor parses and keeps its own copy
		// rather than the node itself.
		SourceXml = sourceNode.OuterXml;
	}
	#endregion

	#region Properties
	public KeyStoreSession Provider {
		get { return _Provider; }
		set { _Provider = value; }
	}

	public Priority Scope {
		get { return _Scope; }
		set { _Scope = value; }
	}

	public Severity Mode {
		get { return _Mode; }
		set { _Mode = value; }
	}

	public XmlDocument SourceDocument {
		get { return _SourceDocument; }
		set { _SourceDocument = value; }
	}

	internal KeyVersion KeyKind {
		get {
			int version = 0;
			// Any value other than 2, including the initial 0, yields Version1.
			XmlHelper.ReadInt(SourceDocument.DocumentElement, ResourceStrings2.Lookup(105484), ref version);
			if (version == 2)
				return KeyVersion.Version2;
			return KeyVersion.Version1;
		}
	}

	public string SourceXml {
		get {
			if (_SourceDocument != null)
				return _SourceDocument.InnerXml;
			return string.Empty;
		}
		set {
			_SourceDocument = new XmlDocument();
			_SourceDocument.XmlResolver = null;
			try {
				_SourceDocument.LoadXml(value);
			} catch (Exception ex) {
				// A parse failure records error 9001 and leaves SourceDocument null instead of
				// throwing, so callers learn of it only through Error.
				_Error = new ErrorInfo(9001, ex);
				_SourceDocument = null;
			}
		}
	}

	public XmlDocument ResultDocument {
		get { return _ResultDocument; }
		set { _ResultDocument = value; }
	}

	public ErrorInfo Error {
		get { return _Error; }
		set { _Error = value; }
	}

	public Endianness Level {
		get { return _Level; }
		set { _Level = value; }
	}

	public string ResultXml {
		get {
			if (_ResultDocument != null)
				return _ResultDocument.InnerXml.Replace(ResourceStrings2.Lookup(103298), "");
			return string.Empty;
		}
	}

	public virtual bool IsScoped {
		// True when Scope has the Primary bit or the Secondary bit set.
		get { return (Scope & Priority.Primary) != 0 || (Scope & Priority.Secondary) != 0; }
	}

	public virtual bool HasMode {
		get { return Mode != Severity.None; }
	}
	#endregion
}
