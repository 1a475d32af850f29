using com.garravan.Client.Utils;

namespace com.garravan.Client.WebService.XmlNetworkFloatingService
{
	/// <summary>
	/// Poll Session
	/// </summary>
	public class PollSession : NetworkFloatingServiceCall
	{
		/// <summary>
		/// Constructor that uses a new client and the specified Author Encryption Key.
		/// </summary>
		/// <param name="encryptionKey">The Author Encryption Key instance</param>
		public PollSession(AuthorEncryptionKey encryptionKey) : base(NetworkFloatingServiceCallType.PollSession, new XmlNetworkFloatingService(), encryptionKey)
		{}

		/// <summary>
		/// Override of the Constructor to use an instantiated client and to specify the Author Encryption Key.
		/// </summary>
		/// <param name="client">The instantiated client.</param>
		/// <param name="encryptionKey">The Author Encryption Key instance</param>
		public PollSession(XmlNetworkFloatingService client, AuthorEncryptionKey encryptionKey) : base(NetworkFloatingServiceCallType.PollSession, client, encryptionKey)
		{}
	}
}
