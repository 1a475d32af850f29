using System.Runtime.CompilerServices;
using com.garravan.Client.Utils;
using System.Xml;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
    /// <summary>
    /// Provides the web services call necessary for checking in a session back to the network
    /// or for aborting a non-daemon call. If successful, sets the <see cref="WebServiceCall.WebServiceResponse"/>
    /// property with the response document. Also call <see cref="WebServiceCall.ProcessResponse(ref System.Xml.XmlNode)"/>
    /// to check the validity of the response.
    /// </summary>
    public class CheckinSession : NetworkFloatingServiceCall
    {
        #region constructors
        /// <summary>
        /// Initializes a new <see cref="CheckinSession"/> instance.
        /// </summary>
        /// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
        public CheckinSession(AuthorEncryptionKey encryptionKey)
            : base(NetworkFloatingServiceCallType.CheckinSession, new XmlNetworkFloatingService(), encryptionKey)
        { }

		/// <summary>
		/// Initializes a new <see cref="CheckinSession"/> instance.
		/// </summary>
		/// <param name="client">An <see cref="XmlNetworkFloatingService"/> instance containing the
		/// proxy and firewall information if needed by this class.</param>
		/// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
		public CheckinSession(XmlNetworkFloatingService client, AuthorEncryptionKey encryptionKey)
			: base(NetworkFloatingServiceCallType.CheckinSession, client, encryptionKey)
		{ }
		#endregion constructors
	}
}
