/// <summary>
/// Transport for the floating-license service. Each call method (named as the call type, which
/// FloatingServiceCall invokes by name) sends to a different action and
/// returns the reply parsed as XML, or rethrows the transport failure.
/// </summary>
internal class ServiceTransport : HttpTransport
{
    /// <summary>
    /// Reads the service URL from resources. For a loopback URL, the UseDefaultCredentials setter
    /// turns default credentials on and also sets hasExplicitCredentials, so the flag is cleared
    /// only afterwards.
    /// </summary>
    public ServiceTransport()
    {
        ServiceUrl = PLUSManaged.Properties.Resources.QuaternaryMessage;
        if (IsLocalLoopback(ServiceUrl))
        {
            UseDefaultCredentials = true;
            hasExplicitCredentials = false;
        }
        else
        {
            hasExplicitCredentials = true;
        }
    }

    /// <summary>
    /// Posts to the open action and loads a successful reply with no XML resolver. A reply that is
    /// not XML makes LoadXml throw, and SendAndParse catches that like a transport failure. A
    /// failed post rethrows the exception stored in the TransportResult.
    /// </summary>
    public System.Xml.XmlNode OpenSession(string strMessage)
    {
        TransportResult objResult = PostRequest(strMessage, ResourceStrings2.Lookup(73974));
        if (objResult.Succeeded)
        {
            System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
            xmlResponse.XmlResolver = null;
            xmlResponse.LoadXml(objResult.ResponseText);
            return xmlResponse;
        }
        else
        {
            throw objResult.Failure;
        }
    }

    /// <summary>
    /// Same steps as OpenSession, posted to the poll action.
    /// </summary>
    public System.Xml.XmlNode PollSession(string strMessage)
    {
        TransportResult objResult = PostRequest(strMessage, ResourceStrings2.Lookup(73900));
        if (objResult.Succeeded)
        {
            System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
            xmlResponse.XmlResolver = null;
            xmlResponse.LoadXml(objResult.ResponseText);
            return xmlResponse;
        }
        else
        {
            throw objResult.Failure;
        }
    }

    /// <summary>
    /// Same steps as OpenSession, posted to the close action.
    /// </summary>
    public System.Xml.XmlNode CloseSession(string strMessage)
    {
        TransportResult objResult = PostRequest(strMessage, ResourceStrings2.Lookup(73798));
        if (objResult.Succeeded)
        {
            System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
            xmlResponse.XmlResolver = null;
            xmlResponse.LoadXml(objResult.ResponseText);
            return xmlResponse;
        }
        else
        {
            throw objResult.Failure;
        }
    }

    /// <summary>
    /// Same steps as OpenSession, posted to the check-in action.
    /// </summary>
    public System.Xml.XmlNode CheckinSession(string strMessage)
    {
        TransportResult objResult = PostRequest(strMessage, ResourceStrings2.Lookup(73839));
        if (objResult.Succeeded)
        {
            System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
            xmlResponse.XmlResolver = null;
            xmlResponse.LoadXml(objResult.ResponseText);
            return xmlResponse;
        }
        else
        {
            throw objResult.Failure;
        }
    }

    /// <summary>
    /// Same steps as OpenSession, posted to the checkout action.
    /// </summary>
    public System.Xml.XmlNode CheckoutSession(string strMessage)
    {
        TransportResult objResult = PostRequest(strMessage, ResourceStrings2.Lookup(73768));
        if (objResult.Succeeded)
        {
            System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
            xmlResponse.XmlResolver = null;
            xmlResponse.LoadXml(objResult.ResponseText);
            return xmlResponse;
        }
        else
        {
            throw objResult.Failure;
        }
    }
}
