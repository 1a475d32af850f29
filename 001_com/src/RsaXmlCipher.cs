using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

/// <summary>
/// Wraps one RSA instance for block-wise string encryption, SHA-1 signing, and XML element
/// encryption, decryption and signing. The instance is owned here and disposed with this object.
/// </summary>
internal class RsaXmlCipher : IDisposable {
	#region Private Fields
	private RSA _RsaProvider;

	/// <summary>
	/// Padding overhead per RSA block. With a 1024-bit key (128-byte modulus), PKCS#1 v1.5 leaves
	/// 117 bytes of plaintext and OAEP with SHA-1 leaves 86.
	/// </summary>
	internal const int Pkcs1Overhead = 11;	// bytes
	internal const int OaepSha1Overhead = 42;	// bytes
	internal const int DefaultKeySize = 1024;
	internal const int MaxKeySize = 4096; // .5KB, 1KB -- slow on decrypt

	private KeyStoreLocation _KeyStore = KeyStoreLocation.Machine;
	private bool _UseOAEPPadding = true;
	private Encoding _EncodingType = Encoding.UTF8;
	private bool _IsDisposed = false;
	#endregion

	#region Constructors
	/// <summary>Creates a new RSACryptoProvider with the default key length of 1024.</summary>
	internal RsaXmlCipher() {
		_RsaProvider = CreateRsa(DefaultKeySize);
	}

	/// <summary>Creates a new RsaXmlCipher object with keyLength.</summary>
	/// <param name="keyLength">Length of RSA key created for encryption / decryption.</param>
	internal RsaXmlCipher(int keyLength) {
		_RsaProvider = CreateRsa(keyLength);
	}

	/// <summary>This constructor is obsolete. Use the parameterless constructor.</summary>
	// Obsolete thanks to .NET framework data protection discovery mechanism 
	[Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the parameterless RsaHelper constructor instead.")]
	internal RsaXmlCipher(KeyStoreLocation keyStore) {
		_KeyStore = keyStore;
		_RsaProvider = CreateRsa(DefaultKeySize);
	}
	#endregion

	#region Static Methods
	internal static RSA CreateRsa(int keyLength) {
		var rsaProvider = RSA.Create();
		// KeySize is set on a fresh instance before any use, so the key is made at this length. An
		// unsupported size throws here.
		rsaProvider.KeySize = keyLength;
		return rsaProvider;
	}

	// Obsolete thanks to .NET framework data protection discovery mechanism 
	[Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the override GetNewProvider(int keyLength) method instead.")]
	internal static RSA CreateRsaWithLocation(int keyLength, KeyStoreLocation keyStore) {
		var rsaProvider = RSA.Create();
		rsaProvider.KeySize = keyLength;
		return rsaProvider;
	}
	#endregion

	#region Public Methods
	/// <summary>This method is obsolete. Use the override Dispose method to clear down resources.</summary>
	// Marked as obsolete in favour of proper implementation of IDisposable.
	[Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.")]
	internal void Clear() {
		if (_RsaProvider != null) {
			_RsaProvider.Clear();
			// After Clear the field is null, so any later call except Dispose throws
			// NullReferenceException.
			_RsaProvider = null;
		}
	}

	/// <summary>Gets or sets the Boolean value used to determine using the OAEP Key padding.</summary>
	internal bool UseOaep {
		get { return _UseOAEPPadding; }
		set { _UseOAEPPadding = value; }
	}

	/// <summary>Gets or sets the type of System.Text.Encoding used for data serialization.</summary>
	internal Encoding Encoding {
		get { return _EncodingType; }
		set { _EncodingType = value; }
	}

	/// <summary>Gets the RSA key.</summary>
	/// <param name="includePrivateParameters">If false includes only public parameters.</param>
	/// <returns>An XML string containing the key.</returns>
	internal string ExportXml(bool includePrivateParameters) {
		return RsaExtensions.ToXmlString(_RsaProvider, includePrivateParameters);
	}

	/// <summary>Initializes RSA key based on the XML string.</summary>
	/// <param name="keyXml">XML representation of the key.</param>
	internal void ImportXml(string keyXml) {
		// The old key is disposed before the import. If the XML is rejected, this object holds a
		// new random key rather than the previous one. A successful import takes its key size from
		// the XML, not from DefaultKeySize.
		_RsaProvider.Dispose();
		_RsaProvider = CreateRsa(DefaultKeySize);
		RsaExtensions.FromXmlString(_RsaProvider, keyXml);
	}

	/// <summary>Generates an RSA key pair and returns it as an XML string.</summary>
	/// <param name="keySize">Size of the RSA key to create.</param>
	/// <returns>An XML string containing the key.</returns>
	internal static string GenerateXml(int keySize) {
		return GenerateXmlWithPrivate(keySize, true);
	}

	/// <summary>Generates an RSA key pair and returns it as an XML string.</summary>
	/// <param name="keySize">Size of the RSA key to create.</param>
	/// <param name="includePrivateParameters">If false includes only public parameters.</param>
	/// <returns>An XML string containing the key.</returns>
	internal static string GenerateXmlWithPrivate(int keySize, bool includePrivateParameters) {
		// The temporary instance is disposed after export, so the generated key survives only in
		// the returned string.
		using (var rsaProvider = CreateRsa(keySize)) {
			return RsaExtensions.ToXmlString(rsaProvider, includePrivateParameters);
		}
	}

	/// <summary>Generates an RSA key pair and returns it as an XML string.</summary>
	/// <param name="keySize">Size of the RSA key to create.</param>
	/// <param name="includePrivateParameters">If false includes only public parameters.</param>
	/// <param name="keyStore">Location where RSA key is being stored.</param>
	/// <returns>An XML string containing the key.</returns>
	[Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the override GetNewProvider(int keyLength) method instead.")]
	internal static string GenerateXmlWithLocation(int keySize, bool includePrivateParameters, KeyStoreLocation keyStore) {
		using (var rsaProvider = CreateRsaWithLocation(keySize, keyStore)) {
			return RsaExtensions.ToXmlString(rsaProvider, includePrivateParameters);
		}
	}

	/// <summary>Encrypts the given input using the RSA key.</summary>
	/// <param name="inputToEncrypt">Value to be encrypted.</param>
	/// <returns>An encrypted string.</returns>
	internal string EncryptString(string inputToEncrypt) {
		// DecryptString must use the same Encoding, or the round trip yields different text.
		var bytes = _EncodingType.GetBytes(inputToEncrypt.ToCharArray());
		var encryptedBytes = ProcessBlocks(_RsaProvider, bytes,
			RsaOperation.Encrypt);
		return Convert.ToBase64String(encryptedBytes);
	}

	/// <summary>Decrypts the input using the RSA key.</summary>
	/// <param name="inputToDecrypt">Value to be decrypted.</param>
	/// <returns>A decrypted string.</returns>
	internal string DecryptString(string inputToDecrypt) {
		// The input must be the Base64 of whole ciphertext blocks, as EncryptString produces.
		var bytes = Convert.FromBase64String(inputToDecrypt);
		var decryptedBytes = ProcessBlocks(_RsaProvider, bytes,
			RsaOperation.Decrypt);

		return _EncodingType.GetString(decryptedBytes);
	}

	/// <summary>Generates an RSA signature of the input using SHA1 hashing.</summary>
	/// <param name="inputToSign">Value to be signed.</param>
	/// <returns>A signed string.</returns>
	internal string SignString(string inputToSign) {
		// Signs the SHA-1 hash with PKCS#1 v1.5 padding. VerifyString must hash the same bytes
		// under the same Encoding.
		var bytes = _EncodingType.GetBytes(inputToSign.ToCharArray());
		using (var hashProvider = new SHA1CryptoServiceProvider()) {
			return Convert.ToBase64String(_RsaProvider.SignHash(hashProvider.ComputeHash(bytes),
				HashAlgorithmName.SHA1,
				RSASignaturePadding.Pkcs1
				));
		}
	}

	/// <summary>Verifies the signature.</summary>
	/// <param name="signedText">String used for verification.</param>
	/// <param name="signature">Signature genereated by the SignString method.</param>
	/// <returns>True if the signature is verified, otherwise false.</returns>
	internal bool VerifyString(string signedText, string signature) {
		var bytes = _EncodingType.GetBytes(signedText.ToCharArray());
		using (var hashProvider = new SHA1CryptoServiceProvider()) {
			// A mismatch returns false, but a signature that is not Base64 throws FormatException.
			return _RsaProvider.VerifyHash(
				hashProvider.ComputeHash(bytes),
				Convert.FromBase64String(signature),
				HashAlgorithmName.SHA1,
				RSASignaturePadding.Pkcs1);
		}
	}

	/// <summary>Encrypts or decrypts the given input based on the RsaOperation.</summary>
	/// <param name="provider">CryptoProvider used for encrypt/decrypt process.</param>
	/// <param name="rgb">Input to be processed.</param>
	/// <param name="inputEncoding">Operation performed by the cryptoProvider.</param>
	/// <returns>Byte array of decrypted or encrypted input.</returns>
	internal byte[] ProcessBlocks(RSA provider, byte[] rgb, RsaOperation inputEncoding) {
		// Each chunk becomes a separate RSA operation, and the outputs are concatenated. For
		// decryption the chunk length is the full modulus length, since every ciphertext block is
		// exactly that long.
		using (var memStream = new MemoryStream())
		{

			int keyLength = provider.ExportParameters(false).Modulus.Length;
			int bufferLength = rgb.Length;
			int window = 0;
			int inputLength = 0;

			if (inputEncoding == RsaOperation.Encrypt)
			{
				// Encryption chunks are half the modulus. The overhead is only subtracted when
				// half exceeds modulus minus overhead. For a 128-byte modulus, 64 exceeds neither
				// 86 nor 117, so chunks stay 64 bytes, and a 100-byte input gives chunks of 64 and
				// 36, which produce 256 ciphertext bytes.
				keyLength /= 2;
				if (_UseOAEPPadding && keyLength > (provider.ExportParameters(false).Modulus.Length - OaepSha1Overhead))
					keyLength -= OaepSha1Overhead;
				else if (keyLength > (provider.ExportParameters(false).Modulus.Length - Pkcs1Overhead))
					keyLength -= Pkcs1Overhead;
			}

			// This is a ceiling division. Empty input gives zero chunks and an empty result array.
			inputLength = bufferLength / keyLength;
			if (bufferLength % keyLength != 0)
				inputLength++;

			for (int i = 0; i < inputLength; i++)
			{
				int groupLength = keyLength;
				// The last chunk takes whatever remains, from 1 up to keyLength bytes.
				if (i == inputLength - 1)
					groupLength = bufferLength - i * keyLength;
				// this is the same as substring/truncation, but on byte[] arrays rather than strings
				var cryptByteGroup = new byte[groupLength];
				Array.Copy(rgb, i * keyLength, cryptByteGroup, 0, groupLength);
				byte[] crypted = null;
				switch (inputEncoding)
				{
					case RsaOperation.Encrypt:
						// Both directions always pad with OAEP SHA-1. UseOaep only enters the
						// chunk-size calculation above.
						crypted = provider.Encrypt(cryptByteGroup, RSAEncryptionPadding.OaepSHA1);
						break;
					case RsaOperation.Decrypt:
						crypted = provider.Decrypt(cryptByteGroup, RSAEncryptionPadding.OaepSHA1);
						break;
					default:
						// Reached only for an RsaOperation value outside the two defined members.
						return null;
				}
				memStream.Write(crypted, 0, crypted.Length);
				window += crypted.Length;
				cryptByteGroup = null;
			}

			// window equals the total bytes written, so this copy returns the whole stream.
			var inputData = new byte[window];
			memStream.Seek(0, SeekOrigin.Begin);
			memStream.Read(inputData, 0, window);
			return inputData;
		}
	}
	#endregion

	#region Helper Signing Methods
	/// <summary>
	/// The signer and the verifier both hash this string, so both must use the same Encoding.
	/// </summary>
	internal string SerializeXml(XmlDocument xmlDocument) {
		// Any URL the serializer resolves is requested with the process's default network
		// credentials.
		var xmlResolver = new XmlUrlResolver {
			Credentials = System.Net.CredentialCache.DefaultCredentials
		};
		var xmlUtitlityProvider = new XmlSerializerWrapper(false) { _XmlResolver = xmlResolver };
		xmlUtitlityProvider.LoadInput(xmlDocument);
		// The cast throws InvalidCastException if GetOutput returns any stream other than a
		// MemoryStream.
		using(var stream = (MemoryStream)xmlUtitlityProvider.GetOutput()) {
			return _EncodingType.GetString(stream.ToArray());
		}
	}

	internal void SignXmlDocument(ref XmlDocument xmlDocument) {
		// Serialized before the signature element is appended, so the hash covers the document
		// without it. VerifyXmlSignature removes that element before hashing to match.
		string xmlContent = SerializeXml(xmlDocument);
		using(var hashProvider = new SHA1CryptoServiceProvider()) {
			var att = xmlDocument.CreateAttribute(ResourceStrings2.Lookup(118411));
			att.Value = ResourceStrings2.Lookup(118458);

			XmlElement signatureElement = XmlHelper.AppendElement(ref xmlDocument, ResourceStrings2.Lookup(118382), "");
			signatureElement.Attributes.Append(att);

			XmlHelper.AppendChildElement(ref xmlDocument, ref signatureElement, ResourceStrings2.Lookup(118333),
				Convert.ToBase64String(_RsaProvider.SignHash(hashProvider.ComputeHash(_EncodingType.GetBytes(xmlContent.ToCharArray())),
				HashAlgorithmName.SHA1,
				RSASignaturePadding.Pkcs1
				)));
		}
	}

	internal void EncryptXmlElements(ref XmlDocument xmlDocument, string nameOfNode) {
		// Only the first element with this name is encrypted. If none exists, nodeToEncrypt is
		// null and the next line throws.
		var nodeToEncrypt = xmlDocument.GetElementsByTagName(nameOfNode)[0] as XmlElement;
		// The inner XML is encrypted. The element name travels in SourceNode so decryption can
		// rebuild the element.
		var encryptText = ProcessBlocks(_RsaProvider, _EncodingType.GetBytes(nodeToEncrypt.InnerXml.ToCharArray()), RsaOperation.Encrypt);

		var info = new EncryptedData {
			EncryptionMethod = ResourceStrings2.Lookup(118218),
			SourceNode = nameOfNode
		};
		info.CipherData.CipherValue = encryptText;
		XmlEncryptionHelper.ReplaceElement(nodeToEncrypt, info, false);
	}

	internal void DecryptXmlDocument(ref XmlDocument xmlDocument) {
		DecryptXmlElements(ref xmlDocument, true);
	}

	/// <summary>
	/// The match list is rebuilt on every pass because ReplaceChild changes the document. Encrypted
	/// elements that appear inside decrypted content are handled on later passes. An exception
	/// leaves the document partly decrypted.
	/// </summary>
	internal void DecryptXmlElements(ref XmlDocument xmlDocument, bool searchAllNestedNodes) {
		while(true) {
			List<XmlNode> nodes = new List<XmlNode>();
			if(searchAllNestedNodes) {
				XmlNodeList nodeList = xmlDocument.GetElementsByTagName(ResourceStrings2.Lookup(118245));
				for(int i = 0; i < nodeList.Count; i++)
					nodes.Add(nodeList[i]);
			} else {
				for(int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++) {
					if(ResourceStrings2.Lookup(118245) == xmlDocument.DocumentElement.ChildNodes[i].Name)
						nodes.Add(xmlDocument.DocumentElement.ChildNodes[i]);
				}
			}

			if(nodes.Count < 1)	// exit when no more encypted nodes remain
				break;

			XmlNode encryptedNode = nodes[0];

			// A missing name attribute throws NullReferenceException.
			string strOriginalNameOfNode = encryptedNode.Attributes[ResourceStrings2.Lookup(118146)].Value;
			// The ciphertext is read from the first child of the first child.
			XmlNode ciphertext = encryptedNode.ChildNodes[0].ChildNodes[0];
			var plaintextNode = xmlDocument.CreateElement(strOriginalNameOfNode);
			plaintextNode.InnerXml = DecryptString(ciphertext.InnerXml);

			encryptedNode.ParentNode.ReplaceChild(plaintextNode, encryptedNode);
		}
	}

	internal void DecryptNamedElement(ref XmlDocument xmlDocument, bool searchAllNestedNodes, string encryptedname, string nameAttributeValue) {
		while(true) {
			List<XmlNode> nodes = new List<XmlNode>();
			if(searchAllNestedNodes) {
				XmlNodeList nodeList = xmlDocument.GetElementsByTagName(encryptedname);
				for(int i = 0; i < nodeList.Count; i++)
					nodes.Add(nodeList[i]);
			} else {
				for(int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++) {
					if(encryptedname == xmlDocument.DocumentElement.ChildNodes[i].Name)
						nodes.Add(xmlDocument.DocumentElement.ChildNodes[i]);
				}
			}

			if(nodes.Count < 1)	// exit when no more encypted nodes remain
				break;

			XmlNode encryptedNode = null;
			if(string.IsNullOrEmpty(nameAttributeValue)) {
				encryptedNode = nodes[0];
			} else {
				for(int i = 0; i < nodes.Count; i++) {
					// There is no break, so when several elements match, the last one wins.
					if(nodes[i].Attributes[ResourceStrings2.Lookup(118151)].Value == nameAttributeValue)
						encryptedNode = nodes[i];
				}
			}

			// Elements whose attribute does not match are left encrypted, and the loop ends.
			if(encryptedNode == null)
				break;

			// The same attribute supplies the new element name, so with nameAttributeValue set,
			// the plaintext element is named after that value.
			string strOriginalNameOfNode = encryptedNode.Attributes[ResourceStrings2.Lookup(118151)].Value;
			XmlNode ciphertext = encryptedNode.ChildNodes[0].ChildNodes[0];
			var plaintextNode = xmlDocument.CreateElement(strOriginalNameOfNode);
			plaintextNode.InnerXml = DecryptString(ciphertext.InnerXml);

			encryptedNode.ParentNode.ReplaceChild(plaintextNode, encryptedNode);
		}
	}

	/// <summary>
	/// Only direct children of the root are searched, and the first match is used.
	/// </summary>
	internal bool VerifyXmlSignature(XmlDocument xmlDocument) {
		XmlNode xmlSignature = null;

		for(int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++) {
			if(ResourceStrings2.Lookup(118206) == xmlDocument.DocumentElement.ChildNodes[i].Name) {
				xmlSignature = xmlDocument.DocumentElement.ChildNodes[i];
				break;
			}
		}

		if(xmlSignature == null)
			return false;
		// ChildNodes[0] is null for a childless element, which makes the result false rather than
		// an exception.
		XmlNode signatureValue = xmlSignature.ChildNodes[0];
		if(signatureValue == null)
			return false;

		// remove the signature node and verify the contents of the document
		xmlDocument.DocumentElement.RemoveChild(xmlSignature);
		// The caller's document is changed. The signature element stays removed whether or not
		// verification succeeds.
		return VerifyString(SerializeXml(xmlDocument), signatureValue.InnerText);
	}

	#endregion Helper Signing Methods

	#region Helper Methods
	internal bool VerifyNamedSignature(string ClassName, XmlDocument xmlDocument) {
		// An empty or null ClassName falls back to the default element name.
		var NodeName = String.IsNullOrEmpty(ClassName) ? ResourceStrings2.Lookup(118115) : ClassName;
		// 1. Determine if the Signature node exists 
		// If it does not, return false
		XmlNode xmlSignature = null;
		for (int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++)
		{
			if (NodeName == xmlDocument.DocumentElement.ChildNodes[i].Name)
			{
				xmlSignature = xmlDocument.DocumentElement.ChildNodes[i];
				break;
			}
		}

		if (xmlSignature == null)
			return false;

		// 2. Verify that the Signature node has a Value node
		// If it does not, return false
		XmlNode signatureValue = xmlSignature.ChildNodes[0];
		if (signatureValue == null)
			return false;

		// 3. Remove signature node and verify document
		//    remove the signature node and verify the contents of the document
		xmlDocument.DocumentElement.RemoveChild(xmlSignature);

		// As with VerifyXmlSignature, the document is left without its signature element.
		return VerifyString(SerializeXml(xmlDocument), signatureValue.InnerText);
	}
	#endregion Helper Methods

	#region IDisposable Members
	protected virtual void Dispose(bool disposing) {
		// Repeated calls do nothing. After the first call the RSA field is null.
		if (!_IsDisposed) {
			if (disposing) {
				if (_RsaProvider != null) {
					_RsaProvider.Dispose();
					_RsaProvider = null;
				}
			}
			_IsDisposed = true;
		}
	}

	/// <summary>Dispose pattern implementation.</summary>
	public void Dispose() {
		// Dispose of the managed resources
		Dispose(true);
	}
	#endregion

	#region ENUMs
	/// <summary>Specifies the type of Key store where cryptographic keys are persisted.
	/// This mainly has an effect on whether the described data is accessable only by 
	/// the current user or is computerwide.</summary>
	// Obsolete thanks to .NET framework data protection discovery mechanism 
	internal enum KeyStoreLocation {
		/// <summary>Keys are stored system wide.</summary>
		Machine = 0x01,
		/// <summary>Keys are associated with the current user.</summary>
		User = 0x02,
	}

	/// <summary>Specifies whether the input is encrypted or decrypted.</summary>
	internal enum RsaOperation {
		/// <summary>Encrypts the input bytes.</summary>
		Encrypt = 0x00,
		/// <summary>Decrypts the input bytes.</summary>
		Decrypt = 0x01,
	}
	#endregion
}
