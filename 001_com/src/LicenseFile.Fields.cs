using System;

// The other half of LicenseFile: its fields, constructor and key material (twin: 002 ProtectedPayloadCodec.cs/.KeyMaterial.cs).
internal partial class LicenseFile
{
	private byte[] fxc;
	private byte[] fxd;
	private RsaXmlCipher fxf;
	private RsaXmlCipher fxg;
	private RsaXmlCipher fxh;
	private RsaXmlCipher fxi;
	private string fxj;
	private DateTime fxk;
	private ErrorInfo fxl;
	private SamplingRate fxm;
	private bool fxn;

	internal LicenseFile()
	{
		// Both buffers start all zero and at fixed sizes, 16 bytes for the IV and 32 for the key,
		// filled in later.
		fxc = new byte[16];
		fxd = new byte[32];
		fxj = string.Empty;
		// DateTime.MinValue marks that no expiry has been read.
		fxk = DateTime.MinValue;
		fxl = new ErrorInfo(0);
		fxm = SamplingRate.Slow;
	}

	internal void initialize(string material)
	{
		// Only the text after the last underscore is decoded, so any prefix must end with '_'.
		if (material.Contains(ResourceStrings2.Lookup(156654)))
			material = material.Substring(material.LastIndexOf('_') + 1);
		byte[] data = Convert.FromBase64String(material);
		// Needs at least 48 decoded bytes: bytes 32 to 47 become the IV.
		Array.Copy(data, 32, fxc, 0, 16);
		Array.Copy(data, fxd, 32);
	}

	internal SamplingRate Mode => fxm;

	internal SamplingRate lpj => fxm;

	// The vendor's public signature keys were embedded in the product and have no source here.
	// No key is made up: ImportXml of an empty text throws, TryLoad reports 9001, and every
	// licence is refused.
	private static string gqm()
	{
		return string.Empty;
	}

	private static string gqz()
	{
		return string.Empty;
	}
}
