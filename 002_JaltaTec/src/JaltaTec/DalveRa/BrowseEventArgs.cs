/*
 * Carries one error report for an event: a category, either a text message or a numeric error
 * code, and the local time it was created. The two internal constructors each set only the message
 * or only the code, so the other keeps its default: errorCode -1 or message null. Message builds
 * readable text anew on every read, first by category and then by exact error code. AB_CIP codes
 * with no exact entry are decoded by their low byte as a general status. Code in the same assembly
 * can change the internal fields after construction, which changes what Message returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace JaltaTec.DalveRa
{
    using Util;

    /// <summary>
    /// Consumers read only through the four properties; the internal fields can still be set by
    /// code in the same assembly.
    /// </summary>
    public class BrowseEventArgs : System.EventArgs
    {
        /// <summary>
        /// SYSTEM through EIP take the values 0 to 3; each has its own branch in Message, and any
        /// other cast value reaches the final default.
        /// </summary>
        public enum Categories { SYSTEM, GENERAL, AB_CIP, EIP };
        /// <summary>
        /// ERROR_MESSAGE_ONLY equals the default of errorCode, so a GENERAL report built with the
        /// message constructor lands on the message-only branch.
        /// </summary>
        public enum ErrorCodes { ERROR_MESSAGE_ONLY = -1, ERROR_INVALID_ROUTEPATH_FORMAT = 1 }

        Categories m_category;
        /// <summary>
        /// -1 is the default because the message constructor does not set a code.
        /// </summary>
        internal int errorCode = -1;
        internal string message;
        /// <summary>
        /// Set once from DateTime.Now at construction, so it is local time and is not updated when
        /// the fields change later.
        /// </summary>
        DateTime m_timestamp;

        internal BrowseEventArgs(Categories category, string message) { m_category = category; this.message = message; m_timestamp = DateTime.Now; }
        /// <summary>
        /// This constructor leaves message null; a SYSTEM report built this way reads "System
        /// Error: " with nothing after it, since concatenating null adds an empty string.
        /// </summary>
        internal BrowseEventArgs(Categories category, int errorCode) { m_category = category; this.errorCode = errorCode; m_timestamp = DateTime.Now; }

        public Categories Category { get { return m_category; } }
        public int ErrorCode { get { return errorCode; } }
        public DateTime Timestamp { get { return m_timestamp; } }
        public string Message
        {
            get
            {
                // The category decides which code table applies, so the same numeric code gives
                // different text in different categories.
                switch (m_category)
                {
                    // SYSTEM ignores errorCode and always shows the message.
                    case Categories.SYSTEM:
                        return "System Error: " + message;
                    case Categories.GENERAL:
                        switch (errorCode)
                        {
                            // The enum values are cast to int because errorCode is an int and case
                            // labels must match its type.
                            case (int)ErrorCodes.ERROR_MESSAGE_ONLY: return "General Error: " + message;
                            case (int)ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT: return "General Error:  Error in routepath.  Valid routepaths are in the format of similar to:  Sample1,254<->8/1/3";
                            // "X8" gives eight uppercase hex digits, so 255 reads "000000FF" and
                            // -2 reads "FFFFFFFE".
                            default: return "General Error:  Error code: " + errorCode.ToString("X8") + ".";
                        }
                    // Only codes 1 to 3, 100, 101 and 105 have their own text. Any other value,
                    // including -1 from the message constructor, reads "Missing from codes", and
                    // the message field is never shown for EIP.
                    case Categories.EIP:
                        switch (errorCode)
                        {
                            case 1: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - No Resources, OR General Error (Other Mode #1)";
                            case 2: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - Poorly Formatted Request";
                            case 3: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - Too Many Sessions";
                            case 100: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - Error Opening Socket";
                            case 101: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - Socket Read Error";
                            case 105: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - Socket Writing Error";
                            default: return "EtherNet/IP Error (" + errorCode.ToString("X8") + ") - Missing from codes";
                        }
                    // The full 32-bit code is compared first against this table of exact values,
                    // written in decimal; only a code missing from every case reaches the low-byte
                    // decoding in the default.
                    case Categories.AB_CIP:
                        switch (errorCode)
                        {
                            case 16777473: return "CIP Error (" + errorCode.ToString("X8") + ") - Response Memory Not Allocated";
                            case 16974081: return "CIP Error (" + errorCode.ToString("X8") + ") - Request Cancelled";
                            case 17170689: return "CIP Error (" + errorCode.ToString("X8") + ") - Unknown Path Error";
                            case 17236225: return "CIP Error (" + errorCode.ToString("X8") + ") - Error in Request Route Path";
                            case 17301761: return "CIP Error (" + errorCode.ToString("X8") + ") - Device State Conflict";
                            case 17367297: return "CIP Error (" + errorCode.ToString("X8") + ") - Malformed Request";
                            case 17826049: return "CIP Error (" + errorCode.ToString("X8") + ") - Listen Port Busy";
                            case 17891585: return "CIP Error (" + errorCode.ToString("X8") + ") - Remote Resource Lack";
                            case 18088193: return "CIP Error (" + errorCode.ToString("X8") + ") - Buffer Overflow on Remote System";
                            case 18153729: return "CIP Error (" + errorCode.ToString("X8") + ") - Request Timeout";
                            case 18219265: return "CIP Error (" + errorCode.ToString("X8") + ") - Bad Route Request or Unavailable Remote Node";
                            case 18350337: return "CIP Error (" + errorCode.ToString("X8") + ") - Bad Route Request, subclass 1 mismatch";
                            case 18481409: return "CIP Error (" + errorCode.ToString("X8") + ") - Bad Route Request, subclass 2 mismatch";
                            case 33751297: return "CIP Error (" + errorCode.ToString("X8") + ") - Symbol doesn't exist";
                            case 33816833: return "CIP Error (" + errorCode.ToString("X8") + ") - Type Conflict";
                            case 33882369: return "CIP Error (" + errorCode.ToString("X8") + ") - Symbol is external";
                            case 33947905: return "CIP Error (" + errorCode.ToString("X8") + ") - Symbol is locked";
                            case 50397441: return "CIP Error (" + errorCode.ToString("X8") + ") - Tag Type Used in Request Doesn't Match Target Tag's Data Type";
                            case 50462977: return "CIP Error (" + errorCode.ToString("X8") + ") - Fewer Data Values than Anticipated";
                            case 50528513: return "CIP Error (" + errorCode.ToString("X8") + ") - Data Type Invalid or Su pported";
                            case 50659585: return "CIP Error (" + errorCode.ToString("X8") + ") - More Data than Anticipated";
                            case 51446017: return "CIP Error (" + errorCode.ToString("X8") + ") - AB object type not supported";
                            case 51511553: return "CIP Error (" + errorCode.ToString("X8") + ") - Object request past last array element";
                            case 51708161: return "CIP Error (" + errorCode.ToString("X8") + ") - Large send or read is too large for remote device";
                            case 51839233: return "CIP Error (" + errorCode.ToString("X8") + ") - Unsupported Service";
                            // These small codes are exact cases too, so they win over the low-byte
                            // fallback; without this case, 260 would fall to the default and be
                            // read as status 4.
                            case 260:			 return "CIP Error (" + errorCode.ToString("X8") + ") - Unsupported service for instance route request or desination route not present in path";
                            case 65796:			return "CIP Error (" + errorCode.ToString("X8") + ") - Unsupported segment type route request or destination route not present in path";
                            case 261:            return "CIP Error (" + errorCode.ToString("X8") + ") - Unsupported service for class route request";
                            case 65797:         return "CIP Error (" + errorCode.ToString("X8") + ") - Symbolic route request with file.array=3000 on ethernet card";
                            case 287:            return "CIP Error (" + errorCode.ToString("X8") + ") - Unsupported service for group route request";
                            case 536936959: return "CIP Error (" + errorCode.ToString("X8") + ") - Memory Full Retries Exceeded";
                            case 537002495: return "CIP Error (" + errorCode.ToString("X8") + ") - Comm Link Failure";
                            case 538444287: return "CIP Error (" + errorCode.ToString("X8") + ") - Write Protect Fault";
                            case 538640895: return "CIP Error (" + errorCode.ToString("X8") + ") - Memory Encroachment";
                            case 538706431: return "CIP Error (" + errorCode.ToString("X8") + ") - Internal Communication Error";
                            case 553648639: return "CIP Error (" + errorCode.ToString("X8") + ") - Memory Error Database Failure";
                            case 553714175: return "CIP Error (" + errorCode.ToString("X8") + ") - Memory Not Initialized";
                            case 553779711: return "CIP Error (" + errorCode.ToString("X8") + ") - Device Not Initialized";
                            case 553845247: return "CIP Error (" + errorCode.ToString("X8") + ") - Positive Cmd Count and Data Exist";
                            case 553910783: return "CIP Error (" + errorCode.ToString("X8") + ") - File System Error";
                            case 553976319: return "CIP Error (" + errorCode.ToString("X8") + ") - File or Directory Not Exists";
                            case 554041855: return "CIP Error (" + errorCode.ToString("X8") + ") - File or Directory Exists";
                            case 554107391: return "CIP Error (" + errorCode.ToString("X8") + ") - Too Many Def in CMD";
                            case 554172927: return "CIP Error (" + errorCode.ToString("X8") + ") - MEM Error FS";
                            case 554238463: return "CIP Error (" + errorCode.ToString("X8") + ") - FS Service Limit Reached";
                            case 554303999: return "CIP Error (" + errorCode.ToString("X8") + ") - File System Permissions";
                            case 554369535: return "CIP Error (" + errorCode.ToString("X8") + ") - Cmd Count Non-Zero";
                            case 554566143: return "CIP Error (" + errorCode.ToString("X8") + ") - Request Data Count Incorrect";
                            case 554631679: return "CIP Error (" + errorCode.ToString("X8") + ") - Invalid File/Dir Name";
                            case 554697215: return "CIP Error (" + errorCode.ToString("X8") + ") - CMD Too Long";
                            case 554762751: return "CIP Error (" + errorCode.ToString("X8") + ") - File Currently Open";
                            case 554828287: return "CIP Error (" + errorCode.ToString("X8") + ") - Directory Already at Root";
                            case 554893823: return "CIP Error (" + errorCode.ToString("X8") + ") - Path Destination Unknown";
                            case 554959359: return "CIP Error (" + errorCode.ToString("X8") + ") - Path Leading to File Unknown";
                            default:
                                // The mask keeps only the lowest 8 bits and drops the rest, so
                                // every unmatched code with the same low byte gives the same text.
                                // For example, 0x00000308 gives status 8, "Unsupported Service".
                                byte statusCode = (byte)(errorCode & 0x000000FF);
                                // The display format of the status byte comes from the Strings
                                // table rather than a literal, so its look is set there.
                                string statusText = statusCode.ToString(Strings.GetString(25549));
                                switch (statusCode)
                                {
                                    case 1: return "Response from CIP Entity (" + statusText + ") - Connection Manager: Success";
                                    case 2: return "Response from CIP Entity (" + statusText + ") - Resource Unavailable";
                                    case 3: return "Response from CIP Entity (" + statusText + ") - Invalid Parameter Value";
                                    case 4: return "Response from CIP Entity (" + statusText + ") - Segment Type Not Recognized by Processor";
                                    case 5: return "Response from CIP Entity (" + statusText + ") - Path destination unknow, probably instance # orembedded service error";
                                    case 6: return "Response from CIP Entity (" + statusText + ") - Only a part of data has been handled";
                                    case 7: return "Response from CIP Entity (" + statusText + ") - Connection Lost";
                                    case 8: return "Response from CIP Entity (" + statusText + ") - Unsupported Service";
                                    case 9: return "Response from CIP Entity (" + statusText + ") - Error in the DATA segment";
                                    case 10: return "Response from CIP Entity (" + statusText + ") - Attribute Value Invalid";
                                    case 11: return "Response from CIP Entity (" + statusText + ") - ALREADY DONE!! (Already configured)";
                                    case 12: return "Response from CIP Entity (" + statusText + ") - Attribute cannot be set now";
                                    case 13: return "Response from CIP Entity (" + statusText + ") - Insufficient amount of Data written, too little";
                                    case 14: return "Response from CIP Entity (" + statusText + ") - Attribute unknown";
                                    case 15: return "Response from CIP Entity (" + statusText + ") - Data in DATA-segment is too much";
                                    case 16: return "Response from CIP Entity (" + statusText + ") - Object does not exist";
                                    case 17: return "Response from CIP Entity (" + statusText + ") - Can't create more than MAXIMUM (in FLEX: 2 Conn/Rack)";
                                    case 18: return "Response from CIP Entity (" + statusText + ") - Object already there";
                                    // From here on, some cases append a string from Strings right
                                    // after statusText with no literal separator, so that string
                                    // supplies all the text after the status.
                                    case 19: return "Response from CIP Entity (" + statusText + Strings.GetString(8010);
                                    case 20: return "Response from CIP Entity (" + statusText + Strings.GetString(7339);
                                    case 21: return "Response from CIP Entity (" + statusText + Strings.GetString(7214);
                                    case 22: return "Response from CIP Entity (" + statusText + Strings.GetString(7275);
                                    case 23: return "Response from CIP Entity (" + statusText + Strings.GetString(7493);
                                    case 24: return "Response from CIP Entity (" + statusText + ") - active/desactivation of embedded service is ignored";
                                    case 25: return "Response from CIP Entity (" + statusText + ") - IO-Modules no input allocation";
                                    case 26: return "Response from CIP Entity (" + statusText + ") - Bak/Restore ICOM-Filename doesn't exist inside the IO-module";
                                    case 27: return "Response from CIP Entity (" + statusText + Strings.GetString(4139);
                                    case 28: return "Response from CIP Entity (" + statusText + Strings.GetString(4405);
                                    case 29: return "Response from CIP Entity (" + statusText + Strings.GetString(5871);
                                    case 30: return "Response from CIP Entity (" + statusText + Strings.GetString(5744);
                                    case 31: return "Response from CIP Entity (" + statusText + ") - Vendor specific Error";
                                    case 32: return "Response from CIP Entity (" + statusText + ") - Invalid Parameter";
                                    case 33: return "Response from CIP Entity (" + statusText + Strings.GetString(5388);
                                    case 34: return "Response from CIP Entity (" + statusText + ") - Path too large, NSE with 16bit indexes + subindex";
                                    case 35: return "Response from CIP Entity (" + statusText + ") - Vendor specific error";
                                    case 36: return "Response from CIP Entity (" + statusText + ") - Vendor specific error";
                                    case 37: return "Response from CIP Entity (" + statusText + Strings.GetString(2357);
                                    case 38: return "Response from CIP Entity (" + statusText + Strings.GetString(3661);
                                    case 39: return "Response from CIP Entity (" + statusText + Strings.GetString(3848);
                                    case 40: return "Response from CIP Entity (" + statusText + Strings.GetString(3962);
                                    case 41: return "Response from CIP Entity (" + statusText + Strings.GetString(3296);
                                    default:
                                        // Statuses from 42 to 207 share one vendor-specific text,
                                        // while 0 and 208 to 255 fall to "Unknown error".
                                        if (statusCode >= 42 && statusCode <= 207)
                                            return "Response from CIP Entity (" + statusText + ") - Vendor specific error";

                                        return "Response from CIP Entity (" + statusText + ") - Unknown error";
                                }
                        }
                    // Only a category value outside the enum reaches this; it returns the raw
                    // message, which is null for reports built with the code constructor.
                    default: return message;
                }
            }
        }
    }
}
