using System;
using System.Xml;

internal static class XmlHelper
{
	// ===============================================================================
	// XML parsing and formatting methods for the class library.
	// ===============================================================================

	// ******************************************************************************
	// --- BEGIN XML PARSING CODE ---
	// ******************************************************************************
	#region region_XML_Parsing

	// *****************************************************
	// method for parsing date values stored in XmlElements
	// *****************************************************
	public static void ReadLocalDate(XmlNode p_xNode, string p_strChildNodeName,
						  ref DateTime p_DateTime, bool p_UseLocalTime = true)
	{
		string _strDate = String.Empty;

		// Fetch the Xml element value as a string
		ReadString(p_xNode, p_strChildNodeName, ref _strDate);

		DateTime _Result = DateTime.MinValue;

		// The marker is removed before parsing; a missing child gives an empty string, which fails
		// and yields MinValue.
		if (DateTime.TryParse(_strDate.Replace(Strings.GetString(52925), String.Empty), out _Result))
		{
			// ToLocalTime treats an Unspecified kind as UTC, so the result may shift by the local
			// offset.
			p_DateTime = p_UseLocalTime
				? _Result.ToLocalTime()
				: _Result;
		}
		else
		{
			p_DateTime = DateTime.MinValue;
		}
	}

	// **************************************************
	// method for parsing INT values stored in XmlElements
	// **************************************************
	public static void ReadInt(XmlNode p_xNode, string p_strChildNodeName,
						  ref int p_Value)
	{
		// p_strChildNodeName is an XPath expression; only the first match is read.
		XmlNode _Child = p_xNode.SelectSingleNode(p_strChildNodeName);

		if (_Child == null)
		{
			p_Value = 0;
		}
		else
		{
			// TryParse uses the current culture, while the writers use XmlConvert; the two can
			// disagree for culture-formatted values.
			if (!Int32.TryParse(_Child.InnerText, out p_Value))
			{
				p_Value = 0;
			}
		}
	}

	public static void ReadBool(XmlNode p_xNode, string p_strChildNodeName,
						  ref bool p_Value)
	{
		XmlNode _Child = p_xNode.SelectSingleNode(p_strChildNodeName);

		if (_Child == null)
		{
			p_Value = false;
		}
		else
		{
			// Only "true" and "false" (any case) parse; "1" or "0" become false.
			if (!Boolean.TryParse(_Child.InnerText, out p_Value))
			{
				p_Value = false;
			}
		}
	}

	// **************************************************
	// method for parsing DECIMAL values stored in XmlElements
	// **************************************************
	public static void ReadDecimal(XmlNode p_xNode, string p_strChildNodeName,
						  ref decimal p_Value)
	{
		XmlNode _Child = p_xNode.SelectSingleNode(p_strChildNodeName);

		if (_Child == null)
		{
			p_Value = 0M;
		}
		else
		{
			try
			{
				// XmlConvert uses invariant XML format, so culture-formatted decimals such as
				// "1,5" fail and become zero.
				p_Value = XmlConvert.ToDecimal(_Child.InnerText);
			}
			catch (Exception)
			{
				p_Value = 0M;
			}
		}
	}

	// ************************************************
	// method for parsing DATE values stored in XmlElements
	// ************************************************
	public static void ReadDateTime(XmlNode p_xNode, string p_strChildNodeName,
						  ref DateTime p_Value)
	{
		XmlNode _Child = p_xNode.SelectSingleNode(p_strChildNodeName);

		if (_Child == null)
		{
			p_Value = DateTime.MinValue;
		}
		else
		{
			if (!DateTime.TryParse(_Child.InnerText.Replace(Strings.GetString(52927), String.Empty), out p_Value))
			{
				p_Value = DateTime.MinValue;
			}
		}
	}


	// ************************************************
	// method for parsing STRING values stored in XmlElements
	// ************************************************
	/// <summary>
	/// This method takes any node and child node name and
	/// sets value to it's inner XML content.
	/// </summary>
	/// <param name="p_xNode">The node to search.</param>
	/// <param name="p_strChildNodeName">The child node name to search for.</param>
	/// <param name="p_strValue">Receives the inner XML of the child node.</param>
	public static void ReadString(XmlNode p_xNode, string p_strChildNodeName,
						  ref string p_strValue)
	{
		XmlNode _strChild = p_xNode.SelectSingleNode(p_strChildNodeName);

		if (_strChild == null)
		{
			p_strValue = String.Empty;
		}
		else
		{
			// InnerXml keeps markup and entities, so escaped characters come back still encoded.
			p_strValue = _strChild.InnerXml;
		}
	}

	public static void ReadText(XmlNode p_xNode, string p_strChildNodeName,
						  ref string p_strValue, bool p_ReturnText)
	{
		XmlNode _strChild = p_xNode.SelectSingleNode(p_strChildNodeName);

		if (_strChild == null)
		{
			p_strValue = String.Empty;
		}
		else
		{
			if (p_ReturnText)
			{
				p_strValue = _strChild.InnerText;
			}
			else
			{
				p_strValue = _strChild.InnerXml;
			}
		}
	}
   
	#endregion

	#region region_XML_Generate

	// *****************************
	// --- XML GENERATE CODE ---
	// *****************************
	//NOTE: The Xml element InnerText property always encodes special Xml characters.

	// ****************
	// generate a document
	// ****************
	public static XmlDocument CreateDocument(string p_strRootElementName)
	{
		// Make the document and allocate the root element \/
		XmlDocument _Doc = new XmlDocument();
		// Throws XmlException when the name is not a valid XML name.
		XmlElement _RootElem = _Doc.CreateElement(p_strRootElementName);
		_Doc.AppendChild(_RootElem);
		return _Doc;
	}

	// *************************************
	// generate an element with child values
	// *************************************
	public static XmlElement AddElement(ref  XmlDocument p_Doc, string p_strWhat,
								string p_strValue)
	{
		// Make element with object's Xml identifier
		// Append to the root and return for children \/
		XmlElement newElem = p_Doc.CreateElement(p_strWhat);
		newElem.InnerText = p_strValue;
		// Elements are always appended under the root, never under the last element added.
		p_Doc.DocumentElement.AppendChild(newElem);
		return newElem;
	}

	// *********************************
	// overloaded methods for this class
	// *********************************
	public static XmlElement AddIntElement(ref  XmlDocument p_Doc, string p_strWhat,
								int p_iValue)
	{
		return AddElement(ref p_Doc, p_strWhat, XmlConvert.ToString(p_iValue));
	}

	public static XmlElement AddDoubleElement(ref  XmlDocument p_Doc, string p_strWhat,
								double p_dValue)
	{
		return AddElement(ref p_Doc, p_strWhat, XmlConvert.ToString(p_dValue));
	}

	public static XmlElement AddDecimalElement(ref  XmlDocument p_Doc, string p_strWhat,
								decimal p_dValue)
	{
		return AddElement(ref p_Doc, p_strWhat, XmlConvert.ToString(p_dValue));
	}

	public static XmlElement AddDateElement(ref  XmlDocument p_Doc, string p_strWhat,
								DateTime p_dtValue)
	{
		// The date is formatted as given, without converting to UTC first.
		return AddElement(ref p_Doc, p_strWhat, p_dtValue.ToString(Strings.GetString(52921)) + Strings.GetString(52923));
	}

	// **********************************
	// generate an element with children
	// **********************************
	public static XmlElement AddChildElement(ref  XmlDocument p_Doc, ref  XmlElement p_Element,
								string p_Label, string p_Value)
	{
		// Create the child node and append it to the parent element \/
		XmlElement _Child = p_Doc.CreateElement(p_Label);
		_Child.InnerText = p_Value;
		p_Element.AppendChild(_Child);

		return _Child;
	}

	// *********************************
	// overloaded methods for this class
	// *********************************
	public static XmlElement AddIntChild(ref  XmlDocument p_Doc, ref  XmlElement p_Element,
								string p_Label, int p_Value)
	{
		return AddChildElement(ref p_Doc, ref p_Element, p_Label, XmlConvert.ToString(p_Value));
	}

	public static XmlElement AddDecimalChild(ref  XmlDocument p_Doc, ref  XmlElement p_Element,
								string p_Label, decimal p_Value)
	{
		return AddChildElement(ref p_Doc, ref p_Element, p_Label, XmlConvert.ToString(p_Value));
	}

	public static XmlElement AddDoubleChild(ref  XmlDocument p_Doc, ref  XmlElement p_Element,
								string p_Label, double p_dValue)
	{
		return AddChildElement(ref p_Doc, ref p_Element, p_Label, XmlConvert.ToString(p_dValue));
	}

	public static XmlElement AddDateChild(ref  XmlDocument p_Doc, ref  XmlElement p_Element,
								string p_Label, DateTime p_Value)
	{
		return AddChildElement(ref p_Doc, ref p_Element, p_Label, p_Value.ToString(Strings.GetString(52917)) + Strings.GetString(52938));
	}

	// **************************************
	// generate a childnode into another node
	// **************************************
	public static void MergeDocument(ref  XmlDocument p_Doc, XmlDocument p_Child)
	{
		// ImportNode with true copies the whole child tree; the source document is left unchanged.
		p_Doc.DocumentElement.AppendChild(
			p_Doc.ImportNode(p_Child.DocumentElement, true));
	}

	// ******************************************************************
	// generate a new childnode to an existing element of another document
	// ******************************************************************
	public static void AppendDocumentTo(ref XmlDocument p_Docs, ref XmlElement p_Element,
						  XmlDocument p_Child)
	{
		// p_Element must belong to p_Docs, or AppendChild throws.
		p_Element.AppendChild(
			p_Docs.ImportNode(p_Child.DocumentElement, true));
	}
	#endregion
}
