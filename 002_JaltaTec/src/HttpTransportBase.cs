/*
 * Wraps one form-encoded HTTP POST with proxy, credential, redirect and timeout settings kept as
 * properties. PostXmlRequest joins ServiceUrl and an action into the target URL and configures an
 * HttpClientHandler from the properties. It then posts the URL-encoded XML and waits a bounded
 * time for both the response and its body. Every failure, including proxy setup errors, timeouts
 * and non-success status codes, is returned as a failed OperationResult instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

internal class HttpTransportBase {
	private string serviceUrl = string.Empty;
	public string ServiceUrl {
		get {
			return serviceUrl;
		}
		set {
			serviceUrl = value;
		}
	}

	protected bool defaultCredentialsEnabled;
	protected bool serviceUrlOverridden;
	public bool UseDefaultCredentials {
		get {
			return defaultCredentialsEnabled;
		}
		set {
			defaultCredentialsEnabled = value;
			// Any assignment, even false, marks the service URL as overridden. Subclasses that
			// want the flag clear must reset it afterwards.
			serviceUrlOverridden = true;
		}
	}

	private bool allowAutoRedirect;
	public bool AllowAutoRedirect {
		get {
			return allowAutoRedirect;
		}
		set {
			allowAutoRedirect = value;
		}
	}

	private IWebProxy proxy;
	public IWebProxy Proxy {
		get {
			return proxy;
		}
		set {
			proxy = value;
		}
	}

	private ICredentials credentials;
	public ICredentials Credentials {
		get {
			return credentials;
		}
		set {
			credentials = value;
		}
	}

	private bool preAuthenticate;
	public bool PreAuthenticate {
		get {
			return preAuthenticate;
		}
		set {
			preAuthenticate = value;
		}
	}

	/// <summary>
	/// The timeout is applied separately to the post and to reading the body. With the default
	/// 10000 ms, a slow exchange can take up to about 20 seconds before failing.
	/// </summary>
	private int timeoutMilliseconds = 10000;
	public int TimeoutMilliseconds {
		get {
			return timeoutMilliseconds;
		}
		set {
			timeoutMilliseconds = value;
		}
	}

	public bool IsLocalServiceUrl(string url) {
		if (string.IsNullOrEmpty(url)) return false;

		Uri uri = new Uri(url);
		// A URL counts as local only when its port is 1024 or higher and its host matches one
		// configured name, ignoring case. An empty URL returns false, but a non-empty one that is
		// not absolute throws from the Uri constructor.
		if (uri.Port >= 1024) if (string.Compare(uri.Host, Strings.GetString(328), StringComparison.OrdinalIgnoreCase) == 0) return true;
		return false;
	}

	internal virtual OperationResult PostXmlRequest(string xml, string action) {

		string url = String.Empty;
		string responseText = String.Empty;

		#region "Site_URL_and_SOAP_Action"

		url = string.Format(Strings.GetString(322), ServiceUrl, action);

		#endregion

		#region "Create_Web_Request"

		HttpClientHandler handler = new HttpClientHandler();
		handler.PreAuthenticate = PreAuthenticate;
		handler.UseDefaultCredentials = UseDefaultCredentials;
		handler.AllowAutoRedirect = AllowAutoRedirect;

		#region "Configure_Proxy_Settings"

		if (Proxy != null || Credentials != null) {
			try {
				if (Proxy != null) {
					WebProxy webProxy = new WebProxy();

					// A WebProxy is built only when GetProxy returns something other than the
					// destination itself. Otherwise the handler keeps its default proxy.
					// Credentials on the supplied proxy win, and Credentials is used only when the
					// proxy has none.
					if (new Uri(url) != Proxy.GetProxy(new Uri(url))) {
						webProxy.Address = Proxy.GetProxy(new Uri(url));
						webProxy.BypassProxyOnLocal = false;
						webProxy.UseDefaultCredentials = UseDefaultCredentials;
						webProxy.Credentials = Proxy.Credentials != null ? Proxy.Credentials : Credentials;

						handler.Proxy = webProxy;
					}
				}

				handler.DefaultProxyCredentials = Credentials;
				// Explicit server credentials are applied only when default credentials are off,
				// so with UseDefaultCredentials true the handler authenticates as the current
				// user.
				if (Credentials != null && !UseDefaultCredentials) handler.Credentials = Credentials;
			} catch (Exception ex) {
				return new OperationResult(false, ex, null);
			}
		}

		#endregion

		#endregion

		#region "Execute_Web_Request"

		try
		{
			using (HttpClient httpClient = new HttpClient(handler)) {
				//Body
				String body = string.Format(Strings.GetString(346), WebUtility.UrlEncode(xml));
				HttpContent httpContent = new StringContent(body, Encoding.GetEncoding(Strings.GetString(338)), Strings.GetString(359));

				// Post the request
				var postTask = Task.Run(() => httpClient.PostAsync(new Uri(url), httpContent));
				if (!postTask.Wait(TimeoutMilliseconds)) { 
					throw new Exception(Strings.GetString(1665));
				}
				HttpResponseMessage httpResponse = postTask.Result;
				// A non-2xx status throws here and so reaches the catch with the body still
				// unread.
				httpResponse.EnsureSuccessStatusCode();

				var contentTask = Task.Run(() => httpResponse.Content.ReadAsStringAsync());
                if (!contentTask.Wait(TimeoutMilliseconds))
                {
                    throw new Exception(Strings.GetString(1665));
                }
                responseText = contentTask.Result;
            }
		} catch (Exception ex) {
			// responseText is assigned last in the try, so in these failure paths it is still
			// empty.
			return new OperationResult(false, ex, responseText);
		}

		#endregion

		return new OperationResult(true, null, responseText);
	}
}
