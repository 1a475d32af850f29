/*
 * Checks whether an HTTP GET to a URL succeeds, optionally through a given IWebProxy. It records
 * whether the last check passed and whether the server asked for proxy authentication. Every
 * constructor runs the check at once through doConstruction, so results are ready as soon as the
 * object exists; TestConnection can be called again later to refresh them.
 */
using System;
using System.Net;
using System.Net.Http;

internal class ProxyDetector
{

    /// <summary>
    /// TestConnection passes this value to TimeSpan.FromMilliseconds, so 10000 means ten seconds
    /// despite the field name.
    /// </summary>
    private int protectedTimeoutSeconds = 10000; /// 10 seconds.

    private string protectedUrl = ResourceStrings2.Lookup(90130);
    private string protectedForm = "";

    private IWebProxy protectedProxy;

    private bool protectedReplied = false;
    private bool protectedLogonRequired = false;


    #region "Constructors"
    public ProxyDetector()
    {
        doConstruction();
    }

    public ProxyDetector(string url)
    {
        
        protectedUrl = ResourceStrings2.Lookup(90165);
        protectedForm = "";
        protectedTimeoutSeconds = 10000; /// 10 seconds.
        protectedUrl = url;
        doConstruction(); 

    }

    public ProxyDetector(string url, int timeout)
    {
        
        protectedUrl = ResourceStrings2.Lookup(92126);
        protectedForm = "";
        protectedTimeoutSeconds = 10000; /// 10 seconds.
        protectedUrl = url;
        protectedTimeoutSeconds = timeout;
        doConstruction(); 
    }

    public ProxyDetector(string url, int timeout, IWebProxy proxy)
    {
        
        protectedUrl = ResourceStrings2.Lookup(92155);
        protectedForm = "";
        protectedTimeoutSeconds = 10000; /// 10 seconds.
        protectedUrl = url;
        protectedTimeoutSeconds = timeout;
        protectedProxy = proxy;
        doConstruction();
    }
    #endregion

    #region "Public Properties"
    public bool LastCheckPassed
    {
        get
        {
            return protectedReplied;
        }
    }


    public IWebProxy Proxy
    {
        get
        {
            return protectedProxy;
        }
        set
        {
            protectedProxy = value;
        }
    }

    public bool UseProxy
    {
        get
        {
            // Returns false only when the proxy or the form is missing and no proxy authentication
            // was demanded. Since protectedForm is only ever set to an empty string here, the
            // result follows ProxyAuthRequired.
            if (protectedProxy == null || string.IsNullOrEmpty(protectedForm))
            {
                if (false == ProxyAuthRequired)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public bool ProxyAuthRequired
    {
        get
        {
            return protectedLogonRequired;
        }
    }
    #endregion

    #region "Private Methods"
    private void doConstruction()
    {
        

        TestConnection();

    }


    public bool TestConnection()
    {
        bool returnSuccessful = false;
        HttpClientHandler hM = new HttpClientHandler();
        hM.PreAuthenticate = true;
        hM.UseProxy = true;

        if (protectedProxy != null)
        {
            WebProxy pF = new WebProxy();
            // If the proxy maps the URL to itself, no explicit WebProxy is set and the handler
            // keeps its default proxy; the proxy's credentials are still used as
            // DefaultProxyCredentials.
            if (new Uri(protectedUrl) != protectedProxy.GetProxy(new Uri(protectedUrl)))
            {
                pF.Address = protectedProxy.GetProxy(new Uri(protectedUrl));
                pF.BypassProxyOnLocal = false;
                pF.Credentials = protectedProxy.Credentials;
                hM.Proxy = pF;
            }
            hM.DefaultProxyCredentials = protectedProxy.Credentials;



        }
        
        using (HttpClient liveCheckReq = new HttpClient(hM))
        {
            
            HttpResponseMessage responseMessage = null;
            liveCheckReq.Timeout = TimeSpan.FromMilliseconds(protectedTimeoutSeconds);

            try
            {
                // Blocks on the async call. A transport error or timeout leaves responseMessage
                // null, while a non-success status throws from EnsureSuccessStatusCode with
                // responseMessage set, so a 407 reply sets protectedLogonRequired.
                responseMessage = liveCheckReq.GetAsync(protectedUrl).Result;
                responseMessage.EnsureSuccessStatusCode();
                returnSuccessful = true;
            }
            catch (Exception)
            {
                if (responseMessage != null)
                {
                    // This is the only place the flag changes and it is never reset, so it stays
                    // true after a later successful check.
                    if (responseMessage.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        protectedLogonRequired = true;
                }
            }

        }
        protectedReplied = returnSuccessful;
        return returnSuccessful;
    }
    #endregion
}
