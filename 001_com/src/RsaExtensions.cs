/*
 * Converts RSA keys between RSAParameters and an XML text form, with each parameter held as Base64
 * in a child element. FromXmlString parses the XML, fills an RSAParameters by matching child
 * element names and imports the result into the given RSA. ToXmlString exports the parameters and
 * formats all eight values into one string, in the layout FromXmlString reads back.
 */
using System;

internal static class RsaExtensions
{
    /// <summary>Initializes an RSA object using the specified
    ///  XML key.</summary>
    /// <param name="keyXml">XML element containing the XML key</param>
    public static void FromXmlString(this System.Security.Cryptography.RSA rsa, string keyXml)
    {
        System.Security.Cryptography.RSAParameters key = new System.Security.Cryptography.RSAParameters();
        System.Xml.XmlDocument keyDoc = new System.Xml.XmlDocument();
        // Clearing the resolver keeps LoadXml from fetching external entities or DTDs that the key
        // text refers to.
        keyDoc.XmlResolver = null;
        keyDoc.LoadXml(keyXml);
        // The root name is matched ignoring case. Child names below are upper-cased and then
        // compared exactly, so each looked-up child name matches only if it is itself upper case.
        if (keyDoc.DocumentElement.Name.Equals(ResourceStrings2.Lookup(105172),
                           StringComparison.OrdinalIgnoreCase))
        {
            // Children with unknown names are skipped, and fields with no matching child stay
            // null. A key with fewer children therefore reaches ImportParameters with those fields
            // unset.
            foreach (System.Xml.XmlNode node in keyDoc.DocumentElement.ChildNodes)
            {
                string nodeName = node.Name.ToUpper();
                if (nodeName == ResourceStrings2.Lookup(105202))
                    key.Modulus = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(106032))
                    key.Exponent = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(105931))
                    key.P = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(98483))
                    key.Q = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(98372))
                    key.DP = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(98393))
                    key.DQ = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(98394))
                    key.InverseQ = Convert.FromBase64String(node.InnerText);
                else if (nodeName == ResourceStrings2.Lookup(98316))
                    key.D = Convert.FromBase64String(node.InnerText);
            }
        }
        else
            throw new Exception(ResourceStrings2.Lookup(98318));
        rsa.ImportParameters(key);
    }

    /// <summary>Converts the key to XML format.</summary>
    /// <param name="rsa">RSA to convert to XML.</param>
    /// <param name="includePrivateParameters">If false omits Private information.</param>
    /// <returns>RSA key encoded in XML format.</returns>
    public static string ToXmlString(this System.Security.Cryptography.RSA rsa, bool includePrivateParameters)
    {
        // With includePrivateParameters false the private fields come back null. The ?? below
        // turns each into an empty array, so its slot gets an empty Base64 string instead of a
        // null argument, which Convert.ToBase64String would reject.
        System.Security.Cryptography.RSAParameters rsaParameters = rsa.ExportParameters(includePrivateParameters);
        return string.Format(ResourceStrings2.Lookup(100342),
        Convert.ToBase64String(rsaParameters.Modulus),
        Convert.ToBase64String(rsaParameters.Exponent),
        Convert.ToBase64String(rsaParameters.P ?? new byte[0]),
        Convert.ToBase64String(rsaParameters.Q ?? new byte[0]),
        Convert.ToBase64String(rsaParameters.DP ?? new byte[0]),
        Convert.ToBase64String(rsaParameters.DQ ?? new byte[0]),
        Convert.ToBase64String(rsaParameters.InverseQ ?? new byte[0]),
        Convert.ToBase64String(rsaParameters.D ?? new byte[0])
        ); // return string.Format
    }
}
