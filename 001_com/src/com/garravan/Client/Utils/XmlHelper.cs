/*
 * Reads typed values from the first node an XPath query matches, and builds documents by adding
 * elements under the root or under a given element. Each reader assigns a fallback (zero, false,
 * an empty string or DateTime.MinValue) when the node is missing or its text does not parse, so
 * callers never get a parse exception. The writers turn numbers into text through XmlConvert and
 * dates into a fixed yyyy-MM-ddTHH:mm:ss form. They then hand off to the string overloads, which
 * create and append the element.
 */
using System;
using System.Xml;

namespace com.garravan.Client.Utils
{
    public static class XmlHelper
    {
        /// <summary>
        /// Parses with int.TryParse under the current culture, so "42" gives 42 while "12.5" or ""
        /// fail and give 0; a missing node also gives 0, so a result of 0 cannot tell absence from
        /// a real zero.
        /// </summary>
        public static void GetNodeValue(XmlNode xml, string xpath, ref int value)
        {
            XmlNode node = xml.SelectSingleNode(xpath);

            if (node == null)
            {
                value = 0;
                return;
            }

            if (!int.TryParse(node.InnerText, out value))
                value = 0;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
        /// whitespace allowed; "1" or "yes" yield false, as does a missing node.
        /// </summary>
        public static void GetNodeValue(XmlNode xml, string xpath, ref bool value)
        {
            XmlNode node = xml.SelectSingleNode(xpath);

            if (node == null)
            {
                value = false;
                return;
            }

            if (!bool.TryParse(node.InnerText, out value))
                value = false;
        }

        public static void GetNodeValue(XmlNode xml, string xpath, ref decimal value)
        {
            XmlNode node = xml.SelectSingleNode(xpath);

            if (node == null)
            {
                value = 0;
                return;
            }

            try
            {
                // XmlConvert reads the XML Schema decimal form regardless of culture: "1.5" gives
                // 1.5, while "1,5" throws and the catch turns it into 0.
                value = XmlConvert.ToDecimal(node.InnerText);
            }
            catch (Exception)
            {
                value = 0;
            }
        }

        public static void GetNodeValue(XmlNode xml, string xpath, ref DateTime value)
        {
            XmlNode node = xml.SelectSingleNode(xpath);

            if (node == null)
            {
                value = DateTime.MinValue;
                return;
            }

            // An ISO 8601 stamp such as 2024-05-01T13:45:00 is parsed with its "T" separator kept;
            // parsing uses the current culture, and any failure yields
            // DateTime.MinValue.
            if (!DateTime.TryParse(node.InnerText, out value))
                value = DateTime.MinValue;
        }

        /// <summary>
        /// Reads the node through the string overload, so the text comes from InnerXml. When
        /// convertToLocalTime is true, a stamp without an offset parses with unspecified kind, and
        /// ToLocalTime treats it as UTC: in a UTC+2 zone, 13:45:00 becomes 15:45:00. A value
        /// written by the DateTime AddNewElement overloads is local time, so it shifts by the local
        /// offset unless false is passed.
        /// </summary>
        public static void GetIso8601DateTimeNodeValue(XmlNode xml, string xpath, ref DateTime value,
                                                       bool convertToLocalTime = true)
        {
            string valueStr = string.Empty;
            XmlHelper.GetNodeValue(xml, xpath, ref valueStr);

            DateTime dateTime = DateTime.MinValue;
            // Parsed the same way as the plain DateTime reader; a missing node gives an empty
            // string, which fails to parse and ends as DateTime.MinValue.
            if (DateTime.TryParse(valueStr, out dateTime))
            {
                value = convertToLocalTime ? dateTime.ToLocalTime() : dateTime;
            }
            else
            {
                value = DateTime.MinValue;
            }
        }

        public static void GetNodeValue(XmlNode xml, string xpath, ref string value)
        {
            XmlNode node = xml.SelectSingleNode(xpath);

            if (node == null)
            {
                value = string.Empty;
                return;
            }

            // InnerXml keeps markup and entity escapes, so "a &amp; b" comes back escaped; use the
            // textOnly overload for plain text.
            value = node.InnerXml;
        }

        public static void GetNodeValue(XmlNode xml, string xpath, ref string value, bool textOnly)
        {
            XmlNode node = xml.SelectSingleNode(xpath);

            if (node == null)
            {
                value = string.Empty;
                return;
            }

            if (textOnly)
            {
                // InnerText strips markup and decodes entities, so "a &amp; b" comes back as "a &
                // b".
                value = node.InnerText;
            }
            else
            {
                value = node.InnerXml;
            }
        }

        /// <summary>
        /// Builds a document holding only a root element and no XML declaration; the root-level
        /// AddNewElement and ImportDocument overloads append to this root.
        /// </summary>
        public static XmlDocument CreateDocument(string documentElementName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlEle = xmlDoc.CreateElement(documentElementName);
            xmlDoc.AppendChild(xmlEle);
            return xmlDoc;
        }

        /// <summary>
        /// Appends to the root, so xml must have a DocumentElement, as one from CreateDocument
        /// does. The InnerText setter escapes the value, so "&lt;b&gt;" is stored as text and not
        /// as a child element.
        /// </summary>
        public static XmlElement AddNewElement(ref XmlDocument xml, string tagName, string value)
        {
            XmlElement ele = xml.CreateElement(tagName);
            ele.InnerText = value;
            xml.DocumentElement.AppendChild(ele);
            return ele;
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, string tagName, int value)
        {
            return XmlHelper.AddNewElement(ref xml, tagName, XmlConvert.ToString(value));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, string tagName, double value)
        {
            // XmlConvert formats regardless of culture, so 1.5 is written as "1.5" and never as
            // "1,5".
            return XmlHelper.AddNewElement(ref xml, tagName, XmlConvert.ToString(value));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, string tagName, decimal value)
        {
            return XmlHelper.AddNewElement(ref xml, tagName, XmlConvert.ToString(value));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, string tagName, DateTime value)
        {
            // Writes local wall-clock time with no offset or fractional seconds, e.g.
            // 2024-05-01T13:45:00; the date readers parse this form back, "T" included.
            return XmlHelper.AddNewElement(ref xml, tagName, value.ToString("yyyy-MM-dd") + "T" +
                                                             value.ToString("HH:mm:ss"));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, ref XmlElement element, string tagName,
                                               string value)
        {
            // xml is used only to create the element; element must belong to that same document,
            // or AppendChild throws.
            XmlElement ele = xml.CreateElement(tagName);
            ele.InnerText = value;
            element.AppendChild(ele);
            return ele;
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, ref XmlElement element, string tagName, int value)
        {
            return XmlHelper.AddNewElement(ref xml, ref element, tagName, XmlConvert.ToString(value));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, ref XmlElement element, string tagName,
                                               decimal value)
        {
            return XmlHelper.AddNewElement(ref xml, ref element, tagName, XmlConvert.ToString(value));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, ref XmlElement element, string tagName,
                                               double value)
        {
            return XmlHelper.AddNewElement(ref xml, ref element, tagName, XmlConvert.ToString(value));
        }

        public static XmlElement AddNewElement(ref XmlDocument xml, ref XmlElement element, string tagName,
                                               DateTime value)
        {
            // Writes the same text form as the root-level DateTime overload.
            return XmlHelper.AddNewElement(ref xml, ref element, tagName, value.ToString("yyyy-MM-dd") + "T" +
                                                                          value.ToString("HH:mm:ss"));
        }

        public static void ImportDocument(ref XmlDocument doc, XmlDocument docToImport)
        {
            // ImportNode makes a deep copy owned by doc and leaves docToImport unchanged; the copy
            // of its root is nested under doc's root.
            doc.DocumentElement.AppendChild(doc.ImportNode(docToImport.DocumentElement, true));
        }

        public static void ImportDocument(ref XmlDocument doc, ref XmlElement element, XmlDocument docToImport)
        {
            // The imported copy is owned by doc, so element must belong to doc for AppendChild to
            // accept it.
            element.AppendChild(doc.ImportNode(docToImport.DocumentElement, true));
        }
    }
}
