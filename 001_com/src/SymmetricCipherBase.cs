/*
 * Wraps a SymmetricAlgorithm supplied by a subclass and encrypts or decrypts whole buffers through
 * a CryptoStream over memory streams. The IV and key are exchanged as Base64 strings through
 * properties that write straight into the algorithm, which is how the second constructor sets
 * both. EncryptXmlElement builds on EncryptBytes to replace an XML element with an EncryptedData
 * block. The key and IV generators work on a fresh instance of the same algorithm type, so the
 * current key stays in place. Disposing clears the algorithm and drops the reference.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

internal abstract class SymmetricCipherBase : IDisposable
{
	#region Constructors
	internal SymmetricCipherBase(SymmetricAlgorithm DecryptingAlgorithm) {
		InitializeSymmetricCryptoHelper(DecryptingAlgorithm);
	}

	internal SymmetricCipherBase(SymmetricAlgorithm DecryptingAlgorithm, string IV, string Key) {
		InitializeSymmetricCryptoHelper(DecryptingAlgorithm, IV, Key);
	}

	#endregion

	#region Private Members
	private SymmetricAlgorithm _Algorithm;

	internal SymmetricAlgorithm Algorithm { get { return _Algorithm; } set { _Algorithm = value; } }
	internal string IvBase64 {
		get { return System.Convert.ToBase64String(this.Algorithm.IV); }
		set { this.Algorithm.IV = System.Convert.FromBase64String(value); }
	}

	internal string KeyBase64 {
		get { return System.Convert.ToBase64String(this.Algorithm.Key); }
		set { this.Algorithm.Key = System.Convert.FromBase64String(value); }
	}
	#endregion

	#region Constructors - Private
	private void InitializeSymmetricCryptoHelper(SymmetricAlgorithm DecryptingAlgorithm)
	{
		this._Algorithm = DecryptingAlgorithm;
	}

	private void InitializeSymmetricCryptoHelper(SymmetricAlgorithm DecryptingAlgorithm, string IV, string Key)
	{
		this._Algorithm = DecryptingAlgorithm;
		// The IV is assigned before the key. Both setters throw FormatException on text that is
		// not valid Base64.
		this.IvBase64 = IV;
		this.KeyBase64 = Key;
	}
	#endregion

	#region Protected Methods
	internal virtual byte[] EncryptBytes(byte[] data)
	{
		byte[] encrypted = null;
		using (var encryptor = this.Algorithm.CreateEncryptor()) {
			using (var memStream = new MemoryStream()) {
				using (var cryptStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write)) {
					cryptStream.Write(data, 0, data.Length);
					// FlushFinalBlock writes the last padded block. Reading memStream before it
					// would lose the tail: for example, 20 bytes under a 16-byte block would give
					// only the first block.
					cryptStream.FlushFinalBlock();
					encrypted = memStream.ToArray();
				}
			}
		}
		return encrypted;
	}

	internal virtual byte[] DecryptBytes(byte[] data)
	{
		var output = new byte[data.Length];
		using (var encryptor = this._Algorithm.CreateDecryptor()) {
			using (var memStreamData = new MemoryStream(data)) {
				using (var memStreamProc = new MemoryStream()) {
					using (var cryptStream = new CryptoStream(memStreamData, encryptor, CryptoStreamMode.Read)) {
						byte[] buffer = new byte[1024];
						// Output is gathered in 1024-byte reads until Read returns 0, so plaintext
						// of any length is collected without knowing its size in advance. The
						// decryptor strips the padding.
						int bytesRead = cryptStream.Read(buffer, 0, buffer.Length);
						while (bytesRead > 0) {
							memStreamProc.Write(buffer, 0, bytesRead);
							bytesRead = cryptStream.Read(buffer, 0, buffer.Length);
						}
					// flush the buffer - just to be sure
					cryptStream.Flush();
					output = memStreamProc.ToArray();
					}
				}
			}
		}
		return output;
	}

	internal virtual void EncryptXmlElement(ref XmlDocument xmlDocument, string nameOfNode)
	{
		// Only the first element with the given tag name is encrypted. Its inner XML is encoded as
		// UTF-8, so the element's own tag and attributes are not part of the ciphertext.
		var nodeToEncrypt = xmlDocument.GetElementsByTagName(nameOfNode)[0] as XmlElement;
		var encryptedBytes = this.EncryptBytes(UTF8Encoding.UTF8.GetBytes(nodeToEncrypt.InnerXml.ToCharArray()));

		var info = new EncryptedData {
			EncryptionMethod = ResourceStrings2.Lookup(100042),
			SourceNode = nameOfNode,
		};
		info.CipherData.CipherValue = encryptedBytes;
		XmlEncryptionHelper.ReplaceElement(nodeToEncrypt, info, false);
	}

	internal virtual void ClearAlgorithm()
	{
		if(this._Algorithm != null) {
			this._Algorithm.Clear();
			this._Algorithm = null;
		}
	}
	#endregion

	#region IDisposable Members
	private bool _IsDisposed = false;

	public void Dispose()
	{
		Dispose(true);
		// Use SuppressFinalize in case a subclass
		// of this type implements a finalizer.
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (!_IsDisposed)
		{
			ClearAlgorithm();
		}
		// Indicate that the instance has been disposed.
		_IsDisposed = true;
	}
	#endregion

    internal virtual SymmetricAlgorithm CreateAlgorithmInstance()
    {
        // Builds a new object of the concrete algorithm type through reflection. This needs that
        // type to have a public parameterless constructor.
        return (SymmetricAlgorithm)(System.Reflection.Assembly.GetAssembly(Algorithm.GetType()).CreateInstance(Algorithm.GetType().FullName));
    }

    internal virtual string GenerateKey(int KeySize)
    {
        string KeyOut = "";

        using (var Algo = CreateAlgorithmInstance())
        {
            // KeySize is set before GenerateKey so the new key has the requested length. For
            // example, 256 bits gives a 32-byte key and a 44-character Base64 string.
            Algo.KeySize = KeySize;
            Algo.GenerateKey();
            KeyOut = Convert.ToBase64String(Algo.Key);
        }
        return KeyOut;
    }

    internal virtual string GenerateKey()
    {
        return GenerateKey(this.Algorithm.KeySize);
    }

    internal virtual string GenerateIv()
    {
        string IVOut = "";

        using (var Algo = this.CreateAlgorithmInstance())
        {
            // The fresh instance's IV length follows its default block size, and the current
            // algorithm's IV is left untouched.
            Algo.GenerateIV();//Generate the IV
            IVOut = System.Convert.ToBase64String(Algo.IV);
        } 
        return IVOut;
    }
}
