/*
 * Checks and reads a license string. TryLoad decrypts Base64 text with AES into an XML document,
 * checks one or both RSA XML signatures in it, and then reads the expiry, the licensee and the key
 * material into fields that the read-only properties expose. Failures return false and store an
 * ErrorInfo in fxl rather than throwing. Dispose empties the licensee and releases the two
 * signature ciphers, and the fxn flag makes later calls do nothing.
 */
using System.Data;
using System.Data.Common;
using System.IO.Pipes;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System;

internal partial class LicenseFile : IDisposable
{
	internal bool TryLoad(string licenseText)
	{
		try
		{
			// When the marker is present, only the text after the last underscore is kept, so
			// "abc_XYZ" becomes "XYZ".
			if (licenseText.Contains(ResourceStrings2.Lookup(156654)))
			{
				licenseText = licenseText.Substring(licenseText.LastIndexOf('_') + 1);
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			using (AesCipher aes = new AesCipher(fxc, fxd))
			{
				xmlDocument.LoadXml(Encoding.UTF8.GetString(aes.DecryptBytes(Convert.FromBase64String(licenseText))));
			}
			// The key arrays are zeroed once decryption is done, so a later call on the same
			// instance decrypts with zeroed arrays.
			Array.Clear(fxc, 0, fxc.Length);
			Array.Clear(fxd, 0, fxd.Length);
			RsaXmlCipher primaryCipher = new RsaXmlCipher();
			RsaXmlCipher secondaryCipher = new RsaXmlCipher();
			primaryCipher.ImportXml(gqm());
			secondaryCipher.ImportXml(gqz());
			bool flag = false;
			bool flag2 = false;
			XmlNode xmlNode = null;
			XmlNode xmlNode2 = null;
			for (int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++)
			{
				if (ResourceStrings2.Lookup(156640) == xmlDocument.DocumentElement.ChildNodes[i].Name)
				{
					xmlNode = xmlDocument.DocumentElement.ChildNodes[i];
					flag = true;
				}
				else if (ResourceStrings2.Lookup(156666) == xmlDocument.DocumentElement.ChildNodes[i].Name)
				{
					xmlNode2 = xmlDocument.DocumentElement.ChildNodes[i];
					flag2 = true;
				}
			}
			// Each flag is set together with its node, so this returns false when neither
			// signature element exists, and it leaves fxl unchanged.
			if ((xmlNode == null && xmlNode2 == null) || (!flag && !flag2))
			{
				secondaryCipher.Dispose();
				secondaryCipher = null;
				primaryCipher.Dispose();
				primaryCipher = null;
				return false;
			}
			if (flag2)
			{
				// The secondary signature is verified with the primary signature element removed.
				// That element is then appended back as the last child before the primary check.
				if (flag)
				{
					xmlDocument.DocumentElement.RemoveChild(xmlNode);
				}
				if (!secondaryCipher.VerifyNamedSignature(ResourceStrings2.Lookup(156666), xmlDocument))
				{
					fxl = new ErrorInfo(9005);
					secondaryCipher.Dispose();
					secondaryCipher = null;
					primaryCipher.Dispose();
					primaryCipher = null;
					return false;
				}
				if (flag)
				{
					xmlDocument.DocumentElement.AppendChild(xmlNode);
				}
			}
			if (flag && !primaryCipher.VerifyXmlSignature(xmlDocument))
			{
				fxl = new ErrorInfo(9005);
				secondaryCipher.Dispose();
				secondaryCipher = null;
				primaryCipher.Dispose();
				primaryCipher = null;
				return false;
			}
			secondaryCipher.Dispose();
			secondaryCipher = null;
			primaryCipher.Dispose();
			primaryCipher = null;
			XmlHelper.ReadDateTime(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156662), ref fxk);
			if (IsExpired)
			{
				fxl = new ErrorInfo(9020);
				Dispose();
				return false;
			}
			XmlHelper.ReadInnerXml(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156597), ref fxj);
			string Default = string.Empty;
			string Default2 = string.Empty;
			string Default3 = string.Empty;
			// The cipher type defaults to 1 when no value is read. Only the lqb type loads the two
			// 4096-bit key ciphers.
			int value = 1;
			XmlHelper.ReadInnerXml(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156497), ref Default);
			XmlHelper.ReadInnerXml(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156519), ref Default2);
			XmlHelper.ReadInnerXml(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156438), ref Default3);
			XmlHelper.ReadInt(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156474), ref value);
			fxf = new RsaXmlCipher();
			fxf.ImportXml(Default);
			fxg = new RsaXmlCipher();
			fxg.ImportXml(Default2);
			if (SamplingRate.lqb == (SamplingRate)value)
			{
				fxm = SamplingRate.lqb;
				string Default4 = string.Empty;
				string Default5 = string.Empty;
				XmlHelper.ReadInnerXml(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156358), ref Default4);
				XmlHelper.ReadInnerXml(xmlDocument.DocumentElement, ResourceStrings2.Lookup(156313), ref Default5);
				fxh = new RsaXmlCipher(4096);
				fxh.ImportXml(Default4);
				fxi = new RsaXmlCipher(4096);
				fxi.ImportXml(Default5);
			}
			// An empty value is accepted. Any other value must parse to 0, so "0" passes, while
			// "1" or "x" records error 9023 and disposes.
			if (string.IsNullOrEmpty(Default3))
			{
				return true;
			}
			int dec = 0;
			if (!int.TryParse(Default3, out dec) || dec != 0)
			{
				fxl = new ErrorInfo(9023);
				Dispose();
				return false;
			}
			return true;
		}
		catch (Exception ex)
		{
			fxl = new ErrorInfo(9001, ex);
			return false;
		}
	}

	/// <summary>
	/// This calls Clear instead of Dispose on the ciphers and does not set fxn, so Dispose can
	/// still run later.
	/// </summary>
	[Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.", false)]
	internal void ClearSensitiveData()
	{
		if (!string.IsNullOrEmpty(fxj))
		{
			fxj = string.Empty;
		}
		if (fxf != null)
		{
			fxf.Clear();
			fxf = null;
		}
		if (fxg != null)
		{
			fxg.Clear();
			fxg = null;
		}
	}

	internal ErrorInfo LastError => fxl;

	internal string LicenseeName
	{
		get
		{
			return fxj;
		}
	}

	internal SamplingRate LicenseType => fxm;

	internal RsaXmlCipher PrimarySignature => fxf;

	internal RsaXmlCipher SecondarySignature => fxg;

	internal RsaXmlCipher PrimaryKey => fxh;

	internal RsaXmlCipher SecondaryKey => fxi;

	public bool HasExpiry
	{
		get
		{
			// DateTime.MinValue in fxk means the license has no expiry, and IsExpired then returns
			// false.
			return fxk != DateTime.MinValue;
		}
	}

	public bool IsExpired
	{
		get
		{
			if (!HasExpiry)
			{
				return false;
			}
			// If fxk is one hour before UtcNow, TotalDays is about -0.04, so the license counts as
			// expired.
			return fxk.Subtract(DateTime.UtcNow).TotalDays < 0.0;
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		// fxn makes repeated calls return at once.
		if (fxn)
		{
			return;
		}
		if (disposing)
		{
			if (!string.IsNullOrEmpty(fxj))
			{
				fxj = string.Empty;
			}
			if (fxf != null)
			{
				fxf.Dispose();
				fxf = null;
			}
			if (fxg != null)
			{
				fxg.Dispose();
				fxg = null;
			}
		}
		fxn = true;
	}

	public void Dispose()
	{
		Dispose(true);
	}
}
