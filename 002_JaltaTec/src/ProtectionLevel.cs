/// <summary>
/// The protection level of the key material: 1 plain RSA keys, 2 with the extra 4096-bit keys (GMC).
/// </summary>
internal enum ProtectionLevel
{
    Standard = 1,
    GMC = 2,
    Encoded,
    Restricted,
    Subscription,
}
