/// <summary>
/// Posts one form-encoded message to a service action over HTTP and returns the reply text or the
/// failure as a TransportResult. The properties only store settings. PostRequest reads them on each
/// call to build a new handler and client, so a change takes effect on the next post. Errors from
/// proxy setup, sending or reading come back in the TransportResult instead of being thrown.
/// </summary>
internal class HttpTransport
{
    /// <summary>
    /// hasExplicitCredentials is set by the UseDefaultCredentials setter; ServiceTransport's
    /// constructor clears it again for loopback URLs.
    /// </summary>
    protected bool useDefaultCredentials;
    protected bool hasExplicitCredentials;
    private bool m_bNetAllowAutoRedirect;
    private System.Net.IWebProxy m_objProxy;
    private System.Net.ICredentials m_objCredentials;
    private bool m_bNetPreAuthenticate;
    private string m_strURL = string.Empty;
    /// <summary>
    /// Applied separately to the send wait and the read wait, so the default 10000 ms allows up to
    /// about 20 s per request.
    /// </summary>
    private int m_nSendTimeout = 10000;
    /// <summary>Property ServiceUrl (System.String) </summary>

    public string ServiceUrl
    {
        get
        {
            return m_strURL;
        }
        set
        {
            m_strURL = value;
        }
    }
    /// <summary>Property AllowAutoRedirect (System.Boolean) </summary>

    public bool AllowAutoRedirect
    {
        get
        {
            return m_bNetAllowAutoRedirect;
        }
        set
        {
            m_bNetAllowAutoRedirect = value;
        }
    }
    /// <summary>Property Proxy (System.Net.IWebProxy) </summary>

    public System.Net.IWebProxy Proxy
    {
        get
        {
            return m_objProxy;
        }

        set
        {
            m_objProxy = value;
        }
    }
    /// <summary>Property Credentials (System.Net.ICredentials) </summary>

    public System.Net.ICredentials Credentials
    {
        get
        {
            return m_objCredentials;
        }

        set
        {
            m_objCredentials = value;
        }
    }
    /// <summary>Property PreAuthenticate (System.Boolean) </summary>

    public bool PreAuthenticate
    {
        get
        {
            return m_bNetPreAuthenticate;
        }

        set
        {
            m_bNetPreAuthenticate = value;
        }
    }
    /// <summary>Property TimeoutMilliseconds (System.Int32) </summary>

    public int TimeoutMilliseconds
    {
        get
        {
            return m_nSendTimeout;
        }

        set
        {
            m_nSendTimeout = value;
        }
    }
    /// <summary>Property UseDefaultCredentials (System.Boolean) </summary>

    public bool UseDefaultCredentials
    {
        get
        {
            return useDefaultCredentials;
        }

        // Any assignment, even of false, also marks the credentials as explicitly chosen.
        set
        {
            useDefaultCredentials = value;
            hasExplicitCredentials = true;
        }
    }

    /// <summary>
    /// True only for a non-empty URL whose port is 1024 or above and whose host matches a looked-up
    /// name, ignoring case. For example, a URL on port 80 gives false whatever its host. A
    /// non-empty string that is not an absolute URI makes the Uri constructor throw.
    /// </summary>
    public bool IsLocalLoopback(string strUrl)
    {
        if (string.IsNullOrEmpty(strUrl))
        {
            return false;
        }

        System.Uri objUri = new System.Uri(strUrl);
        if (objUri.Port >= 1024)
        {
            if (string.Compare(objUri.Host, ResourceStrings2.Lookup(74362), System.StringComparison.OrdinalIgnoreCase) == 0)
                return true;
        }

        return false;
    }

    internal virtual TransportResult PostRequest(string strMessageProcessed, string strSOAPAction)
    {
        string strResponse = string.Empty;

        // A looked-up format combines ServiceUrl with the action, so each ServiceTransport method
        // reaches its own address.
        string strUrl = string.Format(ResourceStrings2.Lookup(74262), ServiceUrl, strSOAPAction);

        System.Net.Http.HttpClientHandler objHandler = new System.Net.Http.HttpClientHandler();
        objHandler.PreAuthenticate = PreAuthenticate;
        objHandler.UseDefaultCredentials = UseDefaultCredentials;
        objHandler.AllowAutoRedirect = AllowAutoRedirect;

        // Proxy and credential setup runs only when at least one of the two is set; with neither,
        // the handler keeps its defaults.
        if ((m_objProxy != null) || (m_objCredentials != null))
        {
            try
            {
                if (m_objProxy != null)
                {
                    System.Net.WebProxy objWebProxy = new System.Net.WebProxy();
                    // A proxy address equal to the target URL is treated as no proxy; only a
                    // different address is wrapped in a WebProxy and attached.
                    if (new System.Uri(strUrl) != m_objProxy.GetProxy(new System.Uri(strUrl)))
                    {
                        objWebProxy.Address = m_objProxy.GetProxy(new System.Uri(strUrl));
                        objWebProxy.BypassProxyOnLocal = false;
                        objWebProxy.UseDefaultCredentials = UseDefaultCredentials;
                        // Credentials on the supplied proxy are used first; otherwise the
                        // transport's own Credentials also go to the proxy.
                        objWebProxy.Credentials = m_objProxy.Credentials != null ? m_objProxy.Credentials : Credentials;

                        objHandler.Proxy = objWebProxy;
                    }
                }
                objHandler.DefaultProxyCredentials = Credentials;
                if (m_objCredentials != null)
                    objHandler.Credentials = m_objCredentials;
            }
            catch (System.Exception ex)
            {
                // Setup errors return before any request is sent, with no response text.
                return new TransportResult(false, ex, null);
            }
        }

        try
        {
            // Disposing the client also disposes the handler built above, so both live for this
            // one call only.
            using (System.Net.Http.HttpClient objClient = new System.Net.Http.HttpClient(objHandler))
            {
                // The message is URL-encoded and placed in a looked-up body format; the content's
                // encoding name and media type also come from lookups.
                string strBody = string.Format(ResourceStrings2.Lookup(74297), System.Net.WebUtility.UrlEncode(strMessageProcessed));
                System.Net.Http.StringContent objContent = new System.Net.Http.StringContent(strBody, System.Text.Encoding.GetEncoding(ResourceStrings2.Lookup(74289)), ResourceStrings2.Lookup(74178));

                // PostAsync runs on the thread pool and is waited on for at most the timeout. When
                // the wait expires, an exception with a looked-up message is thrown and caught
                // below.
                var taskPost = System.Threading.Tasks.Task.Run(() => objClient.PostAsync(new System.Uri(strUrl), objContent));
                if (!taskPost.Wait(m_nSendTimeout))
                {
                    throw new System.Exception(ResourceStrings2.Lookup(74046));
                }

                var objResponse = taskPost.Result;

                // A non-success HTTP status throws here, so the body of an error reply is never
                // read.
                objResponse.EnsureSuccessStatusCode();

                var taskRead = System.Threading.Tasks.Task.Run(() => objResponse.Content.ReadAsStringAsync());
                if (!taskRead.Wait(m_nSendTimeout))
                {
                    throw new System.Exception(ResourceStrings2.Lookup(74046));
                }
                strResponse = taskRead.Result;
            }
        }
        catch (System.Exception ex)
        {
            // strResponse is assigned only after the body has been read, so a failed result
            // carries an empty string.
            return new TransportResult(false, ex, strResponse);
        }

        return new TransportResult(true, null, strResponse);
    }
}
