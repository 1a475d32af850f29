using System;
using System.Security.Cryptography.Xml;
using System.Xml;

// Canonical XML (C14N) of a document, used to sign and verify licence documents.
internal class XmlSerializerWrapper : XmlDsigC14NTransform
{
	public XmlSerializerWrapper(bool includeComments) : base(includeComments)
	{
	}

	internal XmlResolver _XmlResolver
	{
		set { Resolver = value; }
	}
}

// An encrypted element as RsaXmlCipher and SymmetricCipherBase write it.
internal class EncryptedData
{
	public string EncryptionMethod;
	public string SourceNode;
	public CipherData CipherData = new CipherData();
}

internal class CipherData
{
	public byte[] CipherValue;
}

/// <summary>
/// Writes an EncryptedData in place of the element it came from, in the form the decrypt side
/// reads (RsaXmlCipher.DecryptXmlElements/DecryptNamedElement, XmlDecryptionProcessor): an element
/// carrying the original name in an attribute, whose first child's first child holds the Base64
/// cipher text.
/// </summary>
internal static class XmlEncryptionHelper
{
	internal static void ReplaceElement(XmlElement element, EncryptedData data, bool content)
	{
		XmlDocument document = element.OwnerDocument;
		// The AES envelope uses its own element and attribute names; RSA blocks use the others.
		bool aes = data.EncryptionMethod == ResourceStrings2.Lookup(100042);
		XmlElement encrypted = document.CreateElement(aes ? ResourceStrings2.Lookup(99917) : ResourceStrings2.Lookup(118245));
		encrypted.SetAttribute(aes ? ResourceStrings2.Lookup(127822) : ResourceStrings2.Lookup(118146), data.SourceNode);
		XmlElement cipherData = document.CreateElement("CipherData");
		XmlElement cipherValue = document.CreateElement("CipherValue");
		cipherValue.InnerText = Convert.ToBase64String(data.CipherData.CipherValue);
		cipherData.AppendChild(cipherValue);
		encrypted.AppendChild(cipherData);
		XmlElement method = document.CreateElement("EncryptionMethod");
		method.SetAttribute("Algorithm", data.EncryptionMethod);
		encrypted.AppendChild(method);
		if (content)
		{
			element.RemoveAll();
			element.AppendChild(encrypted);
		}
		else
		{
			element.ParentNode.ReplaceChild(encrypted, element);
		}
	}
}
