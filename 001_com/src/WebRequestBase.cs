/*
 * Sends one HTTP request through HttpClient and records the outcome in its own properties instead
 * of throwing. Execute calls GetResponse with the current Url. A GET sends no body; any other
 * Method posts Parameters, URL-encoded by DataToUrlEncodedList. DoResponse copies the status code
 * and body text into StatusCode and ResponseBody. On failure the result is false and LastError
 * holds the exception, except after a proxy-authentication refusal, which sets RequiresProxyAuth
 * instead.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net;

internal abstract class WebRequestBase
{
	private string _url = "";
	private System.Text.Encoding  _enc = System.Text.Encoding.UTF8;
	private Exception _exception;
	private ConnectionState _method;
	private System.Collections.Specialized.NameValueCollection _data = new System.Collections.Specialized.NameValueCollection();
	private string _contentType = ResourceStrings2.Lookup(76909);
	private IWebProxy _proxy;
	private bool _authenticationRequired;
	private string _response = "";
	private bool _redirect;
	private int _http_code;
	/// <summary>
	/// Timeout in milliseconds, applied to HttpClient.Timeout on each call. The default of 30000 is
	/// 30 seconds.
	/// </summary>
	private int _timeOut = 30000;
	
	public WebRequestBase(string url, ConnectionState method)
	{
		_url = url;
		_method = method;
	}

	internal string Url {
		get { return _url; }
		set { _url = value; }
	}

	internal ConnectionState Method {
		get { return _method; }
	}

	internal System.Collections.Specialized.NameValueCollection Parameters {
		get { return _data; }
	}

	internal string EncodedParameters {
		get { return DataToUrlEncodedList(Parameters); }
	}

	public virtual Encoding Encoding {
		get { return _enc; }
		set { _enc = value; }
	}

	public virtual String ContentType {
		get { return _contentType; }
		set { _contentType = value; }
	}

	public virtual System.Exception LastError {
		get { return _exception; }
		set { _exception = value; }
	}

	public virtual System.Net.IWebProxy Proxy {
		get { return _proxy; }
		set { _proxy = value; }
	}

	public virtual bool RequiresProxyAuth {
		get { return _authenticationRequired; }
		set { _authenticationRequired = value; }
	}

	public virtual string ResponseBody {
		get { return _response; }
		set { _response = value; }
	}

	public virtual bool DisableHttpFallback {
		get { return _redirect; }
		set { _redirect = value; }
	}

	public virtual int StatusCode {
		get { return _http_code; }
		set { _http_code = value; }
	}

	public virtual int TimeoutMilliseconds {
		get { return _timeOut; }
		set { _timeOut = value; }
	}

	private String DataToUrlEncodedList(System.Collections.Specialized.NameValueCollection requestParams)
	{
		StringBuilder p =new StringBuilder();
		foreach(string key in requestParams.Keys) 
		{
			// Keys are appended as they are, while values go through Uri.EscapeDataString. A null
			// value makes EscapeDataString throw ArgumentNullException. A key added several times
			// is read back as one comma-joined value.
			if (p.Length > 0) p.Append(ResourceStrings2.Lookup(74492));
			p.Append(key + ResourceStrings2.Lookup(74360));
			p.Append(Uri.EscapeDataString(requestParams[key]));
		}
		return p.ToString();
	}

	private void DoResponse(System.Net.Http.HttpResponseMessage hres)
	{
		if (hres == null) return;
		StatusCode = (int)hres.StatusCode;
		// .Result blocks the calling thread until the body stream is available.
		using (var resStream = new StreamReader(hres.Content.ReadAsStreamAsync().Result, Encoding))
		{
			ResponseBody = resStream.ReadToEnd(); 
		}
	}
	
	private bool GetResponse(string url)
	{
		return GetResponse(url, true);
	}

	private bool GetResponse(string url, bool SetNonSecure)
	{
		bool res = true;
		WebProxy wproxy = null;
		HttpResponseMessage hres = null;

		HttpClientHandler hcHandler = new HttpClientHandler();
		hcHandler.PreAuthenticate = true;
		hcHandler.UseProxy = true;

		try
		{
			if (_proxy != null)
			{
				wproxy = new WebProxy();
				// An explicit proxy is set only when GetProxy returns a URI other than the target.
				// A bypassed target comes back as itself, and the handler then keeps its default
				// proxy.
				if (new Uri(url) != _proxy.GetProxy(new Uri(url)))
				{
					wproxy.Address = _proxy.GetProxy(new Uri(url));
					wproxy.BypassProxyOnLocal = false;
					wproxy.Credentials = _proxy.Credentials;
					hcHandler.Proxy = wproxy;
				}
				hcHandler.DefaultProxyCredentials = _proxy.Credentials;
			}

			using (var hclient = new HttpClient(hcHandler))
			{
				hclient.Timeout = TimeSpan.FromMilliseconds(TimeoutMilliseconds);
				try
				{
					if (Method == ConnectionState.Get)
					{
						hres = hclient.GetAsync(url).Result;
					}
					else
					{
						var httpContent = new StringContent(EncodedParameters, Encoding, ResourceStrings2.Lookup(74356));
						hres = hclient.PostAsync(url, httpContent).Result;
					}
					// A non-2xx status throws HttpRequestException here with hres already set, so
					// the catch can record that status and body. Transport failures and timeouts
					// inside .Result arrive wrapped in AggregateException, so they reach the outer
					// catch and skip the fallback.
					hres.EnsureSuccessStatusCode();
					DoResponse(hres);
					res = true;
				}
				catch (HttpRequestException herr)
				{
					if (hres != null &&
					    hres.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
					{
						RequiresProxyAuth = true;
						res = false;
					}
					else
					{
						if (
							SetNonSecure &&
							!DisableHttpFallback &&
							url.StartsWith(ResourceStrings2.Lookup(74286), StringComparison.OrdinalIgnoreCase))
						{
							// Drops the first 8 characters of the URL, prepends another prefix and
							// retries. Passing false blocks a second fallback, so the recursion
							// goes at most one level deep.
							url = ResourceStrings2.Lookup(74186) + url.Substring(8);
							res = GetResponse(url, false);
						}
						else
						{
							res = false;
							LastError = herr;
							DoResponse(hres);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			LastError = ex;
			res = false;
		}

		return res;
	}

	public virtual bool Execute()
	{
		return GetResponse(Url);
	}
}
