/*
 * Converts RSA key parameters to and from an XML string. ImportFromXml parses the string with
 * external resolution disabled and requires a specific root name, compared case-insensitively, or
 * it throws. It maps each recognised child to a field of RSAParameters by its upper-cased name,
 * base64-decodes it and loads the result into the key. ExportToXml fills a fixed format string
 * with base64 values and writes empty text for private parts the export leaves null.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

internal static class RsaXmlExtensions {
    /// <summary>
    /// Imports the key parameters from an XML string.
    /// </summary>
    public static void ImportFromXml(this RSA key, string xmlString) {
        var rsaParams = new RSAParameters();
        var xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(xmlString);
        if (xmlDoc.DocumentElement.Name.Equals(Strings.GetString(47824), StringComparison.OrdinalIgnoreCase)) {
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes) {
                // ToUpper uses the current culture and makes child-name matching case-insensitive;
                // children with other names are ignored.
                string name = node.Name.ToUpper();
                if (name == Strings.GetString(47846)) rsaParams.Modulus = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47863)) rsaParams.Exponent = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47621)) rsaParams.P = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47619)) rsaParams.Q = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47639)) rsaParams.DP = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47659)) rsaParams.DQ = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47652)) rsaParams.InverseQ = Convert.FromBase64String(node.InnerText);
                else if (name == Strings.GetString(47679)) rsaParams.D = Convert.FromBase64String(node.InnerText);
            }
        } else throw new Exception(Strings.GetString(47673));
        // Fields with no matching child stay null, so XML holding only the modulus and exponent
        // imports as a public-only key.
        key.ImportParameters(rsaParams);
    }

    /// <summary>
    /// Exports the key parameters in an XML-readable format.
    /// </summary>
    public static string ExportToXml(this RSA key, bool includePrivateParameters) {
        // With includePrivateParameters false, ExportParameters returns only the modulus and
        // exponent; the null private fields become empty strings through ToBase64OrEmpty.
        RSAParameters parameters = key.ExportParameters(includePrivateParameters);
        return string.Format(Strings.GetString(47696),
          Convert.ToBase64String(parameters.Modulus), Convert.ToBase64String(parameters.Exponent),
          ToBase64OrEmpty(parameters.P), ToBase64OrEmpty(parameters.Q),
          ToBase64OrEmpty(parameters.DP), ToBase64OrEmpty(parameters.DQ),
          ToBase64OrEmpty(parameters.InverseQ), ToBase64OrEmpty(parameters.D));
    }

    private static string ToBase64OrEmpty(byte[] data) {
        return data == null ? string.Empty : Convert.ToBase64String(data);
    }
}
