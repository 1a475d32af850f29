/*
 * Converts RSA keys to and from the RSAKeyValue XML layout, in which each key component is a child
 * element holding Base64 text. FromXmlString parses such a document into RSAParameters and imports
 * them into the given RSA instance. ToXmlString exports the instance's parameters and writes them
 * under the same element names that FromXmlString reads, so the output of one can be passed back
 * to the other.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

namespace com.garravan.Client.Encryption
{
    public static class RSAExtensions
    {
        /// <summary>
        /// Imports the XML string.
        /// </summary>
        /// <param name="rsa">The rsa.</param>
        /// <param name="xmlString">The XML string.</param>
        public static void FromXmlString(this RSA rsa, string xmlString)
        {
            RSAParameters rsaParams = new RSAParameters();

            XmlDocument doc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities that the key
            // text refers to, so loading works on the string alone.
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);
            // The root name is compared ignoring case, so <rsakeyvalue> is accepted. Any other
            // root throws before ImportParameters is reached.
            if (doc.DocumentElement.Name.Equals("RSAKeyValue", StringComparison.OrdinalIgnoreCase))
            {
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Upper-casing the child name makes the match case-insensitive, so <modulus>
                    // and <Modulus> both fill Modulus. Child names outside the eight cases are
                    // skipped, and a later duplicate element overwrites an earlier one. Components
                    // with no element stay null, so a public key needs only Modulus and Exponent.
                    string sw = node.Name.ToUpper();
                    switch (sw)
                    {
                        case "MODULUS":
                            // Each value must be valid Base64; otherwise Convert.FromBase64String
                            // throws a FormatException out of this method.
                            rsaParams.Modulus = Convert.FromBase64String(node.InnerText);
                            break;
                        case "EXPONENT":
                            rsaParams.Exponent = Convert.FromBase64String(node.InnerText);
                            break;
                        case "P":
                            rsaParams.P = Convert.FromBase64String(node.InnerText);
                            break;
                        case "Q":
                            rsaParams.Q = Convert.FromBase64String(node.InnerText);
                            break;
                        case "DP":
                            rsaParams.DP = Convert.FromBase64String(node.InnerText);
                            break;
                        case "DQ":
                            rsaParams.DQ = Convert.FromBase64String(node.InnerText);
                            break;
                        case "INVERSEQ":
                            rsaParams.InverseQ = Convert.FromBase64String(node.InnerText);
                            break;
                        case "D":
                            rsaParams.D = Convert.FromBase64String(node.InnerText);
                            break;
                    }
                }
            }
            else
                throw new Exception("Invalid XML RSA key.");

            // Checking that the collected components form a usable key is left to
            // ImportParameters, which throws if they do not.
            rsa.ImportParameters(rsaParams);
        }

        /// <summary>
        /// Exports to the XML string.
        /// </summary>
        /// <param name="rsa">The rsa.</param>
        /// <param name="includePrivateData">if set to <c>true</c> [include private data].</param>
        /// <returns></returns>
        public static string ToXmlString(this RSA rsa, bool includePrivateData)
        {
            RSAParameters rsaParams = rsa.ExportParameters(includePrivateData);

            // Without private data only Modulus and Exponent are written, since
            // ExportParameters(false) does not supply the private components.
            if (!includePrivateData)
                return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                    Convert.ToBase64String(rsaParams.Modulus),
                    Convert.ToBase64String(rsaParams.Exponent));

            // A private export writes all eight components in one fixed order. FromXmlString does
            // not depend on that order because it matches elements by name.
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                Convert.ToBase64String(rsaParams.Modulus),
                Convert.ToBase64String(rsaParams.Exponent),
                Convert.ToBase64String(rsaParams.P),
                Convert.ToBase64String(rsaParams.Q),
                Convert.ToBase64String(rsaParams.DP),
                Convert.ToBase64String(rsaParams.DQ),
                Convert.ToBase64String(rsaParams.InverseQ),
                Convert.ToBase64String(rsaParams.D));
        }
    }
}
