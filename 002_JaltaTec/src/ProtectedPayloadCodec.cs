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
