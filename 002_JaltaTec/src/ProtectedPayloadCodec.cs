#pragma warning disable 109
using System;
internal partial class ProtectedPayloadCodec : IDisposable
{
    private byte[] iv;
    private byte[] key;
    private bool legacyKeyStore;
    private string lastError;
    private DateTime lastUpdated;
    private ServiceException store;
    private ProtectionLevel mode;
    private RsaEncryptor primaryStore;
    private RsaEncryptor secondaryStore;
    private RsaEncryptor primaryBuffer;
    private RsaEncryptor secondaryBuffer;
    private bool disposed;

    // The vendor's public keys that verify the two payload signatures are not part of the
    // sources, so both are empty and every TryLoad fails (9001).
    private static string cha() => String.Empty;
    private static string chn() => String.Empty;
    internal ProtectedPayloadCodec()
    {
        // Both buffers start all zero and at fixed sizes, 16 bytes for the IV and 32 for the key,
        // filled in later.
        this.iv = new byte[16];
        this.key = new byte[32];
        this.legacyKeyStore = true;
        this.lastError = String.Empty;
        // DateTime.MinValue marks that no update has happened yet.
        this.lastUpdated = DateTime.MinValue;
        this.store = new ServiceException(0);
        this.mode = ProtectionLevel.Standard;
    }
}
