/*
 * Describes one HTTP call (target URL, method, form parameters, encoding, proxy and timeout), and
 * Execute sends it synchronously through a new HttpClient. The call records the status code, body
 * text, any exception and a proxy-authentication flag on the instance. GET sends no body; any
 * other method posts the parameters URL-encoded. On a failed status the request may be repeated
 * once against a rewritten URL. Results stay on the object and are not reset between calls, so a
 * caller that reuses an instance reads values left by earlier runs unless it clears them.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net;

internal abstract class HttpRequestBase
{
    public HttpRequestBase(string requestUrl, HttpMethod requestMethod)
    {
        url = requestUrl;
        method = requestMethod;
    }

    private Encoding encoding = Encoding.UTF8;
    private string contentType = Strings.GetString(205);
    private string url;

    internal string Url
    {
        get => url;
        set => url = value;
    }

    private HttpMethod method;

    internal HttpMethod Method
    {
        get => method;
    }

    private Exception error;
    private readonly NameValueCollection parameters = new NameValueCollection();

    internal NameValueCollection Parameters
    {
        get => parameters;
    }

    /// <summary>
    /// Rebuilt from Parameters on every read, so changes to the collection appear in the next
    /// request.
    /// </summary>
    internal string EncodedParameters
    {
        get => EncodeParameters(Parameters);
    }

    /// <summary>
    /// For each key, writes the key, a separator and the escaped value, with another separator
    /// between pairs. Uri.EscapeDataString turns a space into %20. A key holding several values
    /// arrives as one comma-joined string, and a null value makes EscapeDataString throw.
    /// </summary>
    private string EncodeParameters(NameValueCollection values)
    {
        var builder = new StringBuilder();
        foreach (string key in values.Keys)
        {
            if (builder.Length > 0)
                builder.Append(Strings.GetString(239));
            builder.Append(key + Strings.GetString(233));
            builder.Append(Uri.EscapeDataString(values[key]));
        }

        return builder.ToString();
    }

    public virtual Encoding Encoding
    {
        get => encoding;
        set => encoding = value;
    }

    public virtual string ContentType
    {
        get => contentType;
        set => contentType = value;
    }

    public virtual Exception Error
    {
        get => error;
        set => error = value;
    }

    private IWebProxy proxy;

    public virtual IWebProxy Proxy
    {
        get => proxy;
        set => proxy = value;
    }

    private bool proxyAuthRequired;

    public virtual bool ProxyAuthRequired
    {
        get => proxyAuthRequired;
        set => proxyAuthRequired = value;
    }

    private string responseText = "";

    public virtual string ResponseText
    {
        get => responseText;
        set => responseText = value;
    }

    private bool redirectDisabled;

    public virtual bool RedirectDisabled
    {
        get => redirectDisabled;
        set => redirectDisabled = value;
    }

    private int responseCode;

    public virtual int ResponseCode
    {
        get => responseCode;
        set => responseCode = value;
    }

    /// <summary>
    /// Milliseconds; the default of 30000 gives HttpClient a 30-second limit.
    /// </summary>
    private int timeout = 30000;

    public virtual int Timeout
    {
        get => timeout;
        set => timeout = value;
    }

    private void ReadResponse(HttpResponseMessage response)
    {
        // When no response object exists because the request itself failed, the previous code and
        // text stay in place.
        if (response is null)
            return;
        ResponseCode = (int)response.StatusCode;
        // Decodes the body with the Encoding property, not any charset the server declares. The
        // call blocks until the stream is available.
        using (var reader = new System.IO.StreamReader(response.Content.ReadAsStreamAsync().Result, Encoding))
        {
            ResponseText = reader.ReadToEnd();
        }
    }

    private bool Send(string requestUrl) => SendRequest(requestUrl, true);

    private bool SendRequest(string requestUrl, bool allowSchemeSwitch)
    {
        bool result = true;
        WebProxy webProxy = null;
        HttpResponseMessage response = null;
        var handler = new HttpClientHandler();
        handler.PreAuthenticate = true;
        handler.UseProxy = true;
        try
        {
            // A proxy is set only when GetProxy returns an address different from this URI,
            // meaning the URI is not bypassed. The proxy's credentials are handed to the handler
            // in both cases.
            if (proxy is object)
            {
                webProxy = new WebProxy();
                var uri = new Uri(requestUrl);
                if (uri != proxy.GetProxy(uri))
                {
                    webProxy.Address = proxy.GetProxy(uri);
                    webProxy.BypassProxyOnLocal = false;
                    webProxy.Credentials = proxy.Credentials;
                    handler.Proxy = webProxy;
                }

                handler.DefaultProxyCredentials = proxy.Credentials;
            }

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromMilliseconds(Timeout);
                try
                {
                    if (Method == HttpMethod.Get)
                        response = client.GetAsync(requestUrl).GetAwaiter().GetResult();
                    else
                    {
                        var content = new StringContent(EncodedParameters, Encoding, Strings.GetString(235));
                        response = client.PostAsync(requestUrl, content).GetAwaiter().GetResult();
                    }

                    // A non-success status throws HttpRequestException here, which moves handling
                    // to the catch below with response still set.
                    response.EnsureSuccessStatusCode();
                    ReadResponse(response);
                    result = true;
                }
                catch (HttpRequestException requestException)
                {
                    // A 407 status sets ProxyAuthRequired so the caller can supply credentials and
                    // try again; Error is not set on this path.
                    if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        ProxyAuthRequired = true;
                        result = false;
                    }
                    else if (allowSchemeSwitch && !RedirectDisabled && requestUrl.StartsWith(Strings.GetString(5), StringComparison.OrdinalIgnoreCase))
                    {
                        // The prefix is matched without regard to case. The first eight characters
                        // are replaced with another prefix, and the call is repeated once with
                        // switching turned off so it cannot recurse further.
                        requestUrl = Strings.GetString(28) + requestUrl.Substring(8);
                        result = SendRequest(requestUrl, false);
                    }
                    else
                    {
                        // ReadResponse keeps the server's status code and error body, so callers
                        // can inspect the failure text.
                        result = false;
                        Error = requestException;
                        ReadResponse(response);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Timeouts arrive as TaskCanceledException rather than HttpRequestException and land
            // here, as do invalid URIs. None of these get the URL-rewrite retry.
            Error = ex;
            result = false;
        }

        return result;
    }

    public virtual bool Execute() => Send(Url);
}
