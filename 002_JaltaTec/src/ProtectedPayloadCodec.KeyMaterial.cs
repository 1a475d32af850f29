/*
 * Initialises the codec's state and fills its 32-byte key and 16-byte IV buffers from one Base64
 * blob.
 */
using System;

#pragma warning disable 1591

partial class ProtectedPayloadCodec : IDisposable
{
    [Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the parameterless AuthorEncryptionEnvelope constructor.")]
    internal ProtectedPayloadCodec(bool useLegacyKeyStore)
    {
        iv = new byte[16];
        key = new byte[32];
        legacyKeyStore = true;
        lastError = string.Empty;
        lastUpdated = DateTime.MinValue;
        store = new ServiceException(0);
        mode = ProtectionLevel.Standard;
        legacyKeyStore = useLegacyKeyStore;
    }

    internal void LoadKeyMaterial(string material)
    {
        // When the marker string appears, only the text after the last underscore is decoded.
        if (material.Contains(Strings.GetString(58277)))
            material = material.Substring(material.LastIndexOf('_') + 1);
        var data = Convert.FromBase64String(material);
        // The blob needs at least 48 bytes: key from bytes 0–31, IV from 32–47; shorter input
        // makes Array.Copy throw.
        Array.Copy(data, 32, iv, 0, 16);
        Array.Copy(data, key, 32);
    }
}
