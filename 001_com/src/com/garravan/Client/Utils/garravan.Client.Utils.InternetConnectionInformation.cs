namespace com.garravan.Client.Utils
{
    using System.Net;
    using System.Net.Http;

    /// <summary>
    /// Represents basic Internet connection data
    /// </summary>
    public class InternetConnectionInformation
    {
        private bool isConnected;
        
        private string testUrl = pg.kqn(81947);
        
        private string proxyAddress = "";
        
        private int testTimeout = 10000;
        
        private IWebProxy proxy;
        
        private bool proxyAuthenticationRequired;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionInformation"/> class.
        /// </summary>
        public InternetConnectionInformation()
        {
            // Every constructor performs a blocking network request, waiting up to the timeout,
            // before returning.
            this.RunInitialTest();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionInformation"/> class.
        /// </summary>
        public InternetConnectionInformation(string testUrl)
        {
            // Each overload first resets fields to defaults, then overwrites them with the
            // arguments. The effective test URL is always the argument.
            this.testUrl = pg.kqn(82046);
            this.proxyAddress = "";
            this.testTimeout = 10000;
            this.testUrl = testUrl;
            this.RunInitialTest();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionInformation"/> class.
        /// </summary>
        public InternetConnectionInformation(string testUrl, int testTimeout)
        {
            this.testUrl = pg.kqn(81985);
            this.proxyAddress = "";
            this.testTimeout = 10000;
            this.testUrl = testUrl;
            this.testTimeout = testTimeout;
            this.RunInitialTest();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionInformation"/> class.
        /// </summary>
        public InternetConnectionInformation(string testUrl, int testTimeout, IWebProxy proxy)
        {
            this.testUrl = pg.kqn(82152);
            this.proxyAddress = "";
            this.testTimeout = 10000;
            this.testUrl = testUrl;
            this.testTimeout = testTimeout;
            this.proxy = proxy;
            this.RunInitialTest();
        }
        
        /// <summary>
        /// Gets whether the test request was successful
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
        }
        
        /// <summary>
        /// Gets or sets the IWebProxy object that will be used to perform the test request
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return this.proxy;
            }
            set
            {
                this.proxy = value;
            }
        }
        
        /// <summary>
        /// Gets whether a proxy server is required to process Internet requests
        /// </summary>
        public bool ProxyRequired
        {
            get
            {
                // The proxy address field is never assigned in this class, so this condition is
                // always true. The result then depends only on whether proxy authentication was
                // required.
                if (((this.proxy == null) | string.IsNullOrEmpty(this.proxyAddress)))
                {
                    if ((this.ProxyAuthenticationRequired == false))
                        return false;
                }
                return true;
            }
        }
        
        /// <summary>
        /// Gets whether the proxy server requires authentication
        /// </summary>
        public bool ProxyAuthenticationRequired
        {
            get
            {
                return this.proxyAuthenticationRequired;
            }
        }
        
        private void RunInitialTest()
        {
            this.RunTestRequest();
        }
        
        /// <summary>
        /// Performs a test request
        /// </summary>
        /// <returns>Value that declares whether the request was successful</returns>
        public bool RunTestRequest()
        {
            bool success = false;
            WebProxy webProxy = null;
            HttpClientHandler clientHandler = new HttpClientHandler();
            clientHandler.PreAuthenticate = true;
            clientHandler.UseProxy = true;
            if ((this.proxy != null))
            {
                webProxy = new WebProxy();
                // An explicit proxy is configured only when the supplied proxy does not return the
                // test URL itself, which would mean a bypass.
                if ((new System.Uri(this.testUrl) != proxy.GetProxy(new System.Uri(this.testUrl))))
                {
                    webProxy.Address = proxy.GetProxy(new System.Uri(this.testUrl));
                    webProxy.BypassProxyOnLocal = false;
                    webProxy.Credentials = proxy.Credentials;
                    clientHandler.Proxy = webProxy;
                }
                clientHandler.DefaultProxyCredentials = proxy.Credentials;
            }
            using (HttpClient httpClient = new HttpClient(clientHandler))
            {
                httpClient.Timeout = System.TimeSpan.FromMilliseconds(this.testTimeout);
                HttpResponseMessage httpResponse = null;
                try
                {
                    // This blocks on the async call. Timeout, DNS and HTTP error statuses all end
                    // up as a failure.
                    httpResponse = httpClient.GetAsync(testUrl).Result;
                    httpResponse.EnsureSuccessStatusCode();
                    success = true;
                }
                catch (System.Exception)
                {
                    // Only a 407 response sets the flag. A later successful test never clears it.
                    if ((httpResponse != null && httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
                        this.proxyAuthenticationRequired = true;
                }
            }
            this.isConnected = success;
            return success;
        }
    }
}
