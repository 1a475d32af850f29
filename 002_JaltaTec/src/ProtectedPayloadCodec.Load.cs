using System;
using System.Text;
using System.Xml;

internal partial class ProtectedPayloadCodec : IDisposable {

	// This function will return a Boolean value. A return value of true indicates success, while a return of false indicates failure.
	// If the function was not successful, LastError may contain an extended error code, and may include an exception.
	internal Boolean TryLoad(String payload)
	{
		// Any exception in decoding, decrypting, parsing or key import is caught below and
		// reported as error 9001 with the exception attached.
		try {
			if (payload.Contains(Strings.GetString(58309)))
			{
				// Only the text after the last underscore is kept; with no underscore, LastIndexOf
				// returns -1 and the whole string is kept.
				payload = payload.Substring(payload.LastIndexOf('_') + 1);
			}
			XmlDocument document = new XmlDocument();
			// A null resolver stops the parser from fetching external entities or DTDs while
			// loading the decrypted XML.
			document.XmlResolver = null;

			using (AesEncryptor decryptor = new AesEncryptor(iv, key))
			{
				document.LoadXml(Encoding.UTF8.GetString(decryptor.Decrypt(Convert.FromBase64String(payload))));
			}

			// Both blobs are zeroed after one decryption, so a second TryLoad on the same instance
			// decrypts with cleared material.
			System.Array.Clear(iv, 0, iv.Length);
			System.Array.Clear(key, 0, key.Length);

			using (RsaEncryptor signatureVerifier = new RsaEncryptor(), namedSignatureVerifier = new RsaEncryptor())
			{
				signatureVerifier.ImportKey(cha());
				namedSignatureVerifier.ImportKey(chn());

				Boolean hasSignature = false;
				Boolean hasNamedSignature = false;
				XmlNode signatureNode = null;
				XmlNode namedSignatureNode = null;

				for (Int32 index = 0; index < document.DocumentElement.ChildNodes.Count; index++)
				{
					if (Strings.GetString(58114) == document.DocumentElement.ChildNodes[index].Name)
					{
						signatureNode = document.DocumentElement.ChildNodes[index];
						hasSignature = true;
					}
					else if (Strings.GetString(58132) == document.DocumentElement.ChildNodes[index].Name)
					{
						namedSignatureNode = document.DocumentElement.ChildNodes[index];
						hasNamedSignature = true;
					}
				}
				// A payload carrying neither signature element is rejected without setting
				// LastError.
				if ((signatureNode == null && namedSignatureNode == null) || (!hasSignature && !hasNamedSignature))
				{
					return false;
				}
				if (hasNamedSignature) {
					if (hasSignature)
					{
						// The plain signature element is detached so the named signature is
						// checked over the document without it, then appended again for its own
						// check.
						document.DocumentElement.RemoveChild(signatureNode);
					}
					if (!namedSignatureVerifier.VerifyNamedSignature(Strings.GetString(58132), document)) {
						store = new ServiceException(9005);
						return false;
					}
					if (hasSignature)
					{
						document.DocumentElement.AppendChild(signatureNode);
					}
				}

				// When both elements are present both must verify; either failure sets error 9005.
				if (hasSignature)
				{
					if (!signatureVerifier.VerifyDocumentSignature(document))
					{
						store = new ServiceException(9005);
						return false;
					}
				}
			}
			// If the date element is absent lastUpdated keeps its value; MinValue there means no
			// expiry.
			XmlHelper.ReadDateTime(document.DocumentElement, Strings.GetString(58174), ref lastUpdated);
			if (IsExpired)
			{
				store = new ServiceException(9020);
				// Dispose sets the disposed flag, so a later Dispose call releases nothing
				// further.
				Dispose();
				return false;
			}
			XmlHelper.ReadString(document.DocumentElement, Strings.GetString(58203), ref lastError);

			String primaryKeyXml = String.Empty;
			String secondaryKeyXml = String.Empty;
			String flagText = String.Empty;
			// Mode defaults to 1 when the element is missing; only the value 2 loads the extra
			// 4096-bit keys.
			Int32 modeValue = 1;

			XmlHelper.ReadString(document.DocumentElement, Strings.GetString(58239), ref primaryKeyXml);
			XmlHelper.ReadString(document.DocumentElement, Strings.GetString(57477), ref secondaryKeyXml);
			XmlHelper.ReadString(document.DocumentElement, Strings.GetString(57491), ref flagText);
			XmlHelper.ReadInt(document.DocumentElement, Strings.GetString(57535), ref modeValue);
			primaryStore = new RsaEncryptor();
			primaryStore.ImportKey(primaryKeyXml);
			secondaryStore = new RsaEncryptor();
			secondaryStore.ImportKey(secondaryKeyXml);

			if (2 == modeValue) {
				mode = ProtectionLevel.GMC;
				String primaryBufferXml = String.Empty;
				String secondaryBufferXml = String.Empty;
				XmlHelper.ReadString(document.DocumentElement, Strings.GetString(57539), ref primaryBufferXml);
				XmlHelper.ReadString(document.DocumentElement, Strings.GetString(57579), ref secondaryBufferXml);
				primaryBuffer = new RsaEncryptor(4096);
				primaryBuffer.ImportKey(primaryBufferXml);
				secondaryBuffer = new RsaEncryptor(4096);
				secondaryBuffer.ImportKey(secondaryBufferXml);
			}

			// A flag element that is present must parse to exactly 0; any other text or number
			// rejects the payload with 9023. An empty or missing flag is accepted.
			if (!String.IsNullOrEmpty(flagText))
			{
				Int32 flagValue = 0;
				if (!Int32.TryParse(flagText, out flagValue) || flagValue != 0)
				{
					store = new ServiceException(9023);
					Dispose();
					return false;
				}
			}
			return true;
		} catch (Exception ex) {
			store = new ServiceException(9001, ex);
			return false;
		}
	}

	[Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.", false)]
	internal void Clear() {
		// Unlike Dispose, this leaves both buffer keys in place and does not mark the object
		// disposed.
		if (!String.IsNullOrEmpty(lastError))
		{
			lastError = String.Empty;
		}
		if (primaryStore != null)
		{
			primaryStore.ClearKey();
			primaryStore = null;
		}
		if (secondaryStore != null)
		{
			secondaryStore.ClearKey();
			secondaryStore = null;
		}
	}

	internal ServiceException LastError {
		get { return store; }
	}

	internal String OwnerName {
		get { return lastError; }
	}

	internal ProtectionLevel Mode {
		get { return mode; }
	}

	internal RsaEncryptor PrimaryStore {
		get { return primaryStore; }
	}

	internal RsaEncryptor SecondaryStore {
		get { return secondaryStore; }
	}

	internal RsaEncryptor PrimaryBuffer {
		get { return primaryBuffer; }
	}

	internal RsaEncryptor SecondaryBuffer {
		get { return secondaryBuffer; }
	}

	public Boolean HasExpiry {
		get
		{
			// This function will return a Boolean value that indicates whether or not the secret key has a defined expiration.
			// A return value of false indicates that the stored secret key does not have a defined expiration (and IsExpired will always return false).
			// A return value of true indicates that the secret key has a defined expiration.
			return lastUpdated != DateTime.MinValue;
		}
	}

	// This function will return a Boolean value that indicates whether or not the secret key has expired.
	// A return value of true indicates that the secret key has expired.
	// A return value of false indicates that the secret key has not expired, or the secret key does not have an expiration (see HasExpiry).
	public Boolean IsExpired {
		get
		{
			if (!HasExpiry)
			{
				return false;
			}

			// Compares against UtcNow, so the stored stamp is taken as UTC; a negative day
			// difference means the expiry has passed.
			return (lastUpdated.Subtract(DateTime.UtcNow).TotalDays < 0);
		}
	}

#region IDisposable implementation.
	protected virtual void Dispose(Boolean disposing) {
		if (!disposed) {
			if (disposing) {
				if (!String.IsNullOrEmpty(lastError))
				{
					lastError = String.Empty;
				}
				if (primaryStore != null)
				{
					primaryStore.Dispose();
					primaryStore = null;
				}
				if (secondaryStore != null)
				{
					secondaryStore.Dispose();
					secondaryStore = null;
				}
				if (primaryBuffer != null)
				{
					primaryBuffer.Dispose();
					primaryBuffer = null;
				}
				if (secondaryBuffer != null)
				{
					secondaryBuffer.Dispose();
					secondaryBuffer = null;
				}
			}
			disposed = true;
		}
	}

	public void Dispose() {
		Dispose(true);
	}
#endregion
}
