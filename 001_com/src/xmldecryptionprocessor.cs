/*
 * Reverses the encryption processor: it decrypts a copy of the source document with RSA keys held
 * by the KeyStoreSession, then checks the signature and leaves the result in ResultDocument.
 * Process chooses between two paths. The extended path first RSA-decrypts a named element carrying
 * AES key material, then uses it to AES-decrypt the content. The standard path RSA-decrypts
 * encrypted elements directly. Scope selects which key buffer decrypts and Mode selects which one
 * verifies. Failures are recorded in Error with a code and turn into a false result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

internal class XmlDecryptionProcessor : XmlProcessorBase {
	private bool _KeepOriginal;
	private bool _SearchDescendants = true;

	#region Constructors
	public XmlDecryptionProcessor() {
	}

	public XmlDecryptionProcessor(KeyStoreSession provider, XmlDocument sourceDocument) : base(provider, sourceDocument) {
		// Decryption defaults to verifying with the secondary buffers, while the encryption
		// processor defaults to signing with the primary ones.
		Mode = Severity.Secondary;
	}

	public XmlDecryptionProcessor(KeyStoreSession provider, string sourceXml) : base(provider, sourceXml) {
		Mode = Severity.Secondary;
	}

	public XmlDecryptionProcessor(KeyStoreSession provider, XmlNode sourceNode) : base(provider, sourceNode) {
		Mode = Severity.Secondary;
	}
	#endregion

	public bool SearchDescendants {
		get { return _SearchDescendants; }
		set { _SearchDescendants = value; }
	}

	public bool KeepOriginal {
		get { return _KeepOriginal; }
		set { _KeepOriginal = value; }
	}

	public override bool Process() {
		var document = new XmlDocument();
		document.XmlResolver = null;
		// Working on a reparsed copy keeps SourceDocument unchanged, since decryption and
		// verification replace and remove nodes in place.
		document.LoadXml(SourceDocument.OuterXml);

		// The extended path runs only when the session settings select it and the source text
		// contains a marker string.
		if (Provider.Settings.LicenseType == SamplingRate.Extended && SourceDocument.OuterXml.Contains(ResourceStrings2.Lookup(99987))) {
			if (!DecryptAuxElements(ref document)) {
				// If the extended decryption fails and Level is Fallback, the error is reset and
				// the standard path below runs on the same document. With any other Level the
				// method returns false.
				if (Level != Endianness.Fallback)
					return false;
				Error = new ErrorInfo();
			} else {
				if (!VerifyAuxSignature(ref document))
					return false;
				ResultDocument = document;
				return true;
			}
		}

		if (!DecryptElements(ref document))
			return false;
		if (!VerifyDocumentSignature(ref document))
			return false;
		ResultDocument = document;
		return true;
	}

	private bool DecryptElements(ref XmlDocument document) {
		if (Scope == Priority.None)
			return true;

		RsaXmlCipher cipher;
		// Both and Primary decrypt with the primary key buffer, and any other scope uses the
		// secondary. This mirrors the encryption side, which encrypts with the secondary buffer
		// for Both.
		if (Scope == Priority.Both || Scope == Priority.Primary)
			cipher = Provider.PrimaryKeyBuffer;
		else
			cipher = Provider.SecondaryKeyBuffer;

		try {
			cipher.DecryptXmlElements(ref document, SearchDescendants);
		} catch (Exception ex) {
			Error = new ErrorInfo(9006, ex);
			return false;
		}
		return true;
	}

	private bool DecryptAuxElements(ref XmlDocument document) {
		if (Scope == Priority.None)
			return true;

		RsaXmlCipher cipher;
		if (Scope == Priority.Both || Scope == Priority.Primary)
			cipher = Provider.PrimaryAuxBuffer;
		else
			cipher = Provider.SecondaryAuxBuffer;

		try {
			cipher.DecryptNamedElement(ref document, SearchDescendants, ResourceStrings2.Lookup(99917), ResourceStrings2.Lookup(99931));
		} catch (Exception ex) {
			Error = new ErrorInfo(9006, ex);
			return false;
		}

		string keyData = string.Empty;
		// keyData is read from the element named by the same lookup passed as the attribute value
		// just above. That element holds plain Base64 text once the RSA step has restored it.
		XmlHelper.ReadInnerXml(document.DocumentElement, ResourceStrings2.Lookup(99931), ref keyData);

		try {
			DecryptAesElements(ref document, keyData, ResourceStrings2.Lookup(99917), ResourceStrings2.Lookup(99947));
		} catch (Exception ex) {
			Error = new ErrorInfo(9006, ex);
			return false;
		}
		return true;
	}

	private void DecryptAesElements(ref XmlDocument document, string keyData, string encryptedName, string nameAttributeValue) {
		while (true) {
			List<XmlNode> nodes = new List<XmlNode>();
			if (SearchDescendants) {
				XmlNodeList nodeList = document.GetElementsByTagName(encryptedName);
				for (int i = 0; i < nodeList.Count; i++)
					nodes.Add(nodeList[i]);
			} else {
				for (int i = 0; i < document.DocumentElement.ChildNodes.Count; i++) {
					if (encryptedName == document.DocumentElement.ChildNodes[i].Name)
						nodes.Add(document.DocumentElement.ChildNodes[i]);
				}
			}

			if (nodes.Count < 1)	// exit when no more encypted nodes remain
				break;

			XmlNode encryptedNode = null;
			if (string.IsNullOrEmpty(nameAttributeValue)) {
				encryptedNode = nodes[0];
			} else {
				for (int i = 0; i < nodes.Count; i++) {
					if (nodes[i].Attributes[ResourceStrings2.Lookup(127822)].Value == nameAttributeValue)
						encryptedNode = nodes[i];
				}
			}

			if (encryptedNode == null)
				break;

			string originalName = encryptedNode.Attributes[ResourceStrings2.Lookup(127822)].Value;
			XmlNode ciphertext = encryptedNode.ChildNodes[0].ChildNodes[0];
			var plaintextNode = document.CreateElement(originalName);

			// key material holds the 32 byte key followed by the 16 byte IV
			var iv = new byte[16];
			// keyData decodes to the 32-byte key followed by the 16-byte IV. For example, of 48
			// bytes, bytes 0-31 form the key and bytes 32-47 the IV, matching how the encryption
			// processor joins key then IV.
			var key = new byte[32];
			var combined = Convert.FromBase64String(keyData);
			Array.Copy(combined, 32, iv, 0, 16);
			Array.Copy(combined, key, 32);

			using (var aes = new AesCipher(iv, key)) {
				byte[] encrypted = Convert.FromBase64String(ciphertext.InnerXml);
				byte[] decrypted = aes.DecryptBytes(encrypted);
				plaintextNode.InnerXml = Encoding.UTF8.GetString(decrypted);
			}

			// wipe the key material
			for (int i = 0; i < 16; i++) {
				// Together the two loops zero bytes 0 to 47 of combined and both of the separate
				// copies, after the AES object is disposed.
				combined[i] = 0;
				iv[i] = 0;
			}
			for (int i = 0; i < 32; i++) {
				combined[i + 16] = 0;
				key[i] = 0;
			}

			// Replacing the node takes it out of the next search, so the loop ends once no
			// matching encrypted element remains.
			encryptedNode.ParentNode.ReplaceChild(plaintextNode, encryptedNode);
		}
	}

	private bool VerifyDocumentSignature(ref XmlDocument document) {
		if (Mode == Severity.None)
			return true;

		RsaXmlCipher cipher;
		if (Mode == Severity.Primary)
			cipher = Provider.PrimaryKeyBuffer;
		else
			cipher = Provider.SecondaryKeyBuffer;

		try {
			if (KeepOriginal) {
				// VerifyXmlSignature removes the signature node from the document it checks. A
				// copy is kept so the secondary buffer can retry on an intact document. This
				// branch ignores the buffer chosen by Mode.
				var original = new XmlDocument();
				original.XmlResolver = null;
				original.LoadXml(document.OuterXml);
				if (!Provider.PrimaryKeyBuffer.VerifyXmlSignature(document)) {
					document = original;
					if (!Provider.SecondaryKeyBuffer.VerifyXmlSignature(document)) {
						Error = new ErrorInfo(9005);
						return false;
					}
				}
			} else if (!cipher.VerifyXmlSignature(document)) {
				Error = new ErrorInfo(9005);
				return false;
			}
		} catch (Exception ex) {
			Error = new ErrorInfo(9005, ex);
			return false;
		}
		return true;
	}

	private bool VerifyAuxSignature(ref XmlDocument document) {
		if (Mode == Severity.None)
			return true;

		RsaXmlCipher cipher;
		if (Mode == Severity.Primary)
			cipher = Provider.PrimaryAuxBuffer;
		else
			cipher = Provider.SecondaryAuxBuffer;

		try {
			if (KeepOriginal) {
				var original = new XmlDocument();
				original.XmlResolver = null;
				original.LoadXml(document.OuterXml);
				if (!Provider.PrimaryAuxBuffer.VerifyXmlSignature(document)) {
					document = original;
					if (!Provider.SecondaryAuxBuffer.VerifyXmlSignature(document)) {
						Error = new ErrorInfo(9005);
						return false;
					}
				}
			} else if (!cipher.VerifyXmlSignature(document)) {
				Error = new ErrorInfo(9005);
				return false;
			}
		} catch (Exception ex) {
			Error = new ErrorInfo(9005, ex);
			return false;
		}

		// Only after a successful check is one more node, selected by a looked-up XPath, removed
		// from the document element.
		document.DocumentElement.RemoveChild(document.DocumentElement.SelectSingleNode(ResourceStrings2.Lookup(127861)));
		return true;
	}
}
