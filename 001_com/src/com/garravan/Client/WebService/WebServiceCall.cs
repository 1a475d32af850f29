using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.garravan.Client.Encryption;
using com.garravan.Client.Licensing;
using com.garravan.Client.Utils;
using System.Xml;
using System.Runtime.CompilerServices;

namespace com.garravan.Client.WebService
{
	/// <summary>
	/// Base for XML web service calls. It builds the request text, optionally signs and encrypts
	/// it, and invokes the client method named by MethodName. It then decrypts and checks the
	/// reply. Most failures surface as a false result with LastError set.
	/// </summary>
	public abstract class WebServiceCall : IWebServiceCall
    {
        public enum SOLOServerLicenseStatus
        {
            OK
            , Duplicate
            , Fraud
            , Expired
            , Check
            , Upgrade
            , Void
            , Returned
            , Delete
            , Unknown
        }

        public enum SessionValidation
        {
            None
            , WhenAvailable
            , Required
        }

        #region abstract methods
        public abstract string GeneratePlainTextRequest();
		#endregion abstract methods

		#region private data
		string errorMessage = "";
		LicenseError lastError = new LicenseError(0);
		AuthorEncryptionKey encryptionKey;
		bool useEncryption = true;
		bool useDigitalSignature = true;
		XmlWebService webserviceClient;
		int resultCode = 0;
		XmlNode webServiceResponse;
		string className = "";
		string methodName = "";
		SessionValidation validation = SessionValidation.WhenAvailable;
		/// <summary>
		/// Each instance starts with its own GUID, so the empty-code branches in AppendSessionCode
		/// apply only after a caller clears SessionCode.
		/// </summary>
		string sessionCode = Guid.NewGuid().ToString();
		bool requireSsl = false;
        #endregion private data

        #region properties
        public AuthorEncryptionKey EncryptionKey { get { return encryptionKey; } }

		public string ClassName {
            get { return className; }
            set { className = value; }
        }

		public string MethodName {
            get { return methodName; }
            set { methodName = value; }
        }

		public int ResultCode {
			get { return resultCode; }
			set { resultCode = value; }
		}

		public virtual string ErrorMessage {
			get { return errorMessage; }
			set { errorMessage = value; }
		}

		public virtual LicenseError LastError {
			get { return lastError; }
			set { lastError = value; }
		}

		public XmlWebService WebServiceClient {
			get { return webserviceClient; }
			set { webserviceClient = value; }
		}

		public virtual bool UseEncryption {
			get { return useEncryption; }
			set { useEncryption = value; }
		}

		/// <summary>
		/// Encryption implies signing. While UseEncryption is true, the getter returns true and the
		/// setter is ignored, so UseEncryption must be set to false before signing can be turned
		/// off.
		/// </summary>
		public virtual bool UseDigitalSignature {
			set {
				if (!UseEncryption)
					useDigitalSignature = value;
			}
			get {
				if (!useDigitalSignature && UseEncryption)
					return true;
				else
					return useDigitalSignature;
			}
		}

		public virtual XmlNode WebServiceResponse {
			get { return webServiceResponse; }
			set { webServiceResponse = value; }
		}

		public virtual string SessionCode {
			get { return sessionCode; }
			set { sessionCode = value; }
		}

		public virtual SessionValidation SessionCodeValidation {
			get { return validation; }
			set { validation = value; }
		}

		public virtual bool RequireSsl {
			set { requireSsl = value; }
			get { return requireSsl; }
		}
        #endregion properties

        #region constructors
        public WebServiceCall(string className, string methodName, XmlWebService client, AuthorEncryptionKey encryptionKey)
        {
            this.ClassName = className;
            this.MethodName = methodName;
            this.encryptionKey = encryptionKey;
            this.WebServiceClient = client;
        }
        #endregion constructors

        #region protected methods
        // main method in charge of accessing web services
        internal virtual XmlNode CallWebService(string xml) 
			=> (XmlNode)this.WebServiceClient.GetType().InvokeMember(
										this.MethodName
										, System.Reflection.BindingFlags.Instance 
										| System.Reflection.BindingFlags.InvokeMethod 
										| System.Reflection.BindingFlags.Public
										, null
										, this.WebServiceClient
										, new object[] { xml });
        #endregion protected methods

        #region public methods
        /// <summary>
        /// Creates a string based on the specified parameters that will then be
        /// used in the request by calling the <see cref="GeneratePlainTextRequest"/>
        /// method. It returns string containing the request in XML format.
        /// </summary>
        /// <remarks>Notes for programmers: This method is the heart of accessing web services and has been kept public
        /// to allow lower level access to XML web services.</remarks>
        /// <returns><see cref="System.String">String</see> contains XML</returns>
        public virtual string GenerateEncryptedRequest()
        {
            //get plain text request
            string plainText = GeneratePlainTextRequest();
            if (string.IsNullOrEmpty(plainText))
                return "";
            //do we  need to encypt?
            if (!UseEncryption && !UseDigitalSignature)
                return plainText;
            // The session code is added before processing so that it ends up inside the signed or
            // encrypted output.
            XmlRsaEncryption encryptor = new XmlRsaEncryption(this.EncryptionKey, AppendSessionCode(plainText));
            // Signing without encryption skips only the encryption step.
            if (!UseEncryption)
                encryptor.EncryptionOptions = XmlRsaEncryptionOptions.OmitEncryption;
            if (!encryptor.Process())
            {
                // On failure the encryptor's error is copied and an empty string is returned,
                // which CallWebService treats as a failed call.
                LastError = encryptor.LastError;
                return "";
            }
            return encryptor.OutputDocumentString;
        }

        /// <summary>
        /// Generates a random GUID session code. This method is called automatically if calling
        /// a web service that requires a SessionCode and one hasn't been specified, and is normally
        /// used when the <see cref="SessionValidation"/> option is set to non-default.
        /// </summary>
        public virtual void ResetSessionCode() => SessionCode = Guid.NewGuid().ToString();

        /// <summary>
        /// Processes a plain text response from the web services. This method can be used
        /// when using low level network calls. The response parameter must be in XML format as follows:
        /// 
        /// <code>
        /// 	<![CDATA[
        /// 		<XmlGarraVanResponse>
        /// 			<XmlResult>int32-value</XmlResult>
        /// 			<XmlErrorDescription>string-value</XmlErrorDescription>
        /// 			<XmlGarraVanData>string-value</XmlGarraVanData>
        /// 			<XmlEncryptionKeyID>int32-value</XmlEncryptionKeyID>
        /// 			<XmlSignature>base64-string-value</XmlSignature>
        /// 			<XmlSessionCode>string-value</XmlSessionCode>
        /// 		</XmlGarraVanResponse>
        /// 	]]>
        /// </code>
        /// 
        /// If processed successfully, the response parameter will contain the processed data.
        /// </summary>
        /// <param name="response">A <see cref="string">string</see> containing the response
        /// in XML format.</param>
        /// <returns>True if no errors occurred while processing the response, else viceversa.</returns>
        public virtual bool ProcessResponse(ref string response)
        {
            //create an XmlDocument containing the response
            XmlDocument responseXml = new XmlDocument();
            // No external DTDs or entities are fetched while parsing the server text. A parse
            // failure becomes error 9001.
            responseXml.XmlResolver = null;
            try { responseXml.LoadXml(response); }
            catch (Exception ex)
            {
                LastError = new LicenseError(9001, ex);
                return false;
            }

            var xmlNode = responseXml as XmlNode;
            // The node overload swaps in the processed document. On success the string therefore
            // holds the decrypted XML rather than what the server sent.
            if (this.ProcessResponse(ref xmlNode))
            {
                response = xmlNode.OuterXml;
                return true;
            }
            return false;
        }

        public virtual bool ProcessResponse(ref XmlNode response)
        {
            XmlRsaDecryption decryptor = new XmlRsaDecryption(this.EncryptionKey, response);
            decryptor.Recursive = false;
            if (!UseEncryption)
                decryptor.EncryptionOptions = XmlRsaEncryptionOptions.OmitEncryption;
            if (!decryptor.Process())
            {
                // After a failed decryption, WebServiceResponse keeps the unprocessed reply so it
                // can be inspected.
                WebServiceResponse = response;
                LastError = decryptor.LastError;
                return false;
            }
            //the response should now contain the processed xml
            WebServiceResponse = decryptor.OutputDocument;
            response = WebServiceResponse;
            //validate response content is in correct format
            if (!ValidateWebServiceResponseFormat(response))
                return false;

            //get the web service result code
            int result = 0;
            string errDescription = "";
            XmlHelper.GetNodeValue(decryptor.OutputDocument.DocumentElement, "XmlResult", ref result);
            XmlHelper.GetNodeValue(decryptor.OutputDocument.DocumentElement, "XmlErrorDescription", ref errDescription);
            // ResultCode and ErrorMessage are stored before the result check, so they are also
            // available when the server reports an error.
            ResultCode = result;
            //save the last web service result
            ErrorMessage = errDescription;
            //check for the OK status from the web service call
            if (result != 0)
            {
                LastError = new LicenseError(9102, result, new Exception("Server returned error number " + result));
                return false;
            }

            //check for compressed data, and decompress to confirm the data is in the expected base64 format
            string compressed = string.Empty;
            XmlHelper.GetNodeValue(decryptor.OutputDocument.DocumentElement, "XmlGarraVanData", ref compressed);
            // Applies only to BaseVariable keys. XmlGarraVanData arrives as base64 text and is
            // replaced by its UTF-8 decoded content as child markup. Assigning InnerXml throws
            // XmlException if that content is not well-formed XML.
            if (this.EncryptionKey.EncryptionType == EncryptionType.BaseVariable && !string.IsNullOrEmpty(compressed))
            {
                byte[] data = Convert.FromBase64String(compressed);
                string plainText = Encoding.UTF8.GetString(data, 0, data.Length);
                if (string.IsNullOrEmpty(plainText))
                {
                    LastError = new LicenseError(9001, result, new Exception("Server returned error number " + result));
                    return false;
                }
                XmlNode garraVanDataNode = decryptor.OutputDocument.DocumentElement.SelectSingleNode("XmlGarraVanData");
                if (garraVanDataNode == null)
                {
                    LastError = new LicenseError(9001, result, new Exception("Server returned error number " + result));
                    return false;
                }
                garraVanDataNode.InnerXml = plainText;
            }

            //check session code
            if (this.SessionCodeValidation != SessionValidation.None)
            {
                // With None the check is skipped. A missing code fails only under Required, and a
                // code that is present must equal SessionCode exactly, case included. This check
                // runs after the result check, so a server error is reported as 9102 even when the
                // code also differs.
                string code = "";
                XmlHelper.GetNodeValue(decryptor.OutputDocument.DocumentElement, "XmlSessionCode", ref code);
                //if there is no session code in the response
                if (string.IsNullOrEmpty(code))
                {
                    //require one?
                    if (this.SessionCodeValidation == SessionValidation.Required)
                    {
                        LastError = new LicenseError(9008);
                        return false;
                    }
                }
                else //there is a session code in the response
                    //but does it match the one that was sent?
                    if (code != this.SessionCode)
                    {
                        LastError = new LicenseError(9008);
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Validates the format of a web service response document using the following criteria:
        /// 
        /// <list type="number">
        /// 	<item>Must contain an &lt;XmlResult&gt; element that is not empty.</item>
        /// </list>
        /// </summary>
        /// <param name="response">The response <see cref="System.Xml.XmlNode">XmlNode</see> to validate.</param>
        /// <returns>True if the node passes validation, else viceversa.</returns>
        public virtual bool ValidateWebServiceResponseFormat(XmlNode response)
        {
            // Accepts either a document or an element. The lookup is for a direct child named
            // XmlResult of the root element, or of the given node.
            XmlNode resultNode = ((response as XmlDocument)?.DocumentElement ?? response).SelectSingleNode("XmlResult");
            //it must have the XmlResult element
            if (resultNode == null || string.IsNullOrEmpty(resultNode.InnerText))
            {
                lastError = new LicenseError(9026);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the call to the web service. This is where the <see cref="CallWebService()">CallWebService</see>
        /// method is called by this method in order to access the services hosted on the XmlWebService class.
        /// 
        /// This method also has the ability to process the response from the server if needed.
        /// </summary>
        /// <returns>True if no errors occurred while making the call, else viceversa.</returns>
        public virtual bool CallWebService()
        {
            string xml = string.Empty;
            //encrypt
            if (UseEncryption || UseDigitalSignature)
            {
                // Key errors other than 9019 stop the call before any request is built; 9019 lets
                // it proceed.
                if (EncryptionKey.LastError.ErrorNumber != 0 && EncryptionKey.LastError.ErrorNumber != 9019)
                {
                    LastError = EncryptionKey.LastError;
                    return false;
                }

                if (EncryptionKey.IsEvaluationExpired)
                {
                    LastError = new LicenseError(9020);
                    return false;
                }
                xml = GenerateEncryptedRequest();
            }
            else
                xml = AppendSessionCode(GeneratePlainTextRequest());
            // An empty request means generation already failed. No network call is made, and
            // LastError is left as generation set it.
            if (string.IsNullOrEmpty(xml))
                return false;
            XmlNode response;
            // The client method is found by reflection from MethodName: a public instance method
            // on the client's runtime type taking one string. Exceptions thrown inside it arrive
            // wrapped in TargetInvocationException, which is why InnerException is unwrapped
            // below.
            try
            {
                //make the call
                response = CallWebService(xml);
            }
            //check if still fails and needs an SSL connection
            catch (Exception ex)
            {
                if (RequireSsl || !WebServiceClient.Url.StartsWith("http:", StringComparison.OrdinalIgnoreCase))
                {
                    LastError = new LicenseError(9101, ex.InnerException == null ? ex : ex.InnerException);
                    return false;
                }
                else
                {
                    //switch to SSL and try again
                    WebServiceClient.Url = "https://" + WebServiceClient.Url.Substring(7);
                    try
                    {
                        response = CallWebService(xml);
                        return ProcessResponse(ref response);
                    }
                    catch (Exception ex2)
                    {
                        LastError = new LicenseError(9101, ex2.InnerException == null ? ex2 : ex2.InnerException);
                        return false;
                    }
                }
            }
            //process response
            return ProcessResponse(ref response);
        }

        /// <summary>
		/// Converts a status string value into a strongly typed enum value of type <see cref="WebServiceCall.SOLOServerLicenseStatus"/>.
		/// </summary>
		/// <param name="value">A <see cref="string">string</see> representing the return
		/// status of an activation process. This should be the value returned to the application
		/// from a XML activate call.</param>
		/// <returns>A value of type <see cref="WebServiceCall.SOLOServerLicenseStatus"/>.</returns>
		public static SOLOServerLicenseStatus ParseSOLOServerStatus(string value)
        {
            // Matching ignores surrounding whitespace and case, so " ok " gives OK. Any other text
            // gives Unknown, and a null value throws NullReferenceException.
            switch (value.Trim().ToUpperInvariant())
            {
                case "OK":
                    return SOLOServerLicenseStatus.OK;
                case "DUPLICATE":
                    return SOLOServerLicenseStatus.Duplicate;
                case "FRAUD":
                    return SOLOServerLicenseStatus.Fraud;
                case "EXPIRED":
                    return SOLOServerLicenseStatus.Expired;
                case "CHECK":
                    return SOLOServerLicenseStatus.Check;
                case "UPGRADE":
                    return SOLOServerLicenseStatus.Upgrade;
                case "VOID":
                    return SOLOServerLicenseStatus.Void;
                case "RETURNED":
                    return SOLOServerLicenseStatus.Returned;
                case "DELETE":
                    return SOLOServerLicenseStatus.Delete;
                default:
                    return SOLOServerLicenseStatus.Unknown;
            }
        }
        #endregion public methods

        #region helpers
        protected virtual string AppendSessionCode(string xml)
        {
            // The request is returned unchanged when validation is off, or when SessionCode is
            // empty and a code is not required.
            if (SessionCodeValidation == SessionValidation.None
            || (string.IsNullOrEmpty(SessionCode) && SessionCodeValidation != SessionValidation.Required))
                return xml;
            XmlDocument doc = new XmlDocument();
            // Never trust incoming untrusted XML data.
            doc.XmlResolver = null;
            // Malformed XML throws XmlException here; it is not turned into a LastError.
            doc.LoadXml(xml);
            return AppendSessionCode(doc);
        }

        protected virtual string AppendSessionCode(XmlDocument xml)
        {
            if (SessionCodeValidation == SessionValidation.None)
                return xml.OuterXml;
            //find the session code
            string value = "";
            // A code already present in the request, under either XmlSessionCode or SessionCode,
            // is kept and nothing is added.
            XmlHelper.GetNodeValue(xml.DocumentElement, "XmlSessionCode", ref value);
            if (string.IsNullOrEmpty(value))
                XmlHelper.GetNodeValue(xml.DocumentElement, "SessionCode", ref value);
            //pass it back if it's there
            if (!string.IsNullOrEmpty(value))
                return xml.OuterXml;
            //create one, if required
            if (string.IsNullOrEmpty(SessionCode))
            {
                // Under Required, an empty SessionCode is replaced with a fresh GUID so the
                // request always carries one.
                if (SessionCodeValidation == SessionValidation.Required)
                    ResetSessionCode();
                else
                    return xml.OuterXml;
            }
            //export the data
            XmlElement dataElement = xml.DocumentElement.SelectSingleNode("XmlGarraVanRequest") as XmlElement;
            // The code goes under the root's child element named XmlGarraVanRequest when there is
            // one. Otherwise the document-level overload places it.
            if (dataElement == null)
                XmlHelper.AddNewElement(ref xml, "XmlSessionCode", SessionCode);
            else
                XmlHelper.AddNewElement(ref xml, ref dataElement, "XmlSessionCode", SessionCode);
            //return as string
            return xml.OuterXml;
        }
        #endregion
    }

    /// <summary>
    /// Provides the direct link to the web services. Unless the web services need to communicate thru a firewall or proxy server,
    /// then this class does not need to be used when calling the web services.
    /// </summary>
    /// <remarks>Also note that the <see cref="WebServiceCall"/> class needs to be
    /// called, plus this class, in order to fully process the return value and have the same
    /// possibilities for properly validating the web services response. This class must be called
    /// directly when needing proxy server or firewall access, but normally it is better to use
    /// the <see cref="WebServiceCall"/> class in these situations to extract the most amount of helpful
    /// data on the response.</remarks>
    public class XmlWebService
    {
        #region private data
        private string _url = string.Empty;
        protected bool m_UseDefaultCredentials;
        protected bool m_UseDefaultCredentialsSetExplicitly;
        private bool _allowAutoRedirect;
        private IWebProxy _proxy;
        private ICredentials _credentials;
        private bool _preAuthenticate;
        private int _timeout = 10000;
        #endregion

        #region public properties
        public string Url {
            set { _url = value; }
            get { return _url; }
        }

        public bool AllowAutoRedirect {
            set { _allowAutoRedirect = value; }
            get { return _allowAutoRedirect; }
        }

        public IWebProxy Proxy {
            set { _proxy = value; }
            get { return _proxy; }
        }

        public ICredentials Credentials {
            set { _credentials = value; }
            get { return _credentials; }
        }

        public bool PreAuthenticate {
            set { _preAuthenticate = value; }
            get { return _preAuthenticate; }
        }

        public int Timeout {
            set { _timeout = value; }
            get { return _timeout; }
        }

        public bool UseDefaultCredentials {
            set {
                m_UseDefaultCredentials = value;
                // Records that the value was set, even to false, so an explicit false can be told
                // apart from the default.
                m_UseDefaultCredentialsSetExplicitly = true;
            }
            get {
                return m_UseDefaultCredentials;
            }
        }
        #endregion

        #region constructors

        public XmlWebService() { }
        
        #endregion
    
        #region protected methods
        public bool IsLocalFileSystemWebService(string url)
        {
            if (url == null || url == string.Empty)
                return false;
            Uri wsUri = new Uri(url);
            if (wsUri.Port >= 1024 && String.Compare(wsUri.Host, "localHost", StringComparison.OrdinalIgnoreCase) == 0)
                return true;
            return false;
        }
        #endregion

        #region Web Methods
        /// <summary>
        /// Makes a web service call to remote hosts using low level HTTP requests
        /// using the “Post” method. This method will conveniently keep timeouts for
        /// web service calls shorter than they normally would be if called directly.
        /// </summary>
        /// <param name="xml"> The XML to pass to the service.
        /// 
        /// Notes: Usually this method is called from the CallWebService_XXXX methods.
        /// However, developers may use it to make a specific web service call not in the class library.</param>
        /// <param name="url">URL to web service</param>
        internal virtual WebResponse CallHttpWebRequest(string xml, string url)
        {
            string result = string.Empty;
            string url2 = string.Format("{0}?xml={1}", Url, url);
            HttpResponseMessage response = null;

            HttpClientHandler httpHandler = new HttpClientHandler();
            httpHandler.PreAuthenticate = PreAuthenticate;
            httpHandler.UseDefaultCredentials = UseDefaultCredentials;
            httpHandler.AllowAutoRedirect = AllowAutoRedirect;

            // Proxy and credential setup runs only when one of them is set. Any error there is
            // returned as a failed WebResponse instead of being thrown.
            if ((Proxy != null) || (Credentials != null))
            {
                //prepare for proxy or authentication
                try
                {
                    if (Proxy != null)
                    {
                        WebProxy webProxy = new WebProxy();
                        // An explicit proxy is installed only when the configured proxy does not
                        // bypass this URL. Its credentials fall back to Credentials when the proxy
                        // has none.
                        if (new Uri(url2) != Proxy.GetProxy(new Uri(url2)))
                        {
                            webProxy.Address = Proxy.GetProxy(new Uri(url2));
                            webProxy.BypassProxyOnLocal = false;
                            webProxy.UseDefaultCredentials = this.UseDefaultCredentials;
                            webProxy.Credentials = Proxy.Credentials != null ? Proxy.Credentials : Credentials;
                            httpHandler.Proxy = webProxy;
                        }
                    }
                    httpHandler.DefaultProxyCredentials = Credentials;
                    if (Credentials != null)
                        httpHandler.Credentials = Credentials;
                }
                catch (Exception ex)
                {
                    return new WebResponse(false, ex, null);
                }
			}

			try
			{

				using (HttpClient httpClient = new HttpClient(httpHandler))
				{
					try
					{
						// The XML is URL-encoded and wrapped in an XmlData element inside
						// XmlGarraVanRequest.
						StringContent stringPost = new StringContent(
						$"<XmlGarraVanRequest><XmlData>{System.Net.WebUtility.UrlEncode(xml)}</XmlData></XmlGarraVanRequest>",
						Encoding.UTF8,
						"application/x-www-form-urlencoded");

						Task<HttpResponseMessage> getResponse = Task.Run(() => httpClient.PostAsync(new Uri(url2), stringPost));

						// Timeout is in milliseconds and each wait gets the full amount. With the
						// default 10000, that allows up to 10 s to receive the response and
						// another 10 s to read the body. A timeout becomes an exception that is
						// caught below.
						if (!getResponse.Wait(Timeout))
							throw new Exception("Connection Timeout");

						response = getResponse.Result;

						// A non-2xx status throws, so the returned WebResponse reports failure
						// with an empty result.
						response.EnsureSuccessStatusCode();

						Task<string> strResponse = Task.Run(() => response.Content.ReadAsStringAsync());

						if (!strResponse.Wait(Timeout))
							throw new Exception("Connection Timeout");

						result = strResponse.Result;
					}
					finally
					{
						httpClient?.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				return new WebResponse(false, ex, result);
			}
			return new WebResponse(true, null, result);
		}
        #endregion
    }
}
