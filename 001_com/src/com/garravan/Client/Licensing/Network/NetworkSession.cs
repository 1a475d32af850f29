using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using com.garravan.Client.Encryption;
using com.garravan.Client.Utils;
using com.garravan.Client.WebService.XmlNetworkFloatingService;

namespace com.garravan.Client.Licensing.Network
{
    /// <summary>   
    /// helper class for the easy management of a network component of a software license.
    /// </summary>
    /// <example>   
    /// To use this class, create an instance of the NetworkSession class at the start of your application, and call the OpenSession method to check out a floating network license.  Call the PollSession method periodically or when the application needs to validate access to the application or report data usage.  Call the CloseSession method when the application shuts down or not using the application to check the license back in.
    /// </example>
    public class NetworkSession
    {
        /// <summary>
        /// This stays null until a certificate is loaded from file or a service call succeeds.
        /// PollSession, CloseSession, CheckoutSession and CheckinSession fail with 9208 while it is
        /// null.
        /// </summary>
        NetworkSessionCertificate m_certificate = null;
        AuthorEncryptionKey m_encryptionKeys = null;
        FileLock m_certificateLock;
        bool m_alwaysSaveCertificate = false;

        bool m_useEncryption = true;
        bool m_useSignatures = true;
        string m_licenseCertificatePath = string.Empty;
        LicenseError m_lastError = new LicenseError(0);
        List<SystemIdentifierAlgorithm> m_systemIdentifierAlgorithms = new List<SystemIdentifierAlgorithm>();
        List<SystemIdentifier> m_currentSystemIdentifiers = new List<SystemIdentifier>();

        /// <summary>   
        /// Constructor for the NetworkSession class.
        /// </summary>
        /// <param name="encryptionKey">An AuthorEncryptionKey object to retrieve the decryption key.</param>
        /// <param name="useEncryption">Whether the XML web service requests / responses should be encrypted.</param>
        /// <param name="useSignatures">Whether the digital signature should be created for XML web service requests / responses.</param>
        /// <param name="identifierAlgorithms">A list of the System Identifier Algorithms that should be used to generate the current system identifiers.</param>
        /// <param name="certificatePath">The path to store the certificate.</param>
        /// <param name="loadCertificateFromFile">Whether to attempt to load the certificate from the certificatePath specified.</param>
        public NetworkSession(AuthorEncryptionKey encryptionKey, bool useEncryption, bool useSignatures, List<SystemIdentifierAlgorithm> identifierAlgorithms, string certificatePath, bool loadCertificateFromFile)
        {
            m_useEncryption = useEncryption;
            m_useSignatures = useSignatures;
            m_systemIdentifierAlgorithms = identifierAlgorithms;
            m_licenseCertificatePath = certificatePath;
            // The lock is tied to the constructor path. Certificate.CertificatePath used later may
            // point to a different file.
            m_certificateLock = new FileLock(certificatePath);

            // Identifiers are gathered once here. Call InitializeCurrentIdentifiers again if the
            // machine state changes.
            InitializeCurrentIdentifiers();

            m_encryptionKeys = encryptionKey;
            
            // see if we need to load the certificate from a file
            if (loadCertificateFromFile)
            {
                // A load failure is recorded but does not throw. m_certificate stays non-null, so
                // later calls still use it.
                m_certificate = new NetworkSessionCertificate(m_encryptionKeys, certificatePath, useEncryption, useSignatures);
                if (m_certificate.LastError.ErrorNumber != 0)
                    m_lastError = m_certificate.LastError;
            }
        }

        /// <summary>
        /// This method will open a floating network session for the Software Key license loaded. 
        /// </summary>
        /// <param name="licenseId">The ID of the license to open from the LicenseID element in the license file.</param>
        /// <param name="password">The password used for the network license session.</param>
        /// <returns>Whether the session was opened.</returns>
        public bool OpenSession(int licenseId, string password)
        {
            return OpenSession(licenseId, password, new XmlNetworkFloatingService());
        }

        /// <summary>
        /// This method will open a floating network session for the Software Key license loaded. 
        /// </summary>
        /// <param name="licenseId">The ID of the license to open from the LicenseID element in the license file.</param>
        /// <param name="password">The password used for the network license session.</param>
        /// <param name="client">The XmlNetworkFloatingService web service client object to use.</param>
        /// <returns>Whether the session was opened.</returns>
        public bool OpenSession(int licenseId, string password, XmlNetworkFloatingService client)
        {
            return OpenSession(licenseId, password, string.Empty, client);
        }

        /// <summary>
        /// This method will open a floating network session for the Software Key license loaded. 
        /// </summary>
        /// <param name="licenseId">The ID of the license to open from the LicenseID element in the license file.</param>
        /// <param name="password">The password used for the network license session.</param>
        /// <param name="computerName">Custom string that can be used to identify the computer the request is coming from.</param>
        /// <param name="client">The XmlNetworkFloatingService web service client object to use.</param>
        /// <returns>Whether the session was opened.</returns>
        public bool OpenSession(int licenseId, string password, string computerName, XmlNetworkFloatingService client)
        {
            OpenSession call = new OpenSession(client, m_encryptionKeys);
            call.LicenseID = licenseId;
            call.Password = password;
            call.ComputerName = computerName;

            if (CurrentIdentifiers.Count > 0)
                call.ActivationData = SystemIdentifier.GenerateActivationDataXml(CurrentIdentifiers);

            // On success, callNetworkService replaces m_certificate with the certificate returned
            // by the service.
            if (!this.callNetworkService(call))
                return false;

            // write the network certificate to a file
            if (m_alwaysSaveCertificate && !string.IsNullOrEmpty(m_licenseCertificatePath))
            {
                // A save failure makes the method return false even though the server has already
                // opened the session.
                if (!Certificate.Save(m_licenseCertificatePath))
                {
                    m_lastError = Certificate.LastError;
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// This method will poll the open network session.
        /// </summary>
        /// <returns>Whether the session is polled successfully.</returns>
        public bool PollSession()
        {
            return PollSession(new XmlNetworkFloatingService());
        }

        /// <summary>
        /// This method will poll the open network session.
        /// </summary>
        /// <param name="client">The XmlNetworkFloatingService web service client object to use.</param>
        /// <returns>Whether the session is polled successfully.</returns>
        public bool PollSession(XmlNetworkFloatingService client)
        {
            if (Certificate == null)
            {
                m_lastError = new LicenseError(9208);
                return false;
            }

            PollSession call = new PollSession(client, m_encryptionKeys);
            call.SessionID = Certificate.SessionID;
            // Poll sends the constructor path, while the save below uses the path held on the
            // certificate.
            call.CertificatePath = CertificatePath;
            call.AlwaysIncludeCertificatePath = m_alwaysSaveCertificate;

            if (CurrentIdentifiers.Count > 0)
                call.ActivationData = SystemIdentifier.GenerateActivationDataXml(CurrentIdentifiers);

            if (!this.callNetworkService(call))
                return false;

            // write the network certificate to a file
            if (m_alwaysSaveCertificate && !string.IsNullOrEmpty(Certificate.CertificatePath))
            {
                if (!Certificate.Save(Certificate.CertificatePath))
                {
                    m_lastError = Certificate.LastError;
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// This method will close the open network session.
        /// </summary>
        /// <returns>Whether the session is closed successfully.</returns>
        public bool CloseSession()
        {
            return CloseSession(new XmlNetworkFloatingService());
        }

        /// <summary>
        /// This method will close the open network session.
        /// </summary>
        /// <param name="client">The XmlNetworkFloatingService web service client object to use.</param>
        /// <returns>Whether the session is closed successfully.</returns>
        public bool CloseSession(XmlNetworkFloatingService client)
        {
            if (Certificate == null)
            {
                m_lastError = new LicenseError(9208);
                return false;
            }

            CloseSession call = new CloseSession(client, m_encryptionKeys);
            call.SessionID = Certificate.SessionID;
            call.UseEncryption = m_useEncryption;
            call.UseDigitalSignature = m_useSignatures;

            // This call does not go through callNetworkService, so the certificate is not
            // replaced. On success the local file is deleted and the session is cleared.
            if (call.CallWebService())
            {
                ClearSession();
                return true;
            }

            m_lastError = call.LastError;
            return false;
        }


        /// <summary>
        /// This method will check out a network session.
        /// </summary>
        /// <param name="requestedCheckoutDuration">The requested session checkout duration in days.</param>
        /// <returns>Whether the session is checked out.</returns>
        public bool CheckoutSession(decimal requestedCheckoutDuration)
        {
            return CheckoutSession(requestedCheckoutDuration, new XmlNetworkFloatingService());
        }

        /// <summary>
        /// This method will check out a network session.
        /// </summary>
        /// <param name="requestedCheckoutDuration">The requested session checkout duration in days.</param>
        /// <param name="client">The XmlNetworkFloatingService web service client object to use.</param>
        /// <returns>Whether the session is checked out.</returns>
        public bool CheckoutSession(decimal requestedCheckoutDuration, XmlNetworkFloatingService client)
        {
            if (Certificate == null)
            {
                m_lastError = new LicenseError(9208);
                return false;
            }

            CheckoutSession call = new CheckoutSession(client, m_encryptionKeys);
            call.SessionID = Certificate.SessionID;
            call.CertificatePath = CertificatePath;
            call.RequestedCheckoutDuration = requestedCheckoutDuration;

            if (CurrentIdentifiers.Count > 0)
                call.ActivationData = SystemIdentifier.GenerateActivationDataXml(CurrentIdentifiers);

            if (!this.callNetworkService(call))
                return false;

            // write the network certificate to a file
            if (!Certificate.Save(Certificate.CertificatePath))
            {
                m_lastError = Certificate.LastError;
                return false;
            }

            // lock the certificate
            LockCertificate();
            return true;
        }


        /// <summary>
        /// This method will check in an open network session.
        /// </summary>
        /// <returns>Whether the session is checked in.</returns>
        public bool CheckinSession()
        {
            return CheckinSession(new XmlNetworkFloatingService());
        }

        /// <summary>
        /// This method will check in an open network session.
        /// </summary>
        /// <param name="client">The XmlNetworkFloatingService web service client object to use.</param>
        /// <returns>Whether the session is checked in.</returns>
        public bool CheckinSession(XmlNetworkFloatingService client)
        {
            if (Certificate == null)
            {
                m_lastError = new LicenseError(9208);
                return false;
            }

            // A session that is not checked out is treated as already checked in, and no service
            // call is made.
            if (!Certificate.CheckedOut)
                return true;

            CheckinSession call = new CheckinSession(client, m_encryptionKeys);
            call.SessionID = Certificate.SessionID;
            call.CertificatePath = Certificate.CertificatePath;
            call.AlwaysIncludeCertificatePath = m_alwaysSaveCertificate;

            if (CurrentIdentifiers.Count > 0)
                call.ActivationData = SystemIdentifier.GenerateActivationDataXml(CurrentIdentifiers);

            if (!this.callNetworkService(call))
                return false;

            // delete the network certificate file
            DeleteCertificate();

            // write the network certificate to a file
            if (m_alwaysSaveCertificate && !string.IsNullOrEmpty(Certificate.CertificatePath))
            {
                if (!Certificate.Save(Certificate.CertificatePath))
                {
                    m_lastError = Certificate.LastError;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method loads the Current System Identifiers from the algorithms provided in the class' Identifier Algorithms.
        /// </summary>
        public void InitializeCurrentIdentifiers()
        {
            // The list is cleared first, so repeated calls replace the identifiers instead of
            // appending duplicates.
            m_currentSystemIdentifiers.Clear();
            foreach (SystemIdentifierAlgorithm algorithm in m_systemIdentifierAlgorithms)
            {
                foreach (SystemIdentifier curId in algorithm.GetIdentifiers())
                    m_currentSystemIdentifiers.Add(curId);
            }
        }

        /// <summary>
        /// This method deletes the certificate and removes the reference in the NetworkSession object.
        /// </summary>
        public void ClearSession()
        {
            DeleteCertificate();
            m_certificate = null;
        }

        /// <summary>
        /// This method locks the certificate.
        /// </summary>
        public void LockCertificate()
        {
            if (File.Exists(CertificatePath))
                CertificateLock.Lock();
        }

        /// <summary>
        /// This method unlocks the certificate.
        /// </summary>
        public void UnlockCertificate()
        {
            CertificateLock.Unlock();
        }

        /// <summary>
        /// This method deletes the certificate.
        /// </summary>
        public void DeleteCertificate()
        {
            // The unlock must happen before deletion, because a locked file would fail to delete.
            UnlockCertificate();

            try
            {
                if (File.Exists(CertificatePath))
                    File.Delete(CertificatePath);
            }
            catch (Exception) {}
        }

        /// <summary>
        /// gets or sets whether the new network certificate obtained should always be saved to the local file system
        /// </summary>
        /// <value>The default value is FALSE.</value>
        public bool AlwaysSaveCertificate
        {
            get { return m_alwaysSaveCertificate; }
            set { m_alwaysSaveCertificate = value; }
        }

        /// <summary>   
        /// This property returns the open network session's details.
        /// </summary>
        public NetworkSessionCertificate Certificate
        {
            get { return m_certificate; }
        }

        /// <summary>   
        /// This property gets the path to the network session certificate.
        /// </summary>
        public string CertificatePath
        {
            get { return m_licenseCertificatePath; }
        }

        /// <summary>   
        /// This property returns object which can be used to lock or unlock the certificate file.
        /// </summary>
        public FileLock CertificateLock
        {
            get { return m_certificateLock; }
        }

        /// <summary>   
        /// This property retrieves the most recent class error.
        /// </summary>
        public LicenseError LastError
        {
            get { return m_lastError; }
        }


        /// <summary>
        /// This property gets the System Identifier Algorithms used.
        /// </summary>
        public List<SystemIdentifierAlgorithm> IdentifierAlgorithms
        {
            get { return m_systemIdentifierAlgorithms; }
        }

        /// <summary>
        /// This property gets the System Identifiers for the current environment.
        /// </summary>
        public List<SystemIdentifier> CurrentIdentifiers
        {
            get { return m_currentSystemIdentifiers; }
        }

        /// <summary>
        /// Applies the encryption and signature settings, then on success adopts the returned
        /// certificate. On failure the existing certificate is kept and the error is recorded.
        /// </summary>
        bool callNetworkService(NetworkFloatingServiceCall call)
        {
            call.UseEncryption = m_useEncryption;
            call.UseDigitalSignature = m_useSignatures;

            if (call.CallWebService())
            {
                m_certificate = call.Certificate;
                return true;
            }

            m_lastError = call.LastError;
            return false;
        }
    }
}
