namespace com.garravan.Client.WebService.XmlActivationService
{
    using System.Xml;
    
    /// <summary>
    /// Represents the Web Service that <see cref="WebServiceCall" /> objects communicate with
    /// </summary>
    public class XmlActivationService : XmlWebService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlActivationService"/> class.
        /// </summary>
        public XmlActivationService()
        {
            // The local-file-system check decides credential handling. Local URLs use default
            // credentials and leave the flag unset, so later code may override it; remote URLs
            // mark the setting as explicit.
            this.Url = PLUSManaged.Properties.Resources.lnr;
            if ((IsLocalFileSystemWebService(this.Url) == true))
            {
                this.UseDefaultCredentials = true;
                this.m_UseDefaultCredentialsSetExplicitly = false;
            }
            else
                this.m_UseDefaultCredentialsSetExplicitly = true;
        }

        /// <summary>
        /// Calls the real web service Web Service funcion ActivateInstallation()
        /// </summary>
        /// <param name="xml">XML to send to the web service</param>
        /// <returns>Processed response provided by the web service. Data is held in the <i>XmlResponse</i> node</returns>
        public System.Xml.XmlNode ActivateInstallation(string xml)
        {
            // A failed transport result is rethrown as its exception. On success, the payload is
            // parsed into a new document, and malformed XML throws from LoadXml.
            mg retVal = this.hps(xml, pg.kqn(85748));
            if (retVal.lrk)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(retVal.lrm);
                return doc;
            }
            else
                throw retVal.lrl;
        }

        /// <summary>
        /// Calls the real web service Web Service funcion ActivateInstallationLicenseFile()
        /// </summary>
        /// <param name="xml">XML to send to the web service</param>
        /// <returns>Processed response provided by the web service. Data is held in the <i>XmlResponse</i> node</returns>
        public System.Xml.XmlNode ActivateInstallationLicenseFile(string xml)
        {
            mg retVal = this.hps(xml, pg.kqn(85697));
            if (retVal.lrk)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(retVal.lrm);
                return doc;
            }
            else
                throw retVal.lrl;
        }

        /// <summary>
        /// Calls the real web service Web Service funcion CheckInstallationStatus()
        /// </summary>
        /// <param name="xml">XML to send to the web service</param>
        /// <returns>Processed response provided by the web service. Data is held in the <i>XmlResponse</i> node</returns>
        public System.Xml.XmlNode CheckInstallationStatus(string xml)
        {
            mg retVal = this.hps(xml, pg.kqn(94747));
            if (retVal.lrk)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(retVal.lrm);
                return doc;
            }
            else
                throw retVal.lrl;
        }

        /// <summary>
        /// Calls the real web service Web Service funcion DeactivateInstallation()
        /// </summary>
        /// <param name="xml">XML to send to the web service</param>
        /// <returns>Processed response provided by the web service. Data is held in the <i>XmlResponse</i> node</returns>
        public System.Xml.XmlNode DeactivateInstallation(string xml)
        {
            mg retVal = this.hps(xml, pg.kqn(94819));
            if (retVal.lrk)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(retVal.lrm);
                return doc;
            }
            else
                throw retVal.lrl;
        }

        /// <summary>
        /// Calls the real web service Web Service funcion DecrementLicenseCounter()
        /// </summary>
        /// <param name="xml">XML to send to the web service</param>
        /// <returns>Processed response provided by the web service. Data is held in the <i>XmlResponse</i> node</returns>
        public System.Xml.XmlNode DecrementLicenseCounter(string xml)
        {
            mg retVal = this.hps(xml, pg.kqn(94794));
            if (retVal.lrk)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(retVal.lrm);
                return doc;
            }
            else
                throw retVal.lrl;
        }
    }
}
