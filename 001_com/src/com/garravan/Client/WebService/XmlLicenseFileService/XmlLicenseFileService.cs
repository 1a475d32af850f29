namespace com.garravan.Client.WebService.XmlLicenseFileService
{
	/// <summary>
	/// A client side implementation of the GarraVan Xml License File
	/// </summary>
	public class XmlLicenseFileService : XmlWebService
	{
		/// <summary>
		/// Initializes a new instance of the XmlLicenseFileService class.
		/// </summary>
		public XmlLicenseFileService()
		{
			// Local file-system endpoints use default credentials; any other endpoint is marked as
			// set explicitly.
			Url = PLUSManaged.Properties.Resources.sIntWebSvcLoc_LicenseFileService;
			if (IsLocalFileSystemWebService(Url))
			{
				UseDefaultCredentials = true;
				m_UseDefaultCredentialsSetExplicitly = false;
			}
			else
			{
				m_UseDefaultCredentialsSetExplicitly = true;
			}
		}

		/// <summary>
		/// Executes the Get License File web service
		/// </summary>
		/// <param name="xml">The secure xml envelope containing the RSA encrypted and digitally signed XML request</param>
		/// <returns>The secure xml envelope containing the encrypted and digitally signed response from the web service</returns>
		public System.Xml.XmlNode GetLicenseFile(string xml)
		{
			// On failure the service error is thrown; on success the reply is loaded with no
			// resolver.
			com.garravan.Client.Utils.ExecuteWebServiceResult response = ExecuteWebService(xml, Resources.sIntWebSvcAction_GetLicenceFile);

			if (response.bSuccess)
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(response.responseText);
				return xmlDoc;
			}
			throw response.webSvcError;
		}
	}
}
