using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;

/// <summary>
/// A utility class that checks whether a web address can be reached,
/// optionally through a given proxy.
/// </summary>
internal class ConnectionProbe
{
	// primary determinant
	private bool isReachable = false;

	// proxy information 
	private IWebProxy proxy = null;

	// proxy authentication related
	private bool requiresProxyAuth = false;
	/// <summary>
	/// The constructors run the probe at once, so a network request happens during construction.
	/// </summary>
	private string targetUri = Strings.GetString(55036);
	private string proxyAccount = "";
	private int timeoutMilliseconds = 10000;

	/// <summary>
	/// Initialize a new instance of the class with the default address.
	/// </summary>
	public ConnectionProbe()
	{
		RunProbe();
	}

	/// <summary>
	/// Initialize a new instance of the class.
	/// </summary>
	/// <param name="strURI">The address to request.</param>
	public ConnectionProbe(string strURI)
	{
		targetUri = strURI;
		RunProbe();
	}

	/// <summary>
	/// Initialize a new instance of the class.
	/// </summary>
	/// <param name="strURI">The address to request.</param>
	/// <param name="iMS">The maximum time in milliseconds to wait for the request.</param>
	public ConnectionProbe(string strURI, int iMS)
	{
		targetUri = strURI;
		timeoutMilliseconds = iMS;
		RunProbe();
	}

	/// <summary>
	/// Initialize a new instance of the class.
	/// </summary>
	/// <param name="strURI">The address to request.</param>
	/// <param name="iMS">The maximum time in milliseconds to wait for the request.</param>
	/// <param name="iwpProxy">The proxy to use, if one is known.</param>
	public ConnectionProbe(string strURI, int iMS, IWebProxy iwpProxy)
	{
		targetUri = strURI;
		timeoutMilliseconds = iMS;
		proxy = iwpProxy;
		RunProbe();
	}
	// ==============

	// ******************
	// === PROPERTIES ===
	// ******************
	/// <summary>
	/// Gets a value that indicates if the last request succeeded.
	/// Call the Probe method to recompute this value.
	/// </summary>
	public bool IsReachable
	{
		get { return isReachable; }
	}

	/// <summary>
	/// Gets or sets the proxy used for the request.
	/// </summary>
	public IWebProxy Proxy
	{
		get { return proxy; }
		set { proxy = value; }
	}

	/// <summary>
	/// Determines if a proxy is in use.
	/// </summary>
	public bool UsesProxy
	{
		get
		{
			// With a proxy and no account set, this returns true only after an auth demand was
			// seen; proxyAccount is never assigned here.
			if ((proxy != null && !String.IsNullOrEmpty(proxyAccount)) || RequiresProxyAuth)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Gets a value that indicates if the last request was answered
	/// with a proxy authentication demand. Call the Probe method to
	/// recompute this value.
	/// </summary>
	public bool RequiresProxyAuth
	{
		get { return requiresProxyAuth; }
	}
	// ******************
	// = END PROPERTIES =
	// ******************



	// **********************
	// = METHODS  =
	// **********************
	private void RunProbe()
	{
		Probe();
	}

	/// <summary>
	/// Requests the address and records whether it succeeded.
	/// </summary>
	/// <returns>Value that indicates if the request succeeded.</returns>
	public bool Probe()
	{
		bool blnValue = false;
		WebProxy wpJustInCase = null;
		HttpClientHandler hcJustInCase = new HttpClientHandler();

		hcJustInCase.PreAuthenticate = true;
		hcJustInCase.UseProxy = true;

		if (proxy != null)
		{
			// setup for known proxy
			wpJustInCase = new WebProxy();

			// use the proxy only when it routes the address elsewhere
			if ((new Uri(targetUri)) != proxy.GetProxy(new Uri(targetUri)))
			{
				wpJustInCase.Address = proxy.GetProxy(new Uri(targetUri));
				wpJustInCase.BypassProxyOnLocal = false;
				wpJustInCase.Credentials = proxy.Credentials;

				hcJustInCase.Proxy = wpJustInCase;
			}

			// Credentials are passed on even when the explicit proxy is skipped.
			hcJustInCase.DefaultProxyCredentials = proxy.Credentials;
		}
	   
		using (HttpClient wrTest = new HttpClient(hcJustInCase))
		{
			HttpResponseMessage httpRequestMessage = null;
			wrTest.Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

			try
			{
				// Blocking on Result wraps failures in AggregateException; all are caught below.
				httpRequestMessage = wrTest.GetAsync(targetUri).Result;
				// A non-success status throws here, so httpRequestMessage is set when the catch
				// runs.
				httpRequestMessage.EnsureSuccessStatusCode();

				blnValue = true;
			}
			catch (Exception)
			{
				if (httpRequestMessage != null && httpRequestMessage.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
				{
					// requiresProxyAuth is never reset, so once true it stays true across later
					// probes.
					requiresProxyAuth = true;
				}
			}
		}

		// A timeout or any failure leaves this false.
		isReachable = blnValue;
		return blnValue;
	}

}
