using System.Runtime.CompilerServices;
using com.garravan.Client.Utils;
using System.Xml;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
    /// <summary>
    /// Provides the web services call necessary for Closing an existing open session with a network license.
    /// If successful, sets the <see cref="WebServiceCall.WebServiceResponse"/> property with the response document.
    /// No additional investigation on the response is needed on a CloseSession call.  such as calling
    /// <see cref="WebServiceCall.ProcessResponse(ref System.Xml.XmlNode)"/>.
    /// </summary>
    public class CloseSession : NetworkFloatingServiceCall
    {
        /* The CloseSession call has a different response format than other calls
		 * and isn't compatible with the parsing done in ProcessResponse(). */

        #region constructors
        /// <summary>
        /// Initializes a new <see cref="CloseSession"/> instance.
        /// </summary>
        /// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
        public CloseSession(AuthorEncryptionKey encryptionKey)
            : base(NetworkFloatingServiceCallType.CloseSession, new XmlNetworkFloatingService(), encryptionKey)
        { }

		/// <summary>
		/// Initializes a new <see cref="CloseSession"/> instance.
		/// </summary>
		/// <param name="client">An <see cref="XmlNetworkFloatingService"/> instance containing the
		/// proxy and firewall information if needed by this class.</param>
		/// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
		public CloseSession(XmlNetworkFloatingService client, AuthorEncryptionKey encryptionKey)
			: base(NetworkFloatingServiceCallType.CloseSession, client, encryptionKey)
		{ }
		#endregion constructors
	

		/// <summary>
		/// Skips the validation of the response format and assumes it's okay
		/// because all CloseSession responses are apparently okay.
		/// </summary>
		public override bool ValidateWebServiceResponseFormat(XmlNode response)
        {
            // With this override, ProcessResponse no longer fails with 9026 when XmlResult is
            // missing or empty. Decryption, the result code check and the session code check still
            // run.
            return true;
        }
	}
}
