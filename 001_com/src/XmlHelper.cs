/*
 * Reads typed values from the single node an XPath selects under a parent and writes values as new
 * elements. Each reader falls back to a default (0, false, an empty string or DateTime.MinValue)
 * when the node is missing or its text will not parse. Results come back through ref parameters,
 * so a caller can pass a field directly. The Append methods add to the document root or to a given
 * parent, and return the new element.
 */
using System;
using System.Xml;

internal static class XmlHelper
{ 

	/// <summary>
	/// This reads InnerXml, not InnerText, so a node holding child markup fails to parse. A missing
	/// node gives an empty string, which also fails, and the result is then MinValue.
	/// </summary>
	public static void ReadLocalDateTime(XmlNode parent, string xpath, ref DateTime value, bool bConvertToLocal = true)
	{
		var sXml = string.Empty;
		ReadInnerXml(parent, xpath, ref sXml);
		var dt = DateTime.MinValue;
		if (DateTime.TryParse(sXml.Replace(ResourceStrings2.Lookup(110334), string.Empty), out dt))
		{
			if (bConvertToLocal)
			{
				value = dt.ToLocalTime();
			}
			else
			{
				value = dt;
			}
			return;
		}
		value = DateTime.MinValue;
	}

	/// <summary>
	/// A missing node and text such as "12a" or a number beyond int range all give 0, so a caller
	/// cannot tell them from a stored 0.
	/// </summary>
	public static void ReadInt(XmlNode parent, string xpath, ref int value)
	{
		var node = parent.SelectSingleNode(xpath);
		if (node == null)
		{
			value = 0;
			return;
		}
		if (!int.TryParse(node.InnerText, out value))
		{
			value = 0;
		}
	}

	/// <summary>
	/// bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "yes"; anything
	/// else gives false.
	/// </summary>
	public static void ReadBool(XmlNode parent, string xpath, ref bool value)
	{
		var node = parent.SelectSingleNode(xpath);
		if (node == null)
		{
			value = false;
			return;
		}
		if (!bool.TryParse(node.InnerText, out value))
		{
			value = false;
		}
	}

	/// <summary>
	/// XmlConvert reads the invariant XML number form, so "1.5" parses under any culture, while
	/// "1,5" throws and gives 0.
	/// </summary>
	public static void ReadDecimal(XmlNode parent, string xpath, ref decimal value)
	{
		var node = parent.SelectSingleNode(xpath);
		if (node == null)
		{
			value = 0.0M;
			return;
		}
		try
		{
			value = XmlConvert.ToDecimal(node.InnerText);
		}
		catch (Exception)
		{
			value = 0.0M;
		}
	}

	/// <summary>
	/// The result is not converted to local time. DocumentStore.Load treats the MinValue default as
	/// a missing issue date.
	/// </summary>
	public static void ReadDateTime(XmlNode parent, string xpath, ref DateTime value)
	{
		var node = parent.SelectSingleNode(xpath);
		if (node == null)
		{
			value = DateTime.MinValue;
			return;
		}
		if (!DateTime.TryParse(node.InnerText.Replace(ResourceStrings2.Lookup(110045), string.Empty), out value))
		{
			value = DateTime.MinValue;
		}
	}

	public static void ReadInnerXml(XmlNode parent, string xpath, ref string value)
	{
		var node = parent.SelectSingleNode(xpath);
		if (node == null)
		{
			value = string.Empty;
			return;
		}
		value = node.InnerXml;
	}

	public static void ReadText(XmlNode parent, string xpath, ref string value, bool bInner)
	{
		var node = parent.SelectSingleNode(xpath);
		if (node == null)
		{
			value = string.Empty;
			return;
		}
		if (bInner)
		{
			value = node.InnerText;
			return;
		}
		value = node.InnerXml;
	}

	public static XmlDocument CreateDocument(string rootName)
	{
		var xml = new XmlDocument();
		var node = xml.CreateElement(rootName);
		xml.AppendChild(node);
		return xml;
	}

	/// <summary>
	/// The element goes under DocumentElement, so the document must already have a root, such as
	/// one made by CreateDocument. The ref parameter is never reassigned.
	/// </summary>
	public static XmlElement AppendElement(ref XmlDocument document, string name, string text)
	{
		var xmlElement = document.CreateElement(name);
		xmlElement.InnerText = text;
		document.DocumentElement.AppendChild(xmlElement);
		return xmlElement;
	}

	public static XmlElement AppendIntElement(ref XmlDocument document, string name, int value)
	{
		return AppendElement(ref document, name, XmlConvert.ToString(value));
	}

	public static XmlElement AppendDoubleElement(ref XmlDocument document, string name, double value)
	{
		return AppendElement(ref document, name, XmlConvert.ToString(value));
	}

	public static XmlElement AppendDecimalElement(ref XmlDocument document, string name, decimal value)
	{
		return AppendElement(ref document, name, XmlConvert.ToString(value));
	}

	/// <summary>
	/// The value is formatted as it is, with no UTC conversion, and then a looked-up string is
	/// appended.
	/// </summary>
	public static XmlElement AppendDateTimeElement(ref XmlDocument document, string name, DateTime value)
	{
		return AppendElement(ref document, name, value.ToString(ResourceStrings2.Lookup(106791)) + ResourceStrings2.Lookup(106636));
	}

	public static XmlElement AppendChildElement(ref XmlDocument document, ref XmlElement parent, string name, string text)
	{
		var xmlElement = document.CreateElement(name);
		xmlElement.InnerText = text;
		parent.AppendChild(xmlElement);
		return xmlElement;
	}

	public static XmlElement AppendChildIntElement(ref XmlDocument document, ref XmlElement parent, string name, int value)
	{
		return AppendChildElement(ref document, ref parent, name, XmlConvert.ToString(value));
	}

	public static XmlElement AppendChildDecimalElement(ref XmlDocument document, ref XmlElement parent, string name, decimal value)
	{
		return AppendChildElement(ref document, ref parent, name, XmlConvert.ToString(value));
	}

	public static XmlElement AppendChildDoubleElement(ref XmlDocument document, ref XmlElement parent, string name, double value)
	{
		return AppendChildElement(ref document, ref parent, name, XmlConvert.ToString(value));
	}

	public static XmlElement AppendChildDateTimeElement(ref XmlDocument document, ref XmlElement parent, string name, DateTime value)
	{
		return AppendChildElement(ref document, ref parent, name, value.ToString(ResourceStrings2.Lookup(106638)) + ResourceStrings2.Lookup(106645));
	}

	/// <summary>
	/// ImportNode deep-copies the source root into this document's ownership, because a node from
	/// another document cannot be appended directly. The source document is left unchanged.
	/// </summary>
	public static void AppendDocument(ref XmlDocument document, XmlDocument source)
	{
		var newChild = document.ImportNode(source.DocumentElement, true);
		document.DocumentElement.AppendChild(newChild);
	}

	public static void AppendDocumentToElement(ref XmlDocument document, ref XmlElement parent, XmlDocument source)
	{
		var newChild = document.ImportNode(source.DocumentElement, true);
		parent.AppendChild(newChild);
	}
}
