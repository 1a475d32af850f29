using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using System.Security.Cryptography;

namespace com.garravan.Client.Encryption.Cryptography.Xml {
    /// <summary>
    /// Transform for the XSLT algorithm. The inner XML must hold exactly one stylesheet element.
    /// Input is buffered as a stream, and the output is a memory stream holding the transformed
    /// XML.
    /// </summary>
    public class XmlDsigXsltTransform : Transform {
        private XmlNodeList mXslNodes;
        private string mXslString;
        private Stream mInputStream;
        private bool mIncludeCommentsInOutput;

        private Type[] _inputTypes = new Type[3] { typeof(System.IO.Stream), typeof(XmlDocument), typeof(XmlNodeList) };
        private Type[] _outputTypes = new Type[1] { typeof(System.IO.Stream) };

        public XmlDsigXsltTransform() {
            Algorithm = "http://www.w3.org/TR/1999/REC-xslt-19991116";
        }

        /// <summary>
        /// Keeps the XSLT Algorithm URI and turns on comment retention when node lists or
        /// documents are serialized in LoadInput.
        /// </summary>
        public XmlDsigXsltTransform(bool includeComments) {
            mIncludeCommentsInOutput = includeComments;
            Algorithm = "http://www.w3.org/TR/1999/REC-xslt-19991116";
        }

        public override Type[] InputTypes {
            get { return _inputTypes; }
        }
        public override Type[] OutputTypes {
            get { return _outputTypes; }
        }

        public override void LoadInnerXml(XmlNodeList nodeList) {
            if (nodeList == null)
                throw new CryptographicException(SR.Cryptography_Xml_UnknownTransform);
            XmlElement xslElement = null;
            // Counts every non-whitespace node. Example: [whitespace, element, whitespace] passes,
            // [comment, element] throws at the element, and [element, comment] ends at 2 and
            // throws below.
            int validElementCounter = 0;

            // Let's inspect the supplied XSL:
            // - Check if the XML document contains exactly 1 element
            // - Copy the Xml as string (no one said it should be an Xsl...)
            foreach (XmlNode node in nodeList) {
                if (node is XmlWhitespace)
                    continue;
                if (node is XmlElement) {
                    if (validElementCounter != 0)
                        throw new CryptographicException(SR.Cryptography_Xml_UnknownTransform);

                    xslElement = node as XmlElement;
                    validElementCounter++;
                } else
                    validElementCounter++;
            }

            // Fails when there is any non-whitespace sibling, or when the only node is not an
            // element.
            if (validElementCounter != 1 || xslElement == null)
                throw new CryptographicException(SR.Cryptography_Xml_UnknownTransform);

            // The whole list, including whitespace, is kept for GetInnerXml. Only the element's
            // markup is compiled.
            mXslNodes = nodeList;
            mXslString = xslElement.OuterXml.Trim();
        }

        protected override XmlNodeList GetInnerXml() {
            return mXslNodes;
        }

        public override void LoadInput(Object obj) {
            if (mInputStream != null)
                mInputStream.Close();
            mInputStream = new MemoryStream();

            // The only types of Xslt input the transform knows about is a Stream, an XmlNodeList or an XmlDocument
            if (obj is Stream) {
                // A Stream input is used as given and is not copied or rewound, so it is read from
                // its current position.
                mInputStream = (Stream)obj;
            } else if (obj is XmlNodeList) {
                byte[] result = new XmlNodeListAsByteArray((XmlNodeList)obj, null, mIncludeCommentsInOutput).GetBytes();
                // If serialization gives null, the input stays as the empty MemoryStream created
                // above.
                if (result == null)
                    return;
                mInputStream.Write(result, 0, result.Length);
                mInputStream.Flush();
                // Rewound so the transform reads the serialized bytes from the start.
                mInputStream.Position = 0;
            } else if (obj is XmlDocument) {
                byte[] result = new XmlNodeListAsByteArray((XmlDocument)obj, null, mIncludeCommentsInOutput).GetBytes();
                if (result == null)
                    return;
                mInputStream.Write(result, 0, result.Length);
                mInputStream.Flush();
                mInputStream.Position = 0;
            }
        }

        public override Object GetOutput() {
            // Compile the XSLT, creating the transform object and load the stylesheet
            XslCompiledTransform transormation = new XslCompiledTransform();

            XmlReaderSettings readSettings = new XmlReaderSettings();
            // With no resolver, external entities and DTD references in both the stylesheet and
            // the input are not fetched.
            readSettings.XmlResolver = null; // Do not allow a resolver at this point
            // Limits entity expansion to 10,000,000 characters. A value of 0 for the document size
            // means no limit on the document itself.
            readSettings.MaxCharactersFromEntities = 10000000;
            readSettings.MaxCharactersInDocument = 0;
            using (StringReader reader = new StringReader(mXslString)) {
                XmlReader xr = XmlReader.Create(reader, readSettings);

                // XsltSettings.Default leaves the document() function and embedded script
                // disabled. The null resolver also keeps xsl:import and xsl:include from loading
                // anything.
                transormation.Load(xr, XsltSettings.Default, null);
                // Load the input stream into an XPathDocument
                XPathDocument inputDoc = new XPathDocument(XmlReader.Create(mInputStream, readSettings, _baseURI), XmlSpace.Preserve);

                // Create the output stream and do the transform
                MemoryStream outputStream = new MemoryStream();
                // A null encoding makes the writer emit UTF-8.
                XmlWriter xwOutput = new XmlTextWriter(outputStream, null);
                transormation.Transform(inputDoc, null, xwOutput);
                // Rewound so callers read the result from the start.
                outputStream.Position = 0;
                return outputStream;
            }
        }

        public override Object GetOutput(Type type) {
            // Only Stream or a subclass can be requested, matching OutputTypes.
            if (type != typeof(Stream) && !type.IsSubclassOf(typeof(Stream)))
                throw new ArgumentException(SR.Cryptography_Xml_TransformIncorrectInputType, "type");
            return (Stream)GetOutput();
        }
    }
}
