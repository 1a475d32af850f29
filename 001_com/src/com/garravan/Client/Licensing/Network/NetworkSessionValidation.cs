using System;

namespace com.garravan.Client.Licensing.Network
{
    /// <summary>
    /// Performs validation routines on the specified <see cref="NetworkSession"/>.
    /// </summary>
    public class NetworkSessionValidation : SystemValidation
    {
        /// <summary>
        /// An enumeration indicating the effect of the time set on the computer.
        /// </summary>
        public enum NetworkSessionTimeValidationType : int
        {
            /// <summary>
            /// No time checking is performed.
            /// </summary>
            None = 0,
            /// <summary>
            /// The system will be checked for its ability to process secure time whenever possible. The system will not be accessible to the machine if the system is unable to get or validate the server timestamp.
            /// </summary>
            WhenAvailable = 1,
            /// <summary>
            /// The system will be checked for its ability to process secure time. The system will not be accessible to the machine if the system is unable to get or validate the server timestamp.
            /// </summary>
            AlwaysRequired = 2
        }

        #region Protected/Private Members

        private NetworkSession _networkSession;
        private bool _useCertificatePathValidation = true;
        private SystemIdentifierValidation _identifierValidator = new SystemIdentifierValidation();
        /// <summary>
        /// Allowed clock skew in minutes, compared against truncated whole minutes in Validate.
        /// </summary>
        private double _systemDateTimeThreshold = 10; // System security/date/time

        #endregion Protected/Private Members

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSessionValidation"/> class and loads the <see cref="NetworkSession"/> to validate. Uses default values.
        /// </summary>
        /// <param name="session">The session.</param>
        public NetworkSessionValidation(NetworkSession session)
        {
            // Uses the default validator and requires Session and Session.Certificate to be
            // non-null.
            Session = session;

            // -1 requires every detected identifier to match.
            SystemIdentifierValidator.RequiredMatches = -1;
            SystemIdentifierValidator.AuthorizedIdentifiers = Session.Certificate.AuthorizedIdentifiers;
            SystemIdentifierValidator.CurrentIdentifiers = Session.CurrentIdentifiers;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSessionValidation"/> class with the specified identifier validator and the <see cref="NetworkSession"/> to validate.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="identifierValidator">(Optional) The identifier validator -- specified in a <see cref="SystemIdentifierValidation"/> object. If not specified, this check will not occur.</param>
        public NetworkSessionValidation(NetworkSession session, SystemIdentifierValidation identifierValidator)
        {
            _networkSession = session;
            // A null validator makes Validate skip the identifier check.
            _identifierValidator = identifierValidator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSessionValidation"/> class with the specified options: system identifier validation, certificate path validation, and the <see cref="NetworkSession"/> to validate.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="useSystemIdentifierValidation">Indicates whether to validate using MAC addresses and computer GUID.</param>
        /// <param name="matchingIdentifiersRequired">Only used when validating by computer GUID/MAC address. -1 indicates that all detected identifiers must match, otherwise the specified number of matching identifiers must be found.</param>
        /// <param name="useCertificatePathValidation">Indicates whether to validate this certificate against the one returned by the web service.</param>
        public NetworkSessionValidation(NetworkSession session, bool useSystemIdentifierValidation, int matchingIdentifiersRequired, bool useCertificatePathValidation)
        {
            Session = session;
            _useCertificatePathValidation = useCertificatePathValidation;

            if (useSystemIdentifierValidation)
            {
                SystemIdentifierValidator.RequiredMatches = matchingIdentifiersRequired;
                SystemIdentifierValidator.AuthorizedIdentifiers = Session.Certificate.AuthorizedIdentifiers;
                SystemIdentifierValidator.CurrentIdentifiers = Session.CurrentIdentifiers;
            }
            else
            {
                // With identifier validation off, the validator is kept but given zero required
                // matches and empty lists.
                SystemIdentifierValidator.RequiredMatches = 0;
                SystemIdentifierValidator.AuthorizedIdentifiers = new System.Collections.Generic.List<SystemIdentifier>();
                SystemIdentifierValidator.CurrentIdentifiers = new System.Collections.Generic.List<SystemIdentifier>();
            }
        }

        /// <summary>
        /// Validates the <see cref="NetworkSession"/> object, depending on several potential criteria. First the <see cref="SystemIdentifierValidation"/> object is validated, if any was specified. Next, the time on the machine is validated against the time that the server allocated/checked out the session, to ensure that whoever is running this document is not changing the system clock, and the allocated date is checked to ensure that the license checkout has not expired. Finally, the certificate path of the session is checked against the path of the certificate, to ensure that we're using the correct one.
        /// </summary>
        /// <returns></returns>
        public override bool Validate()
        {
            // Validate identifiers
            if (SystemIdentifierValidator != null && !SystemIdentifierValidator.Validate())
            {
                // Checks run in order: identifiers, clock, expiry, path. The first failure sets
                // LastError and returns, and later checks do not run.
                _lastError = SystemIdentifierValidator.LastError;
                return false;
            }

            // Validate system time
            if ((int)DateTime.UtcNow.Subtract(Session.Certificate.AllocatedDate).TotalMinutes < (-1 * _systemDateTimeThreshold))
            {
                // Fails when the local UTC clock reads more than the threshold before
                // AllocatedDate. The difference is truncated toward zero: with the default of 10,
                // a clock 10.5 minutes behind gives -10 and passes, while 11 minutes behind gives
                // -11 and fails.
                _lastError = new LicenseError(9202);
                return false;
            }
            else if ((int)Session.Certificate.AllocatedUntilDate.Subtract(DateTime.UtcNow).TotalMinutes < 0)
            {
                // Truncation applies here too: half a minute past AllocatedUntilDate gives -0.5,
                // truncated to 0, which passes. The check fails from one full minute past.
                _lastError = new LicenseError(9203);
                return false;
            }

            // Validate certificate path, only if we're checked out currently, since our certificate path will only be different in this case
            if (_useCertificatePathValidation && Session.Certificate.CheckedOut && Session.CertificatePath != Session.Certificate.CertificatePath)
            {
                // The path comparison is ordinal and case-sensitive.
                _lastError = new LicenseError(9207);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates whether to validate that the local certificate is the correct one being processed by checking against the webservice returned certificate.
        /// </summary>
        public bool UseCertificatePathValidation { get { return _useCertificatePathValidation; } set { _useCertificatePathValidation = value; } }
        /// <summary>
        /// The <see cref="NetworkSession"/> to validate.
        /// </summary>
        public NetworkSession Session { get { return _networkSession; } set { _networkSession = value; } }
        /// <summary>
        /// The <see cref="SystemIdentifierValidation"/> object to use in the check. Use this property to replace it, or retrieve the instance to set the members individually.
        /// </summary>
        public SystemIdentifierValidation SystemIdentifierValidator { get { return _identifierValidator; } set { _identifierValidator = value; } }
        /// <summary>
        /// Indicates the number of minutes that the dates returned by the server and the dates generated on the system can be off by. Default is 10.
        /// </summary>
        public double SystemDateTimeThresholdMinutes { get { return _systemDateTimeThreshold; } set { _systemDateTimeThreshold = value; } }
    }
}
