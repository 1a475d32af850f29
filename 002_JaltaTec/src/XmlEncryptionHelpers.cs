using System;
using System.Xml;

/// <summary>
/// An encrypted element: its encryption method, the name of the element it replaces and the
/// cipher text.
/// </summary>
internal class EncryptedNodeInfo
{
    internal string Method;
    internal string ElementName;
    internal readonly CipherValue CipherData = new CipherValue();

    internal class CipherValue
    {
        internal byte[] Value;
    }
}

/// <summary>
/// Writes an EncryptedNodeInfo in the form RsaEncryptor.DecryptElements reads back: the block
/// element (Strings 47749) named by its attribute (Strings 47771), the base64 cipher text as the
/// text of its first grandchild.
/// </summary>
internal static class XmlElementWriter
{
    internal static void Replace(XmlElement element, EncryptedNodeInfo info, bool content)
    {
        XmlDocument document = element.OwnerDocument;
        XmlElement block = document.CreateElement(Strings.GetString(47749));
        block.SetAttribute(Strings.GetString(47771), info.ElementName);
        block.SetAttribute("Method", info.Method);
        XmlElement data = document.CreateElement("CipherData");
        XmlElement value = document.CreateElement("CipherValue");
        value.InnerText = Convert.ToBase64String(info.CipherData.Value);
        data.AppendChild(value);
        block.AppendChild(data);
        if (content)
        {
            element.RemoveAll();
            element.AppendChild(block);
        }
        else
            element.ParentNode.ReplaceChild(block, element);
    }
}
