using System.Runtime.CompilerServices;
using com.garravan.Client.Utils;
using System.Xml;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
    /// <summary>
    /// Provides the web services call necessary for pulling or "Checking out a session" from a daemon
    /// network license. If successful, sets the <see cref="WebServiceCall.WebServiceResponse"/>
    /// property with the response document. Also call <see cref="WebServiceCall.ProcessResponse(ref System.Xml.XmlNode)"/>
    /// to check the validity of the response.
    /// </summary>
    public class CheckoutSession : NetworkFloatingServiceCall
    {
        #region constructors
        /// <summary>
        /// Initializes a new <see cref="CheckoutSession"/> instance.
        /// </summary>
        /// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
        public CheckoutSession(AuthorEncryptionKey encryptionKey)
            : base(NetworkFloatingServiceCallType.CheckoutSession, new XmlNetworkFloatingService(), encryptionKey)
        { }

		/// <summary>
		/// Initializes a new <see cref="CheckoutSession"/> instance.
		/// </summary>
		/// <param name="client">An <see cref="XmlNetworkFloatingService"/> instance containing the
		/// proxy and firewall information if needed by this class.</param>
		/// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
		public CheckoutSession(XmlNetworkFloatingService client, AuthorEncryptionKey encryptionKey)
			: base(NetworkFloatingServiceCallType.CheckoutSession, client, encryptionKey)
		{ }
		#endregion constructors
	}
}
