namespace com.garravan.Client.Compatibility.ProtectionPLUS4
{
    /// <summary>
    /// Provides all the error codes that may be returned.
    /// </summary>
    public enum AutomationClientError
    {
        /// <summary>
        /// No errors occurred. This will be returned if the last operation in the Client succeeded.
        /// </summary>
        SWKERR_NONE = 0,

        /// <summary>
        /// Could not initialize Winsock.
        /// </summary>
        SWKERR_WINSOCK_STARTUP_ERROR = 1,

        /// <summary>
        /// Could not resolve the host name specified.
        /// </summary>
        SWKERR_WINSOCK_CANNOT_RESOLVE_HOST = 2,

        /// <summary>
        /// Could not create a streaming socket.
        /// </summary>
        SWKERR_WINSOCK_CANNOT_CREATE_SOCKET = 3,

        /// <summary>
        /// Could not connect to the server.
        /// </summary>
        SWKERR_WINSOCK_CANNOT_CONNECT_TO_SERVER = 4,

        /// <summary>
        /// Could not sent request data to the server.
        /// </summary>
        SWKERR_WINSOCK_CANNOT_SEND_DATA = 5,

        /// <summary>
        /// Could not receive response data.
        /// </summary>
        SWKERR_WINSOCK_CANNOT_READ_DATA = 6,

        /// <summary>
        /// No more software keys with the specified method of generation are available for the current agreement and server.
        /// </summary>
        SWKERR_NO_MORE_SOFTWARE_KEYS_AVAILABLE = 7,

        /// <summary>
        /// The response received from the server could not be understood.
        /// </summary>
        SWKERR_INVALID_SERVER_RESPONSE = 8,

        /// <summary>
        /// Memory could not be allocated in the Client process.
        /// </summary>
        SWKERR_CANNOT_ALLOCATE_MEMORY = 9,

        /// <summary>
        /// DNS resolution of the proxy server failed.
        /// </summary>
        SWKERR_WINSOCK_CANNOT_RESOLVE_PROXY = 10,

        /// <summary>
        /// WinINet is unavailable.
        /// </summary>
        SWKERR_WININET_UNAVAILABLE = 11,

        /// <summary>
        /// The required WinINet function is missing.
        /// </summary>
        SWKERR_WININET_FUNCTION_UNAVAILABLE = 12,

        /// <summary>
        /// There is no internet connection.
        /// </summary>
        SWKERR_NO_CONNECTION = 13,

        /// <summary>
        ///  An internal error occurred in the Client.
        /// </summary>
        SWKERR_INTERNAL_ERROR = 14,

        /// <summary>
        /// Generic Winsock connection error.
        /// </summary>
        SWKERR_WINSOCK_CONNECT_ERROR = 15,

        /// <summary>
        ///  More data was returned by webserver than could be handled by the web service call.
        /// </summary>
        SWKERR_WINSOCK_BUFFER_OVERFLOW = 16,

        /// <summary>
        /// Partial internet connection.
        /// </summary>
        SWKERR_PARTIAL_CONNECTION = 17,

        /// <summary>
        /// Invalid login credentials were provided for a proxy server that requires authentication.
        /// </summary>
        SWKERR_INVALID_PROXY_LOGIN = 18,

        /// <summary>
        /// Server is down.
        /// </summary>
        SWKERR_SERVER_DOWN = 19,

        /// <summary>
        ///  Generic file error.
        /// </summary>
        SWKERR_FILE_ERROR = 20,

        SWKERR_FTP_FILENOTFOUND = 21,

        /// <summary>
        /// The user cancelled a registration screen form.
        /// </summary>
        SWKERR_CANCEL = 22,

        SWKERR_ERROR_CREATING_WINDOW = 23,

        SWKERR_COULD_NOT_CREATE_FILE = 24,

        /// <summary>
        /// The specified information could not be found or the service did not or could not find a match.
        /// </summary>
        SWKERR_ITEMNOTFOUND = 25,

        /// <summary>
        /// Invalid password.
        /// </summary>
        SWKERR_INVALIDPASSWORD = 26,

        /// <summary>
        /// Attempt to upload to the server failed.
        /// </summary>
        SWKERR_UPLOADFAILED = 27,

        /// <summary>
        /// Connection to the server timed out.
        /// </summary>
        SWKERR_CONNECTION_TIMEOUT = 28,

        SWKERR_OS_INVALID = 29,

        /// <summary>
        /// A required function parameter was invalid or was not specified.
        /// </summary>
        SWKERR_INVALID_PARAMETERS = 30,

        /// <summary>
        /// A file was requested using http and could not be accessed.
        /// </summary>
        SWKERR_HTTP_FILENOTFOUND = 31,

        SWKERR_ENCRYPTION_FAILED = 32,

        SWKERR_SIGNING_FAILED = 33,

        SWKERR_DECRYPTION_FAILED = 34,

        SWKERR_VERIFICATION_FAILED = 35,

        SWKERR_CANONICALIZATION_FAILED = 36,

        /// <summary>
        /// The web service completed but failed to perform the requested operation.
        /// </summary>
        SWKERR_WEBSERVICE_RETURNED_FAILURE = 37,

        /// <summary>
        /// The entry being requested does not exist in the log.
        /// </summary>
        SWKERR_LOG_ENTRYNOTFOUND = 38,

        SWKERR_LOG_CANNOT_ERASE = 39,

        SWKERR_LOG_CANNOT_OPEN = 40,

        /// <summary>
        /// The response received from the server could not be understood.
        /// </summary>
        SWKERR_CANNOT_PARSE_RESPONSE = 41,
    }
}
