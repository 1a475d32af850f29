using System.Xml;

namespace com.garravan.Client.WebService
{
    /// <summary>
    /// Provides a common interface for high-level web service wrappers.
    /// </summary>
    public interface IWebServiceCall
    {
        /// <summary>
        /// Creates the plain text portion of the request if applicable to the specific web service call.
        /// </summary>
        /// <returns>The plain text request.</returns>
        string GeneratePlainTextRequest();

        /// <summary>
        /// Evaluates the response from a web service call, updates the associated call properties, and returns the response as an XmlNode.
        /// </summary>
        /// <param name="response">The response from a server as an xml node.</param>
        /// <returns>true if the response was successfully decrypted and evaluated; otherwise false.</returns>
        bool ProcessResponse(ref XmlNode response);
    }
}
