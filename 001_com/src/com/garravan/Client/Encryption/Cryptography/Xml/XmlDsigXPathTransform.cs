/*
 * Filters an XML document with an XPath expression, as a signature transform. LoadInnerXml reads
 * the expression and its prefixed namespace declarations from the first XPath element, and
 * GetInnerXml writes them back out as one XPath element. LoadInput turns a stream, node list or
 * document into the XmlDocument held in mDocument. GetOutput then keeps each node, attribute and
 * namespace node for which the expression is true. Once an expression is loaded, LoadInput must
 * run before GetOutput, since mDocument is set only there.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;

namespace com.garravan.Client.Encryption.Cryptography.Xml {
    public class XmlDsigXPathTransform : Transform {

        //
        // private member variables
        //
        private String mXPathExpression;
        private XmlDocument mDocument;
        /// <summary>
        /// Maps prefixes to URIs from the xmlns: attributes on the XPath element; it is the context
        /// for evaluating the expression and for rebuilding the inner XML.
        /// </summary>
        private XmlNamespaceManager mNsm;

        private Type[] _inputTypes = new Type[3] { typeof(System.IO.Stream), typeof(XmlNodeList), typeof(XmlDocument) };
        private Type[] _outputTypes = new Type[1] { typeof(XmlNodeList) };

        //
        // public constructors
        //

        public XmlDsigXPathTransform() {
            Algorithm = "http://www.w3.org/2002/06/xmldsig-filter2";
        }

        //
        // public properties
        //

        public override Type[] InputTypes {
            get { return _inputTypes; }
        }
        public override Type[] OutputTypes {
            get { return _outputTypes; }
        }

        //
        // public methods
        //

        // the only thing we need to do here is to look for the XPath text in the _inputNodes
        public override void LoadInnerXml(XmlNodeList nodeList) {
            if (nodeList == null)
                throw new CryptographicException(SR.Cryptography_Xml_UnknownTransform);

            // Only the first element whose local name is XPath is used; its namespace is not
            // checked, and the loop stops after it.
            foreach (XmlNode node in nodeList) {
                XmlElement elem = node as XmlElement;
                if (elem != null && elem.LocalName == "XPath") {
                    mXPathExpression = elem.InnerXml.Trim();
                    // Build the Namespace nodes in the context of the XPath element node
                    XmlReader reader = new XmlNodeReader(elem);
                    XmlNameTable nt = reader.NameTable;
                    mNsm = new XmlNamespaceManager(nt);
                    foreach (XmlAttribute attrib in elem.Attributes) {
                        // Only prefixed declarations are recorded; a plain xmlns attribute has an
                        // empty prefix, so it is not added.
                        if (attrib.Prefix == "xmlns") {
                            String name = attrib.LocalName;
                            String value = attrib.Value;
                            if (name == null) {
                                name = elem.Prefix;
                                value = elem.NamespaceURI;
                            }
                            mNsm.AddNamespace(name, value);
                        }
                    }
                    break;
                }
            }

            if (mXPathExpression == null)
                throw new CryptographicException(SR.Cryptography_Xml_UnknownTransform);
        }

        protected override XmlNodeList GetInnerXml() {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement transformElement = xmlDoc.CreateElement(null, "XPath", "http://www.w3.org/2002/06/xmldsig-filter2");

            // Add all the namespaces
            if (mNsm != null) {
                // Prefixes that are empty, "default" or "xmlns" are skipped, so only xmlns:prefix
                // attributes are written.
                foreach (String prefix in mNsm) {
                    // If we provide a default namespace, don't set it here
                    if (prefix == "default" || prefix == "xmlns" || prefix == null || prefix.Length <= 0)
                        continue;
                    transformElement.SetAttribute("xmlns:" + prefix, mNsm.LookupNamespace(prefix));
                }
            }
            transformElement.InnerXml = mXPathExpression;
            xmlDoc.AppendChild(transformElement);
            return xmlDoc.ChildNodes;
        }

        public override void LoadInput(Object obj) {
            // The only types of XPath input the transform knows about is an XmlNodeList, a Stream or a XmlDocument
            if (obj is Stream) {
                LoadStreamInput((Stream)obj);
            } else if (obj is XmlNodeList) {
                LoadXmlNodeListInput((XmlNodeList)obj);
            } else if (obj is XmlDocument) {
                LoadXmlDocumentInput((XmlDocument)obj);
            }
        }

        private void LoadStreamInput(Stream inputStream) {
            // Uses the resolver set on the transform if there is one, otherwise a secure resolver
            // that wraps a URL resolver scoped to the base URI.
            XmlResolver resolver = (_xmlResolverSet ? _xmlResolver : new XmlSecureResolver(new XmlUrlResolver(), _baseURI));
            XmlReader valReader = Utils.PreProcessStreamInput(inputStream, resolver, _baseURI);
            mDocument = new XmlDocument();
            // when this was not here we had a problem where whitespace got collapsed in Transform chains -- this was necessary 
            mDocument.PreserveWhitespace = true;
            mDocument.Load(valReader);
        }

        private void LoadXmlNodeListInput(XmlNodeList nodeList) {
            XmlResolver resolver = (_xmlResolverSet ? _xmlResolver : new XmlSecureResolver(new XmlUrlResolver(), _baseURI));

            // The node list is serialized to bytes and parsed again, so the output nodes belong to
            // a new document, not to the caller's.
            using (MemoryStream block = new MemoryStream(new XmlNodeListAsByteArray(nodeList, resolver, true).GetBytes())) {
                LoadStreamInput(block);
            }
        }

        private void LoadXmlDocumentInput(XmlDocument doc) {
            // The caller's document is kept as is, so GetOutput returns that document's own nodes.
            mDocument = doc;
        }

        public override Object GetOutput() {
            CanonicalXmlNodeList xmlNodeList = new CanonicalXmlNodeList();
            // An empty expression gives an empty list, and mDocument is not read.
            if (!String.IsNullOrEmpty(mXPathExpression)) {
                XPathNavigator navigator = mDocument.CreateNavigator();
                // From the document root this selects the root itself, every descendant and every
                // attribute and namespace node.
                XPathNodeIterator intersectIterator = navigator.Select(".//. | .//@* | .//namespace::*");
                // Wrapping the expression in boolean() makes each evaluation return a bool, which
                // the casts below rely on. Example: with "ancestor-or-self::Data", a Data element,
                // its children and their attributes test true, and its parent tests false.
                XPathExpression expr = navigator.Compile("boolean(" + mXPathExpression + ")");
                expr.SetContext(mNsm);

                while (intersectIterator.MoveNext()) {
                    // A navigator made from an XmlDocument implements IHasXmlNode, which returns
                    // the XmlNode to store.
                    XmlNode currentNode = ((IHasXmlNode)intersectIterator.Current).GetNode();
                    object o = intersectIterator.Current.Evaluate(expr);
                    if ((bool)o) // isInInputDocSubset
                        xmlNodeList.Add(currentNode);
                }

                // A second pass tests the nodes below the root again, and the Contains check keeps
                // any node from being added twice.
                XPathNodeIterator subtractIterator = navigator.Select(".//node() | .//@* | .//namespace::*");
                while (subtractIterator.MoveNext()) {
                    XmlNode currentNode = ((IHasXmlNode)subtractIterator.Current).GetNode();
                    if ((bool)subtractIterator.Current.Evaluate(expr) && !xmlNodeList.Contains(currentNode))
                        xmlNodeList.Add(currentNode);
                }

            }
            return xmlNodeList;
        }

        /// <summary>
        /// Only XmlNodeList or a subclass may be asked for; any other type throws
        /// ArgumentException.
        /// </summary>
        public override Object GetOutput(Type type) {
            if (type != typeof(XmlNodeList) && !type.IsSubclassOf(typeof(XmlNodeList)))
                throw new ArgumentException(SR.Cryptography_Xml_TransformIncorrectInputType, "type");
            return (XmlNodeList)GetOutput();
        }
    }
}
