using com.garravan.Client.Utils;

namespace com.garravan.Client.WebService.XmlLicenseService
{
	/// <summary>
	/// Provides a client side implementation of the Register Web Service's update mode
	/// </summary>
	public class UpdateRegistration: Register
	{
		/// <summary>
		/// Initializes a new instance of the UpdateRegistration class
		/// </summary>
		public UpdateRegistration() : base(Resources.sIntWebSvcAction_Update, Resources.sIntWebSvcDefault_Update, new XmlLicenseService(), (AuthorEncryptionKey)null)
		{}

		/// <summary>
		/// Initializes a new instance of the UpdateRegistration class
		/// </summary>
		/// <param name="client">A concrete instance of a LicenseService class</param>
		public UpdateRegistration(XmlLicenseService client) : base(Resources.sIntWebSvcAction_Update, Resources.sIntWebSvcDefault_Update, client, (AuthorEncryptionKey)null)
		{}
	}
}
