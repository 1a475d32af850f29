using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;

/// <summary>
/// Canonical XML (C14N) writer used by RsaEncryptor to serialize a document before signing it.
/// </summary>
internal class XmlSerializer : XmlDsigC14NTransform
{
    internal XmlSerializer(bool includeComments) : base(includeComments)
    {
    }

    internal void WriteDocument(XmlDocument document)
    {
        LoadInput(document);
    }

    internal Stream GetStream()
    {
        return (Stream)GetOutput();
    }
}
