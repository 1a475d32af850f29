/*
 * Encrypts and signs a copy of the source document with RSA keys from the KeyStoreSession and
 * stores the outcome in ResultDocument. The standard path signs the plain document first and then
 * RSA-encrypts one named element, so the decryption side decrypts before it verifies. The extended
 * path generates a fresh AES key and IV and appends them as an element. It then signs the
 * document, RSA-encrypts that key element and AES-encrypts the content element.
 */
using System;
using System.Xml;

internal class XmlEncryptionProcessor : XmlProcessorBase {
	#region Constructors
	public XmlEncryptionProcessor() {
	}

	public XmlEncryptionProcessor(KeyStoreSession provider, XmlDocument sourceDocument) : base(provider, sourceDocument) {
		Mode = Severity.Primary;
	}

	public XmlEncryptionProcessor(KeyStoreSession provider, string sourceXml) : base(provider, sourceXml) {
		Mode = Severity.Primary;
	}

	public XmlEncryptionProcessor(KeyStoreSession provider, XmlNode sourceNode) : base(provider, sourceNode) {
		Mode = Severity.Primary;
	}
	#endregion

	public override bool Process() {
		var document = new XmlDocument();
		document.XmlResolver = null;
		// The source's InnerXml is reparsed, so SourceDocument itself is not modified here.
		document.LoadXml(SourceDocument.InnerXml);

		if (Provider.ProtectionLevel == SamplingRate.Extended) {
			if (!EncryptAuxElements(ref document))
				return false;
			ResultDocument = document;
			return true;
		}

		if (!SignDocument(ref document))
			return false;
		if (!EncryptElements(ref document))
			return false;
		ResultDocument = document;
		return true;
	}

	private bool EncryptElements(ref XmlDocument document) {
		if (Scope == Priority.None)
			return true;

		RsaXmlCipher cipher;
		// Both and Secondary encrypt with the secondary buffer, and Primary or any other remaining
		// scope uses the primary one.
		if (Scope == Priority.Both || Scope == Priority.Secondary)
			cipher = Provider.SecondaryKeyBuffer;
		else
			cipher = Provider.PrimaryKeyBuffer;

		try {
			cipher.EncryptXmlElements(ref document, ResourceStrings2.Lookup(105190));
		} catch (Exception ex) {
			Error = new ErrorInfo(9006, ex);
			return false;
		}

		// On Mono, the first element with another looked-up name is removed after encryption.
		if (PlatformDetector.IsMonoAvailable) {
			XmlNodeList nodes = document.DocumentElement.GetElementsByTagName(ResourceStrings2.Lookup(105098));
			if (nodes.Count > 0) {
				XmlNode node = nodes[0];
				if (node != null && node.ParentNode != null)
					node.ParentNode.RemoveChild(node);
			}
		}
		return true;
	}

	private bool EncryptAuxElements(ref XmlDocument document) {
		if (Scope == Priority.None)
			return true;

		RsaXmlCipher cipher;
		if (Scope == Priority.Both || Scope == Priority.Secondary)
			cipher = Provider.SecondaryAuxBuffer;
		else
			cipher = Provider.PrimaryAuxBuffer;

		try {
			using (var aes = new AesCipher()) {
				byte[] iv = Convert.FromBase64String(aes.IvBase64);
				byte[] key = Convert.FromBase64String(aes.KeyBase64);
				// key material holds the key followed by the IV
				byte[] keyData = new byte[key.Length + iv.Length];
				Array.Copy(key, keyData, key.Length);
				Array.Copy(iv, 0, keyData, key.Length, iv.Length);
				XmlHelper.AppendElement(ref document, ResourceStrings2.Lookup(105090), Convert.ToBase64String(keyData));

				// Signing happens while the key element and the content are still plain, so the
				// signature covers them before either is encrypted.
				if (Mode != Severity.None) {
					try {
						if (Mode == Severity.Secondary)
							Provider.SecondaryAuxBuffer.SignXmlDocument(ref document);
						else
							Provider.PrimaryAuxBuffer.SignXmlDocument(ref document);
					} catch (Exception ex) {
						Error = new ErrorInfo(9007, ex);
						return false;
					}
				}

				// This call sits outside the inner try blocks, so its exceptions reach the outer
				// catch with the same 9006 code.
				cipher.EncryptXmlElements(ref document, ResourceStrings2.Lookup(105090));

				try {
					aes.EncryptXmlElement(ref document, ResourceStrings2.Lookup(105911));
				} catch (Exception ex) {
					Error = new ErrorInfo(9006, ex);
					return false;
				}
			}
		} catch (Exception ex) {
			Error = new ErrorInfo(9006, ex);
			return false;
		}

		if (PlatformDetector.IsMonoAvailable) {
			XmlNodeList nodes = document.DocumentElement.GetElementsByTagName(ResourceStrings2.Lookup(105729));
			if (nodes.Count > 0) {
				XmlNode node = nodes[0];
				if (node != null && node.ParentNode != null)
					node.ParentNode.RemoveChild(node);
			}
		}
		return true;
	}

	private bool SignDocument(ref XmlDocument document) {
		if (Mode == Severity.None)
			return true;

		try {
			if (Mode == Severity.Secondary)
				Provider.SecondaryKeyBuffer.SignXmlDocument(ref document);
			else
				Provider.PrimaryKeyBuffer.SignXmlDocument(ref document);
		} catch (Exception ex) {
			Error = new ErrorInfo(9007, ex);
			return false;
		}
		return true;
	}
}
