/// <summary>
/// The protection level of the key material: 1 plain RSA keys, 2 with the extra 4096-bit keys (GMC);
/// Encoded, Restricted and Subscription are the names its users give the second (001 names it SamplingRate.High).
/// </summary>
internal enum ProtectionLevel
{
    Standard = 1,
    GMC = 2,
    Encoded = 2,
    Restricted = 2,
    Subscription = 2,
}
