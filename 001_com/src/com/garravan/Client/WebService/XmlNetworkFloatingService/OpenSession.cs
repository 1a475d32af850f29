using com.garravan.Client.Licensing;
using System.Runtime.CompilerServices;
using com.garravan.Client.Utils;
using System.Xml;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
    /// <summary>
    /// Provides the web services call necessary for making a first time or new call to an existing network license.
    /// If successful, sets the <see cref="WebServiceCall.WebServiceResponse"/>
    /// property with the response document. Also call <see cref="WebServiceCall.ProcessResponse(ref System.Xml.XmlNode)"/>
    /// to check the validity of the response.
    /// </summary>
    public class OpenSession : NetworkFloatingServiceCall
    {
        #region constructors
        /// <summary>
        /// Initializes a new <see cref="OpenSession"/> instance.
        /// </summary>
        /// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
        public OpenSession(AuthorEncryptionKey encryptionKey)
            : base(NetworkFloatingServiceCallType.OpenSession, new XmlNetworkFloatingService(), encryptionKey)
        { }

		/// <summary>
		/// Initializes a new <see cref="OpenSession"/> instance.
		/// </summary>
		/// <param name="client">An <see cref="XmlNetworkFloatingService"/> instance containing the
		/// proxy and firewall information if needed by this class.</param>
		/// <param name="encryptionKey">An <see cref="AuthorEncryptionKey"/> instance.</param>
		public OpenSession(XmlNetworkFloatingService client, AuthorEncryptionKey encryptionKey)
			: base(NetworkFloatingServiceCallType.OpenSession, client, encryptionKey)
		{ }
		#endregion constructors
	}
}
