using System.Xml;

/// <summary>
/// A request that builds its XML and reads the reply node.
/// </summary>
internal interface RequestBase
{
    string GetRawXml();
    bool ProcessXml(ref XmlNode node);
}
