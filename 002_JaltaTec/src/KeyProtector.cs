using System;
using System.Security;
using System.Security.Cryptography;
using System.Net.NetworkInformation;


/// <summary>
/// Holds protected key material, either through the data protection
/// codec or through values supplied directly by the caller.
/// </summary>
internal class KeyProtector : System.IDisposable
{
	// ******************************************************************
	// All variables and properties are intended for internal use only
	// and are subject to change in future releases.
	// ******************************************************************

	// object references
	private RsaEncryptor keyBlob;
	/// <summary>
	/// ivBlob is set only by the key-data constructor; the aux fields are never assigned, so their
	/// getters return null when no codec exists.
	/// </summary>
	private RsaEncryptor ivBlob;
	private RsaEncryptor keyAuxBlob;
	private RsaEncryptor ivAuxBlob;

	// special package objects
	private ProtectedPayloadCodec codec; // package for data protection library

	// authentication properties
	private bool disposed = false;  // used for IDisposable
	private string keyName = string.Empty;
	private ServiceException lastError = new ServiceException(0);

	// *****************************************************************



	// ***********************
	// constructors
	// ***********************

	/// <summary>
	/// Create a new instance of the AuthorEncryptionKey class.
	/// </summary>
	/// <param name="authString">The authorization string.</param>
	/// <param name="authCode">The authorization code that can be verified.</param>
	public KeyProtector(string authString, string authCode)
	{
		// Verification failures are recorded in LastError rather than thrown, so callers must
		// check LastError after construction.
		Initialize(authString, authCode);
	}

	/// <summary>
	/// Create a new instance of the AuthorEncryptionKey class.
	/// </summary>
	/// <param name="authString">The authorization string.</param>
	/// <param name="authCode">The authorization code that can be verified.</param>
	/// <param name="useJavaKeyStore">Not used.</param>
	[Obsolete(
		"Specifying the KeyStore has no effect as the .NET data protection system " +
		"employs a discovery mechanism by default to determine where cryptographic " +
		"keys should be persisted. Use the AuthorEncryptionKey constructor that " +
		"does not specify the KeyStore.")]
	public KeyProtector(string authString, string authCode, bool useJavaKeyStore)
	{
		Initialize(authString, authCode);
	}

	/// <summary>
	/// Initialize an instance of the class that only contains
	/// the supplied key data.
	/// </summary>
	internal KeyProtector(string authString, RsaEncryptor strPass, RsaEncryptor strSalt)
	{
		// This path creates no codec, so every property getter falls back to the fields set here.
		keyName = authString;
		keyBlob = strPass;
		ivBlob = strSalt;
	}

	/// <summary>
	/// Loads the key material and verifies the authorization code.
	/// </summary>
	/// <param name="authString">The authorization string.</param>
	/// <param name="authCode">The authorization code that can be verified.</param>
	private void Initialize(string authString, string authCode)
	{
		codec = new ProtectedPayloadCodec();
		codec.LoadKeyMaterial(authString);

		// On a failed check the codec is still kept, so the key getters keep reading from it even
		// though LastError is set.
		if (!codec.TryLoad(authCode))
		{
			lastError = codec.LastError;
			return;
		}

		// Key material that carries an expiry is reported as error 9019 even when the check
		// passed.
		if (codec.HasExpiry)
		{
			lastError = new ServiceException(9019);
		}
	}
	// ***************************
	// --- END INIT CODE  ---
	// ***************************



	// ***************************
	// key data
	// ***************************
	/// <summary>
	/// Gets the primary key data.
	/// </summary>
	internal RsaEncryptor KeyBlob
	{
		// The codec, when present, always takes precedence over the fields, even after a failed
		// check.
		get
		{
			if (codec == null)
			{
				return keyBlob;
			}

			return codec.PrimaryStore;
		}
	}

	/// <summary>
	/// Gets the secondary key data.
	/// </summary>
	internal RsaEncryptor IvBlob
	{
		get
		{
			if (codec == null)
			{
				return ivBlob;
			}

			return codec.SecondaryStore;
		}
	}

	/// <summary>
	/// Gets the auxiliary primary key data.
	/// </summary>
	internal RsaEncryptor KeyAuxBlob
	{
		get
		{
			if (codec == null)
			{
				return keyAuxBlob;
			}

			return codec.PrimaryBuffer;
		}
	}

	/// <summary>
	/// Gets the auxiliary secondary key data.
	/// </summary>
	internal RsaEncryptor IvAuxBlob
	{
		get
		{
			if (codec == null)
			{
				return ivAuxBlob;
			}

			return codec.SecondaryBuffer;
		}
	}

	/// <summary>
	/// Gets the data protection codec in use.
	/// </summary>
	internal ProtectedPayloadCodec Settings
	{
		get { return codec; }
	}

	/// <summary>
	/// Name of authorization string.
	/// </summary>
	public string KeyName
	{
		get
		{
			if (codec == null)
			{
				return keyName;
			}

			return codec.OwnerName;
		}
	}

	/// <summary>
	/// Gets the last error that has taken place.
	/// </summary>
	public ServiceException LastError
	{
		get { return lastError; }
	}

	/// <summary>
	/// Indicates whether the key material carries an expiry.
	/// The default is false.
	/// </summary>
	public bool IsProtected
	{
		get
		{
			if (codec == null)
			{
				return false;
			}

			return codec.HasExpiry;
		}
	}

	/// <summary>
	/// Indicates whether the key material has expired.
	/// The default is false.
	/// </summary>
	public bool IsReadOnly
	{
		get
		{
			if (codec == null)
			{
				return false;
			}

			return codec.IsExpired;
		}
	}

	/// <summary>
	/// Indicates the protection level that should be used for
	/// this object instance.
	/// </summary>
	internal ProtectionLevel Level
	{
		// Unlike the other properties this has no null check, so it throws once the codec has been
		// cleared or disposed, or on the key-data constructor.
		get { return codec.Mode; }
	}
	// ***************************
	// --- END PROPERTIES ----
	// ***************************



	// ***************************
	// methods
	// ***************************
	/// <summary>
	/// Clears the key data held by this instance.
	/// </summary>
    [Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.")]
	public void Clear()
	{
		// Order matters: the codec is cleared before the fields so the getters cannot return its
		// data afterwards.
		if (codec != null)
		{
			codec.Clear();
			codec = null;
		}

		if (!string.IsNullOrEmpty(keyName))
		{
			keyName = "";
		}

		if (keyBlob != null)
		{
			keyBlob.ClearKey();
			keyBlob = null;
		}

		if (ivBlob != null)
		{
			ivBlob.ClearKey();
			ivBlob = null;
		}
	}
	// *****************************
	// --- END METHODS  ---
	// *****************************

	// *****************************
	// IDisposable implementation
	// *****************************
	/// <summary>
	/// Dispose of all memory.
	/// </summary>
	/// <param name="disposing">Indicates that objects should be released.</param>
	protected virtual void Dispose(bool disposing)
	{
		// The disposed flag makes repeated Dispose calls a no-op.
		if (!disposed)
		{
			if (disposing)
			{
				if (codec != null)
				{
					codec.Dispose();
					codec = null;
				}

				if (!string.IsNullOrEmpty(keyName))
				{
					keyName = string.Empty;
				}

				if (keyBlob != null)
				{
					keyBlob.Dispose();
					keyBlob = null;
				}

				if (ivBlob != null)
				{
					ivBlob.Dispose();
					ivBlob = null;
				}
			}

			disposed = true;
		}
	}

	/// <summary>
	/// Public call for object destruction.
	/// </summary>
	public void Dispose()
	{
		// No finalizer exists, so key data is released only when Dispose is called explicitly.
		Dispose(true);  // call the protected override method
	}
	// *****************************
	// --- END IDisposable ---
	// *****************************
}
