using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Text;

namespace com.garravan.Client.WebService
{
	/// <summary>
	/// Base for form calls over HttpClient. After CallWebForm, the outcome is in StatusCode,
	/// Response, LastException and ProxyAuthenticationRequired. None of these are reset between
	/// calls.
	/// </summary>
	public abstract class WebFormCall {
		#region private data
		string _url;
		Exception _lastException;
		WebFormCallHttpMethod _method;
		IWebProxy _proxy;
		bool _requireSsl;
		bool _proxyRequiresAuth;
		int StatusCode_ = 0;
		// Tells the web server what kind of data is being sent.
		Encoding _contentEncoding = Encoding.UTF8;
		string _contentType = "application/x-www-form-urlencoded";
		NameValueCollection _parameters = new NameValueCollection();
		string _response = "";
		// How long (in milliseconds) this call should wait for a valid response.
		int _timeout = 30000;
        #endregion private data

        #region internal properties
		/// <summary>
		/// A <see cref="System.String">String</see> containing the web form URL.
		/// This can be any supported alphanumeric machine URL like
		/// a host name or 127.0.0.1
		/// </summary>
		internal string Url {
			get { return _url; }
			set { _url = value; }
		}

		internal WebFormCallHttpMethod Method {
			get { return _method; }
		}

		internal NameValueCollection Parameters {
			get { return _parameters; }
		}

        internal string ParameterValues {
            get { return GetPostValueString(Parameters); }
        }
        #endregion

        #region public properties
        public virtual string ContentType {
			set { _contentType = value; }
			get { return _contentType; }
		}

		public virtual Encoding ContentEncoding {
			set { _contentEncoding = value; }
			get { return _contentEncoding; }
		}

		public virtual Exception LastException {
			set { _lastException = value; }
			get { return _lastException; }
		}

		public virtual IWebProxy Proxy {
			set { _proxy = value; }
			get { return _proxy; }
		}

		public virtual bool ProxyAuthenticationRequired {
			set { _proxyRequiresAuth = value; }
			get { return _proxyRequiresAuth; }
		}

		public virtual string Response {
			set { _response = value; }
			get { return _response; }
		}

		public virtual bool RequireSsl {
			set { _requireSsl = value; }
			get { return _requireSsl; }
		}

		public virtual int StatusCode {
			set { StatusCode_ = value; }
			get { return StatusCode_; }
		}

		public virtual int Timeout {
			set { _timeout = value; }
			get { return _timeout; }
		}
        #endregion public properties

        #region constructors
		public WebFormCall(string url, WebFormCallHttpMethod method) {
			_url = url;
			_method = method;
		}
        #endregion constructors

		#region helper methods
		/// <summary>
		/// Keys are written as they are and only values are escaped, so a → "x y" and b → "1&amp;2"
		/// gives "a=x%20y&amp;b=1%262". A key added twice comes back from the collection as one
		/// comma-joined value. A null value makes EscapeDataString throw.
		/// </summary>
		string GetPostValueString(NameValueCollection parameters) {
			StringBuilder postString = new StringBuilder();
			foreach (string key in parameters.Keys) {
				if (postString.Length > 0)
					postString.Append("&");
				postString.Append(key + "=");
				postString.Append(Uri.EscapeDataString(parameters[key]));
			}
			return postString.ToString();
		}

		/// <summary>
		/// A null response, as after a connection failure, leaves StatusCode and Response
		/// untouched. The body is decoded with ContentEncoding, not with the charset the server
		/// reports.
		/// </summary>
		void ParseResponse(HttpResponseMessage httpResponse) {
			if (httpResponse is null)
				return;

			StatusCode = (int)httpResponse.StatusCode;

			using (System.IO.StreamReader strm = new System.IO.StreamReader(httpResponse.Content.ReadAsStreamAsync().Result, ContentEncoding))
				Response = strm.ReadToEnd();
		}
		#endregion helper methods

		bool InternalCallWebForm(string callUrl) => InternalCallWebForm(callUrl, true);

		bool InternalCallWebForm(string callUrl, bool allowNonSsl)
        {
			bool success = true;
			WebProxy webProxy = null;
			HttpResponseMessage httpResponse = null;

			HttpClientHandler httpHandler = new HttpClientHandler();
			httpHandler.PreAuthenticate = true;
			httpHandler.UseProxy = true;
			
			try
            {
				if (_proxy != null)
                {
					webProxy = new WebProxy();
					// An explicit proxy is installed only when the configured proxy does not
					// bypass this URL. Otherwise the handler keeps its default proxy, and the
					// default proxy credentials below still apply to it.
					if (new Uri(callUrl) != _proxy.GetProxy(new Uri(callUrl)))
					{
						webProxy.Address = _proxy.GetProxy(new Uri(callUrl));
						webProxy.BypassProxyOnLocal = false;
						webProxy.Credentials = _proxy.Credentials;
						httpHandler.Proxy = webProxy;
					}
					httpHandler.DefaultProxyCredentials = _proxy.Credentials;
				}

				using (HttpClient webClient = new HttpClient(httpHandler))
				{
					// Timeout is in milliseconds, so the default 30000 gives 30 seconds. Zero, or
					// a negative value other than -1, makes this setter throw, and the outer catch
					// records that in LastException.
					webClient.Timeout = TimeSpan.FromMilliseconds(Timeout);

					try
					{
						if (Method == WebFormCallHttpMethod.Get)
							httpResponse = webClient.GetAsync(callUrl).GetAwaiter().GetResult();
						else
						{
							StringContent content = new StringContent(ParameterValues, ContentEncoding, ContentType);
							httpResponse = webClient.PostAsync(callUrl, content).GetAwaiter().GetResult();
						}
						// A non-2xx status throws here with httpResponse already assigned, so the
						// handler below can still read the status and body.
						httpResponse.EnsureSuccessStatusCode();
						ParseResponse(httpResponse);

						success = true;
					}
					catch (HttpRequestException ex)
					{
						// A 407 only raises ProxyAuthenticationRequired and returns false;
						// LastException and Response are left as they were.
						if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
						{
							ProxyAuthenticationRequired = true;
							success = false;
						}
						// Allow non-SSL calls if failed and RequireSsl = false
						else if (allowNonSsl && !RequireSsl && callUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        {
							callUrl = "http://" + callUrl.Substring(8);
							success = InternalCallWebForm(callUrl, false);
						}
                        else
                        {
							success = false;
							LastException = ex;
							// Keeps the status code and body of an error response. When no
							// response arrived this does nothing.
							ParseResponse(httpResponse);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LastException = ex;
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Calls the GarraVan licensing web form for GET and POST methods.
		/// If the call completes successfully, <see cref="StatusCode"/> will be set
		/// to the server's HTTP status code and <see cref="Response"/> will have the
		/// content or body of the server's response. If the call was not successful
		/// <see cref="LastException"/> may have more information.
		/// </summary>
		/// <returns>True if no errors occurred while making the call, else viceversa.</returns>
		public virtual bool CallWebForm() => InternalCallWebForm(Url);
	}
}
