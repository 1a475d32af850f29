namespace com.garravan.Client.WebService
{
    /// <summary>
    /// Lists all valid HTTP methods to use for web form calls supplied by the AutomationClientWebFormCall class.
    /// </summary>
    public enum WebFormCallHttpMethod
    {
        /// <summary>
        /// Use the HTTP GET method.
        /// </summary>
        Get,

        /// <summary>
        /// Use the HTTP POST method.
        /// </summary>
        Post
    }
}
