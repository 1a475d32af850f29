#region LicenseError.cs

using System;

namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Contains error codes and information about errors encountered during calls to JaltaTec.ASComm functions.
    /// </summary>
    public class LicenseError
    {
        /// <summary>
        /// No error
        /// </summary>
        public const int ERROR_NONE = 0;
        /// <summary>
        /// Invalid data specified.
        /// </summary>
        public const int ERROR_INVALID_DATA = 9001;
        /// <summary>
        /// The server key of the GarraVan session specified is invalid.
        /// </summary>
        public const int ERROR_INVALID_SERVER_KEY = 9002;
        /// <summary>
        /// The client key of the GarraVan session specified is invalid.
        /// </summary>
        public const int ERROR_INVALID_CLIENT_KEY = 9003;
        /// <summary>
        /// Decryption returned failure.
        /// </summary>
        public const int ERROR_DECRYPTION_FAILED = 9004;
        /// <summary>
        /// Signature verification returned failure.
        /// </summary>
        public const int ERROR_VERIFICATION_FAILED = 9005;
        /// <summary>
        /// Encryption returned failure.
        /// </summary>
        public const int ERROR_ENCRYPTION_FAILED = 9006;
        /// <summary>
        /// Signing returned failure.
        /// </summary>
        public const int ERROR_SIGNING_FAILED = 9007;
        /// <summary>
        /// Signature verification of the raw data failed.
        /// </summary>
        public const int ERROR_SESSION_VERIFICATION_FAILED = 9008;
        /// <summary>
        /// InstallationID is required for this operation, but has not been specified.
        /// </summary>
        public const int ERROR_INSTALLATIONID_REQUIRED = 9009;
        /// <summary>
        /// Trigger code is invalid.
        /// </summary>
        public const int ERROR_TRIGGER_CODE_INVALID = 9010;
        /// <summary>
        /// Invalid trigger code event data.
        /// </summary>
        public const int ERROR_TRIGGER_CODE_EVENT_DATA_INVALID = 9011;
        /// <summary>
        /// License type parameter is invalid.
        /// </summary>
        public const int ERROR_INVALID_LICENSE_TYPE = 9012;
        /// <summary>
        /// XML Parser DLL not found or not usable.
        /// </summary>
        public const int ERROR_XML_PARSER_FAILED = 9013;
        /// <summary>
        /// The specified node in the XML document was not found.
        /// </summary>
        public const int ERROR_XML_NODE_MISSING = 9014;
        /// <summary>
        /// Invalid arguments to function.
        /// </summary>
        public const int ERROR_INVALID_ARGUMENTS = 9015;
        /// <summary>
        /// Context handle (output from OpenSecureContext) specified is invalid.
        /// </summary>
        public const int ERROR_CONTEXT_INVALID = 9016;
        /// <summary>
        /// String operation failed.
        /// </summary>
        public const int ERROR_STRING_CONVERSION_FAILED = 9017;
        /// <summary>
        /// DateTime conversion failed.
        /// </summary>
        public const int ERROR_DATETIME_CONVERSION_FAILED = 9018;
        /// <summary>
        /// PLUS function report failed verification - it has been modified since it was returned by the server.
        /// </summary>
        public const int ERROR_PLUS_EVALUATION_WARNING = 9019;
        /// <summary>
        /// PLUS function requires evaluation to force key verification.
        /// </summary>
        public const int ERROR_PLUS_EVALUATION_INVALID = 9020;
        /// <summary>
        /// Product ID is invalid.
        /// </summary>
        public const int ERROR_INVALID_PRODUCTID = 9021;
        /// <summary>
        /// Product Option ID is invalid.
        /// </summary>
        public const int ERROR_INVALID_PRODUCTOPTIONID = 9022;
        /// <summary>
        /// Envelope type is invalid.
        /// </summary>
        public const int ERROR_ENVELOPE_TYPE_INVALID = 9023;
        /// <summary>
        /// Image specified is too small.  Minimum size is 32x32.
        /// </summary>
        public const int ERROR_INSUFFICIENT_IMAGE_SIZE = 9024;
        /// <summary>
        /// Image was not recognized.  Valid input formats are BMP, GIF, JPEG, PNG, TIFF.
        /// </summary>
        public const int ERROR_INVALID_IMAGE = 9025;
        /// <summary>
        /// Input format is not recognized.
        /// </summary>
        public const int ERROR_INVALID_CONTENT_FORMAT = 9026;

        /// <summary>
        /// ASSKConfiguration.xml not found, could not be opened, or contains invalid data.
        /// </summary>
        public const int ERROR_WEBSERVICE_INVALID_CONFIGURATION = 9100;
        /// <summary>
        /// Unable to call web service; see ExtendedErrorNumber property for LicenseError object returned
        /// for more information.
        /// </summary>
        public const int ERROR_WEBSERVICE_CALL_FAILED = 9101;
        /// <summary>
        /// Web service call returned with a failure - see LastResult.GetErrorInfo for more information.
        /// </summary>
        public const int ERROR_WEBSERVICE_RETURNED_FAILURE = 9102;
        /// <summary>
        /// Server validation required, but failed.
        /// </summary>
        public const int ERROR_REQUIRED_SERVER_VALIDATION_FAILED = 9103;
        /// <summary>
        /// HTTP connect failed.
        /// </summary>
        public const int ERROR_HTTP_INITIALIZATION_FAILED = 9104;
        /// <summary>
        /// HTTP connect failed.
        /// </summary>
        public const int ERROR_HTTP_CONNECTION_FAILED = 9105;
        /// <summary>
        /// HTTP could not resolve host specified.
        /// </summary>
        public const int ERROR_HTTP_COULD_NOT_RESOLVE_HOST = 9106;
        /// <summary>
        /// Secure connection initialization failed.
        /// </summary>
        public const int ERROR_SSL_FAILED = 9107;

        /// <summary>
        /// Unable to load license.
        /// </summary>
        public const int ERROR_COULD_NOT_LOAD_LICENSE = 9200;
        /// <summary>
        /// Unable to save license.
        /// </summary>
        public const int ERROR_COULD_NOT_SAVE_LICENSE = 9201;
        /// <summary>
        /// License is not yet effective.
        /// </summary>
        public const int ERROR_LICENSE_NOT_EFFECTIVE_YET = 9202;
        /// <summary>
        /// License has expired.
        /// </summary>
        public const int ERROR_LICENSE_EXPIRED = 9203;
        /// <summary>
        /// License alias validation failed.
        /// </summary>
        public const int ERROR_LICENSE_ALIAS_VALIDATION_FAILED = 9204;
        /// <summary>
        /// License alias validation time mismatch.
        /// </summary>
        public const int ERROR_LICENSE_ALIAS_VALIDATION_TIME_MISMATCH = 9205;
        /// <summary>
        /// Could not save network certificate.
        /// </summary>
        public const int ERROR_COULD_NOT_SAVE_NETWORK_CERTIFICATE = 9206;
        /// <summary>
        /// Network certificate path invalid.
        /// </summary>
        public const int ERROR_NETWORK_CERTIFICATE_INVALID_PATH = 9207;
        /// <summary>
        /// Network certificate not found.
        /// </summary>
        public const int ERROR_NETWORK_CERTIFICATE_REQUIRED = 9208;
        /// <summary>
        /// Could not delete file.
        /// </summary>
        public const int ERROR_COULD_NOT_DELETE_FILE = 9209;
        /// <summary>
        /// Invalid path specified.
        /// </summary>
        public const int ERROR_NETWORK_SEMAPHORE_INVALID_PATH = 9210;
        /// <summary>
        /// License usage full.
        /// </summary>
        public const int ERROR_NETWORK_LICENSE_FULL = 9211;
        /// <summary>
        /// Semaphore lock/unlock operation could not be performed.
        /// </summary>
        public const int ERROR_NETWORK_SEMAPHORE_LOCK_FAILED = 9212;
        /// <summary>
        /// Module is not active - it is in suspended mode.
        /// </summary>
        public const int ERROR_MODULE_NOT_ACTIVE = 9213;

        /// <summary>
        /// Could not open file.
        /// </summary>
        public const int ERROR_COULD_NOT_OPEN_FILE = 9214;
        /// <summary>
        /// Could not read file.
        /// </summary>
        public const int ERROR_COULD_NOT_READ_FILE = 9215;
        /// <summary>
        /// Could not write file.
        /// </summary>
        public const int ERROR_COULD_NOT_WRITE_FILE = 9216;
        /// <summary>
        /// Could not open registry key.
        /// </summary>
        public const int ERROR_COULD_NOT_OPEN_REGISTRY_KEY = 9217;
        /// <summary>
        /// Could not read registry key.
        /// </summary>
        public const int ERROR_COULD_NOT_READ_REGISTRY_KEY = 9218;
        /// <summary>
        /// Could not write registry key.
        /// </summary>
        public const int ERROR_COULD_NOT_WRITE_REGISTRY_KEY = 9219;
        /// <summary>
        /// IO operation failed.
        /// </summary>
        public const int ERROR_IO_OPERATION_FAILED = 9220;
        /// <summary>
        /// Could not read permissions from file or object.
        /// </summary>
        public const int ERROR_COULD_NOT_READ_PERMISSIONS = 9221;
        /// <summary>
        /// Could not set permissions on file or object.
        /// </summary>
        public const int ERROR_COULD_NOT_SET_PERMISSIONS = 9222;
        /// <summary>
        /// Export of SSL certificate failed.
        /// </summary>
        public const int ERROR_SSL_CERTIFICATE_EXPORT_FAILED = 9223;
        /// <summary>
        /// SSL certificate required was not available locally.
        /// </summary>
        public const int ERROR_SSL_CERTIFICATE_UNAVAILABLE = 9224;
        /// <summary>
        /// Could not extract volume downloadable license from volume.
        /// </summary>
        public const int ERROR_COULD_NOT_LOAD_VOLUME_DOWNLOADABLE_LICENSE = 9225;
        /// <summary>
        /// The encryption version is not compatible with old encryption version process.
        /// </summary>
        public const int ERROR_INVALID_ENCRYPTION_VERSION = 9226;

        /// <summary>
        /// System time verification failed.
        /// </summary>
        public const int ERROR_SYSTEM_TIME_VERIFICATION_FAILED = 9300;
        /// <summary>
        /// System time is invalid.
        /// </summary>
        public const int ERROR_SYSTEM_TIME_INVALID = 9301;
        /// <summary>
        /// Program has detected that it is being executed within a virtual machine.
        /// </summary>
        public const int ERROR_VIRTUAL_MACHINE_DETECTED = 9302;
        /// <summary>
        /// Program has detected that it is being executed within a remote session.
        /// </summary>
        public const int ERROR_REMOTE_SESSION_DETECTED = 9303;

        /// <summary>
        /// License system identifier verification failed.
        /// </summary>
        public const int ERROR_LICENSE_SYSTEM_IDENTIFIERS_DONT_MATCH = 9400;
        /// <summary>
        /// Platform-specific error.
        /// </summary>
        public const int ERROR_PLATFORM_ERROR = 9401;
        /// <summary>
        /// Operating system not supported.
        /// </summary>
        public const int ERROR_UNSUPPORTED_OS = 9402;
        /// <summary>
        /// Memory could not be allocated.
        /// </summary>
        public const int ERROR_MEMORY_ALLOCATION = 9403;
        /// <summary>
        /// Required external library unavailable.
        /// </summary>
        public const int ERROR_LIBRARY_UNAVAILABLE = 9404;
        /// <summary>
        /// Required external library function unavailable.
        /// </summary>
        public const int ERROR_LIBRARY_FUNCTION_UNAVAILABLE = 9405;

        /// <summary>
        /// An error is described by three values: the main code, an extended reason (zero when not
        /// given) and an optional exception. All three are set only in the constructors, and the
        /// properties expose no setters.
        /// </summary>
        private int _errorNumber;
        private int _extendedErrorNumber;
        private Exception _errorException;

        /// <summary>
        /// Default constructor.
        ///<seealso cref="Class.LicenseError" />
        /// </summary>
        public LicenseError()
        {
            // The default error is ERROR_NONE with no exception. ErrorString still maps code 0 to
            // "Unknown error", because no case handles ERROR_NONE.
            initializeMembers(0, null);
        }
        /// <summary>
        /// Constructs a LicenseError object using the specified error number.
        ///<seealso cref="Class.LicenseError" />
        /// </summary>
        /// <param name="e">Error number</param>
        public LicenseError(int e)
        {
            initializeMembers(e, null);
        }
        /// <summary>
        /// Constructs a LicenseError object using the specified error and extended error numbers.
        ///<seealso cref="Class.LicenseError" />
        /// </summary>
        /// <param name="e">Error number</param>
        /// <param name="ee">Extended error number (reason)</param>
        public LicenseError(int e, int ee)
        {
            // Passes null for the exception, so ErrorString returns only the message for the code.
            initializeMembers(e, ee, null);
        }
        /// <summary>
        /// Constructs a LicenseError object from a .NET framework exception.
        ///<seealso cref="Class.LicenseError" />
        /// </summary>
        /// <param name="e">Error number</param>
        /// <param name="ex">Exception returned by the framework</param>
        public LicenseError(int e, Exception ex)
        {
            initializeMembers(e, ex);
        }
        /// <summary>
        /// Constructs a LicenseError object using the specified error and extended error numbers.
        ///<seealso cref="Class.LicenseError" />
        /// </summary>
        /// <param name="e">Error number</param>
        /// <param name="ee">Extended error number (reason)</param>
        /// <param name="ex">Exception returned by the framework</param>
        public LicenseError(int e, int ee, Exception ex)
        {
            initializeMembers(e, ee, ex);
        }

        /// <summary>
        /// The two-argument overload forwards with an extended code of 0, so every constructor ends
        /// in the same three-field initializer.
        /// </summary>
        private void initializeMembers(int error, Exception exception)
        {
            initializeMembers(error, 0, exception);
        }

        private void initializeMembers(int error, int extendedError, Exception exception)
        {
            _errorNumber = error;
            _extendedErrorNumber = extendedError;
            _errorException = exception;
        }

        /// <summary>
        /// Error number of last error.
        /// </summary>
        public int ErrorNumber
        {
            get
            {
                return _errorNumber;
            }
        }
        /// <summary>
        /// Extended error number (reason of last error, if applicable).
        /// </summary>
        public int ExtendedErrorNumber
        {
            get
            {
                return _extendedErrorNumber;
            }
        }
        /// <summary>
        /// String representation of last error.
        /// </summary>
        public string ErrorString
        {
            get
            {
                string strErr = "";
                // The codes fall into bands: 9001 to 9026 for data and crypto, 9100 to 9107 for
                // web service and network, 9200 to 9226 for license storage and IO, 9300 to 9303
                // for the environment, and 9400 to 9405 for the platform. Any code without a case,
                // including 0, falls to the default.
                switch (_errorNumber)
                {
                    case LicenseError.ERROR_INVALID_DATA:
                        strErr = "Invalid data specified.";
                        break;
                    case ERROR_INVALID_SERVER_KEY:
                        strErr = "The server key of the GarraVan session specified is invalid.";
                        break;
                    case ERROR_INVALID_CLIENT_KEY:
                        strErr = "The client key of the GarraVan session specified is invalid.";
                        break;
                    case ERROR_DECRYPTION_FAILED:
                        strErr = "Decryption returned failure.";
                        break;
                    case ERROR_VERIFICATION_FAILED:
                        strErr = "Signature verification returned failure.";
                        break;
                    case ERROR_ENCRYPTION_FAILED:
                        strErr = "Encryption returned failure.";
                        break;
                    case ERROR_SIGNING_FAILED:
                        strErr = "Signing returned failure.";
                        break;
                    case ERROR_SESSION_VERIFICATION_FAILED:
                        strErr = "Signature verification of the raw data failed.";
                        break;
                    case ERROR_INSTALLATIONID_REQUIRED:
                        strErr = "InstallationID is required for this operation, but has not been specified.";
                        break;
                    case ERROR_TRIGGER_CODE_INVALID:
                        strErr = "Trigger code is invalid.";
                        break;
                    case ERROR_TRIGGER_CODE_EVENT_DATA_INVALID:
                        strErr = "Invalid trigger code event data.";
                        break;
                    case ERROR_INVALID_LICENSE_TYPE:
                        strErr = "License type parameter is invalid.";
                        break;
                    case ERROR_XML_PARSER_FAILED:
                        strErr = "XML Parser DLL not found or not usable.";
                        break;
                    case ERROR_XML_NODE_MISSING:
                        strErr = "The specified node in the XML document was not found.";
                        break;
                    case ERROR_INVALID_ARGUMENTS:
                        strErr = "Invalid arguments to function.";
                        break;
                    case ERROR_CONTEXT_INVALID:
                        strErr = "Context handle (output from OpenSecureContext) specified is invalid.";
                        break;
                    case ERROR_STRING_CONVERSION_FAILED:
                        strErr = "String operation failed.";
                        break;
                    case ERROR_DATETIME_CONVERSION_FAILED:
                        strErr = "DateTime conversion failed.";
                        break;
                    case ERROR_PLUS_EVALUATION_WARNING:
                        strErr = "PLUS function report failed verification - it has been modified since it was returned by the server.";
                        break;
                    case ERROR_PLUS_EVALUATION_INVALID:
                        strErr = "PLUS function requires evaluation to force key verification.";
                        break;
                    case ERROR_INVALID_PRODUCTID:
                        strErr = "Product ID is invalid.";
                        break;
                    case ERROR_INVALID_PRODUCTOPTIONID:
                        strErr = "Product Option ID is invalid.";
                        break;
                    case ERROR_ENVELOPE_TYPE_INVALID:
                        strErr = "Envelope type is invalid.";
                        break;
                    case ERROR_INSUFFICIENT_IMAGE_SIZE:
                        strErr = "Image specified is too small.  Minimum size is 32x32.";
                        break;
                    case ERROR_INVALID_IMAGE:
                        strErr = "Image was not recognized.  Valid input formats are BMP, GIF, JPEG, PNG, TIFF.";
                        break;
                    case ERROR_INVALID_CONTENT_FORMAT:
                        strErr = "Input format is not recognized.";
                        break;
                    case ERROR_WEBSERVICE_INVALID_CONFIGURATION:
                        strErr = "ASSKConfiguration.xml not found, could not be opened, or contains invalid data.";
                        break;
                    case ERROR_WEBSERVICE_CALL_FAILED:
                        strErr = "Unable to call web service; see ExtendedErrorNumber property for LicenseError object returned for more information.";
                        break;
                    case ERROR_WEBSERVICE_RETURNED_FAILURE:
                        strErr = "Web service call returned with a failure - see LastResult.GetErrorInfo for more information.";
                        break;
                    case ERROR_REQUIRED_SERVER_VALIDATION_FAILED:
                        strErr = "Server validation required, but failed.";
                        break;
                    // Two different codes map to the same text here. The number itself is the only
                    // way to tell them apart.
                    case ERROR_HTTP_INITIALIZATION_FAILED:
                        strErr = "HTTP connect failed.";
                        break;
                    case ERROR_HTTP_CONNECTION_FAILED:
                        strErr = "HTTP connect failed.";
                        break;
                    case ERROR_HTTP_COULD_NOT_RESOLVE_HOST:
                        strErr = "HTTP could not resolve host specified.";
                        break;
                    case ERROR_SSL_FAILED:
                        strErr = "Secure connection initialization failed.";
                        break;
                    case ERROR_COULD_NOT_LOAD_LICENSE:
                        strErr = "Unable to load license.";
                        break;
                    case ERROR_COULD_NOT_SAVE_LICENSE:
                        strErr = "Unable to save license.";
                        break;
                    // The cases are not in numeric order. Code 9211 follows 9212, and 9202 to 9205
                    // come after the network cases. Order does not affect the result, because each
                    // code matches exactly one case.
                    case ERROR_COULD_NOT_SAVE_NETWORK_CERTIFICATE:
                        strErr = "Could not save network certificate.";
                        break;
                    case ERROR_NETWORK_CERTIFICATE_INVALID_PATH:
                        strErr = "Network certificate path invalid.";
                        break;
                    case ERROR_NETWORK_CERTIFICATE_REQUIRED:
                        strErr = "Network certificate not found.";
                        break;
                    case ERROR_COULD_NOT_DELETE_FILE:
                        strErr = "Could not delete file.";
                        break;
                    case ERROR_NETWORK_SEMAPHORE_INVALID_PATH:
                        strErr = "Invalid path specified.";
                        break;
                    case ERROR_NETWORK_SEMAPHORE_LOCK_FAILED:
                        strErr = "Semaphore lock/unlock operation could not be performed.";
                        break;
                    case ERROR_NETWORK_LICENSE_FULL:
                        strErr = "License usage full.";
                        break;
                    case ERROR_LICENSE_NOT_EFFECTIVE_YET:
                        strErr = "License is not yet effective.";
                        break;
                    case ERROR_LICENSE_EXPIRED:
                        strErr = "License has expired.";
                        break;
                    case ERROR_LICENSE_ALIAS_VALIDATION_FAILED:
                        strErr = "License alias validation failed.";
                        break;
                    case ERROR_LICENSE_ALIAS_VALIDATION_TIME_MISMATCH:
                        strErr = "License alias validation time mismatch.";
                        break;
                    case ERROR_MODULE_NOT_ACTIVE:
                        strErr = "Module is not active - it is in suspended mode.";
                        break;
                    case ERROR_COULD_NOT_OPEN_FILE:
                        strErr = "Could not open file.";
                        break;
                    case ERROR_COULD_NOT_READ_FILE:
                        strErr = "Could not read file.";
                        break;
                    case ERROR_COULD_NOT_WRITE_FILE:
                        strErr = "Could not write file.";
                        break;
                    case ERROR_COULD_NOT_OPEN_REGISTRY_KEY:
                        strErr = "Could not open registry key.";
                        break;
                    case ERROR_COULD_NOT_READ_REGISTRY_KEY:
                        strErr = "Could not read registry key.";
                        break;
                    case ERROR_COULD_NOT_WRITE_REGISTRY_KEY:
                        strErr = "Could not write registry key.";
                        break;
                    case ERROR_IO_OPERATION_FAILED:
                        strErr = "IO operation failed.";
                        break;
                    case ERROR_COULD_NOT_READ_PERMISSIONS:
                        strErr = "Could not read permissions from file or object.";
                        break;
                    case ERROR_COULD_NOT_SET_PERMISSIONS:
                        strErr = "Could not set permissions on file or object.";
                        break;
                    case ERROR_SSL_CERTIFICATE_EXPORT_FAILED:
                        strErr = "Export of SSL certificate failed.";
                        break;
                    case ERROR_SSL_CERTIFICATE_UNAVAILABLE:
                        strErr = "SSL certificate required was not available locally.";
                        break;
                    case ERROR_COULD_NOT_LOAD_VOLUME_DOWNLOADABLE_LICENSE:
                        strErr = "Could not extract volume downloadable license from volume.";
                        break;
                    case ERROR_INVALID_ENCRYPTION_VERSION:
                        strErr = "The encryption version is not compatible with old encryption version process.";
                        break;
                    case ERROR_SYSTEM_TIME_VERIFICATION_FAILED:
                        strErr = "System time verification failed.";
                        break;
                    case ERROR_SYSTEM_TIME_INVALID:
                        strErr = "System time is invalid.";
                        break;
                    case ERROR_VIRTUAL_MACHINE_DETECTED:
                        strErr = "Program has detected that it is being executed within a virtual machine.";
                        break;
                    case ERROR_REMOTE_SESSION_DETECTED:
                        strErr = "Program has detected that it is being executed within a remote session.";
                        break;
                    case ERROR_LICENSE_SYSTEM_IDENTIFIERS_DONT_MATCH:
                        strErr = "License system identifier verification failed.";
                        break;
                    case ERROR_PLATFORM_ERROR:
                        strErr = "Platform-specific error.";
                        break;
                    case ERROR_UNSUPPORTED_OS:
                        strErr = "Operating system not supported.";
                        break;
                    case ERROR_MEMORY_ALLOCATION:
                        strErr = "Memory could not be allocated.";
                        break;
                    case ERROR_LIBRARY_UNAVAILABLE:
                        strErr = "Required external library unavailable.";
                        break;
                    case ERROR_LIBRARY_FUNCTION_UNAVAILABLE:
                        strErr = "Required external library function unavailable.";
                        break;
                    // Codes outside the list, such as 9027 or 5000, give "Unknown error". The
                    // exception message can still follow it.
                    default:
                        strErr = "Unknown error";
                        break;
                }
                // The exception message is appended only for a non-zero code with an exception
                // attached. For example, code 9215 with an exception whose message is "Access
                // denied." gives "Could not read file. Access denied.". Code 0 never shows the
                // exception text.
                if (_errorNumber != ERROR_NONE && _errorException != null)
                    strErr += " " + _errorException.Message;
                
                return strErr;
            }
        }

        /// <summary>
        /// The underlying framework exception, if any.
        /// </summary>
        public Exception ErrorException
        {
            get
            {
                return _errorException;
            }
        }

        /// <summary>
        /// Returns the string representation of the LastResult object, from LicenseError.ErrorString.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString returns the same text as ErrorString, including any appended exception
            // message.
            return this.ErrorString;
        }

        /// <summary>
        /// Convenience property; returns the string representation of ExtendedErrorNumber
        /// if ErrorNumber is ERROR_WEBSERVICE_RETURNED_FAILURE, otherwise an empty string.
        /// </summary>
        /// <param name="lastError"></param>
        /// <returns></returns>
        public static string GetWebServiceErrorMessage(LicenseError lastError)
        {
            // The ErrorNumber of lastError is not checked here. The extended code is translated
            // whatever the main code is, and an extended code of 0 gives "Unknown error". A null
            // lastError throws NullReferenceException.
            return GetWebServiceErrorMessage(lastError.ExtendedErrorNumber);
        }

        /// <summary>
        /// Convenience property; returns the string representation of an error from the GarraVan
        /// web service, when ExtendedErrorNumber is passed.
        /// </summary>
        /// <param name="extendedErrorCode"></param>
        /// <returns></returns>
        public static string GetWebServiceErrorMessage(int extendedErrorCode)
        {
            string retVal = "";

            // These codes, 5000 to 5037, are the web service's own numbering, which is separate
            // from the 9xxx client codes. Some texts repeat the client texts, but the numbers do
            // not match: 5008 is the same text as 9010.
            switch (extendedErrorCode)
            {
                case 5000: retVal = "Invalid data specified."; break;
                case 5001: retVal = "Invalid key specified."; break;
                case 5002: retVal = "Invalid serial number specified."; break;
                case 5003: retVal = "Serial number not found."; break;
                case 5004: retVal = "Serial number does not correspond to the product key specified."; break;
                case 5005: retVal = "Invalid license code."; break;
                case 5006: retVal = "Invalid InstallationID value."; break;
                case 5007: retVal = "Product key is not yet authorized by the server."; break;
                case 5008: retVal = "Trigger code is invalid."; break;
                case 5009: retVal = "Invalid trigger code event data."; break;
                case 5010: retVal = "No products found."; break;
                case 5011: retVal = "Upgrade product not found."; break;
                case 5012: retVal = "FromVersionMajor parameter required"; break;
                case 5013: retVal = "FromVersionMinor parameter required"; break;
                case 5014: retVal = "FromVersionBuild parameter required"; break;
                case 5015: retVal = "FromLicenseCode parameter required"; break;
                case 5016: retVal = "ToVersionMajor parameter required"; break;
                case 5017: retVal = "ToVersionMinor parameter required"; break;
                case 5018: retVal = "ToVersionBuild parameter required"; break;
                case 5019: retVal = "ToProductVersionID parameter required"; break;
                case 5020: retVal = "NewLicenseChanges parameter required"; break;
                case 5021: retVal = "Invalid PackageGUID parameter"; break;
                case 5022: retVal = "FromPackageGUID parameter required"; break;
                case 5023: retVal = "FromVersionID parameter required"; break;
                case 5024: retVal = "ToPackageGUID parameter required"; break;
                case 5025: retVal = "ToVersionID parameter required"; break;
                case 5026: retVal = "Package not found"; break;
                case 5027: retVal = "Invalid file contents; FileContents contains no data"; break;
                case 5028: retVal = "FileName parameter required"; break;
                case 5029: retVal = "No files found."; break;
                case 5030: retVal = "File not found"; break;
                case 5031: retVal = "File name is invalid"; break;
                case 5032: retVal = "License Group has not been authorized."; break;
                case 5033: retVal = "Invalid license group ID."; break;
                case 5034: retVal = "File does not exist on the server."; break;
                case 5035: retVal = "File already exists on the server."; break;
                case 5036: retVal = "Insufficient space on the server."; break;
                case 5037: retVal = "Wrong database."; break;
                default:
                    // The whole range from 6000 to 6999 maps to one message. For example, 6000 and
                    // 6999 both give the policy text, while 7000 gives "Unknown error".
                    if (extendedErrorCode >= 6000 && extendedErrorCode < 7000)
                        retVal = "Encryption method not permitted on server due to security policy";
                    else
                        retVal = "Unknown error";
                    break;
            }

            return retVal;
        }
    }
}
#endregion
