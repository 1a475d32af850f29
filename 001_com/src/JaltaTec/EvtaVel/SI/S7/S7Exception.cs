/*
 * Defines an internal exception that carries an AlarmLevel and an integer code and turns the pair
 * into readable text on demand. The constructor only stores the two values and passes nothing to
 * the base Exception, so all text comes from the overridden Message. Message picks a table by
 * AlarmLevel, then a sentence by code. Most results are "ERROR:", then the code formatted through
 * ResourceStrings2.Lookup(4887), then a fixed description. Callers can read the raw values back
 * through ErrorCode and ErrorKind.
 */
using System;

namespace JaltaTec.EvtaVel.SI.S7
{
    [Serializable]
    internal class S7Exception : Exception
    {
        /// <summary>
        /// Selects which code table Message uses; it is set once, at construction.
        /// </summary>
        private readonly AlarmLevel _eClass;
        /// <summary>
        /// A code means something only together with _eClass: code 4 is a refused connection under
        /// TCPError but an invalid PG ID under ProtocolError.
        /// </summary>
        private readonly int _code;

        /// <summary>
        /// Stores the pair without checking either value, so an unlisted code or level still builds
        /// and simply yields an unknown-error message.
        /// </summary>
        public S7Exception(AlarmLevel cls_, int code_)
        {
            _eClass = cls_;
            _code = code_;
        }

        /// <summary>
        /// Rebuilt on every read from the two readonly fields rather than cached, so the text
        /// always matches ErrorCode and ErrorKind.
        /// </summary>
        public override string Message
        {
            get
            {
                // Each inner switch returns on every branch, including its default, so control
                // never falls from one AlarmLevel case into the next.
                switch (_eClass)
                {
                    // The table mixes small codes, whose texts describe the local connection
                    // state, with larger values that the hex notes mark as reported by the remote
                    // device. For example, new S7Exception(AlarmLevel.TCPError, 10) yields
                    // "ERROR:", then 10 in the looked-up format, then the time-out sentence.
                    case AlarmLevel.TCPError:
                        switch (_code)
                        {
                            case 1:
                                // The code is formatted using the string returned by
                                // ResourceStrings2.Lookup(4887) as its format, the same lookup
                                // that every coded message below uses.
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " The Ethernet adapter must be configured before any communication can be performed";
                            case 3:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error in configuration/definition of the Item";
                            case 4:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Could not connect to PLC, the connection was refused";
                            case 5:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " The PLC was disconnected for an unknown reason";
                            case 6:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Already connected to the PLC";
                            case 7:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Not connected to the PLC";
                            case 10:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " A time-out occurred. Either the PLC is not responding or it is receiving too many requests to handle";
                            case 133:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " The data received from the PLC was not in a valid format";
                            case 32768: /* 8000h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, insufficient PDU";
                            case 32769: /* 8001h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Cpu was in Stop mode";
                            case 33025: /* 8101h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Hardware error";
                            case 33026: /* 8102h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Object renumbering conflict";
                            case 33027: /* 8103h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Cpu was in read only mode";
                            case 33028: /* 8104h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Password protection prevented access";
                            case 33029: /* 8105h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Not enough work memory";
                            case 33030: /* 8106h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Not enough load memory";
                            case 33031: /* 8107h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Wrong synchronization";
                            case 33034: /* 810Ah */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Object lock error";
                            case 33280: /* 8200h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Invalid Item address";
                            case 33536: /* 8300h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Data type not supported";
                            case 34048: /* 8500h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, invalid data type or length";
                            case 34560: /* 8700h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device, Local hardware error";
                            case 34562: /* 8702h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  address null";
                            case 53761: /* D201h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  syntax error";
                            case 53762: /* D202h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  no such device";
                            case 53763: /* D203h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  no such object block exists";
                            case 53764: /* D204h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  object used";
                            case 53765: /* D205h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  low alarm priority";
                            case 53766: /* D206h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  low alarm priority";
                            case 53767: /* D207h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  no such alarm priority";
                            case 53769: /* D209h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  no such alarm message";
                            case 53774: /* D20Eh */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  no such alarm message";
                            case 53776: /* D210h */
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Error code reported by remote S7 device,  alarm message not available";
                            // Any TCPError code that is not listed, such as 2, 8 or 9, gets the
                            // generic text but still shows its number.
                            default:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Unknown Error in S7";
                        }
                    // These codes reuse TCPError numbers with different meanings, so the text is
                    // only right if the AlarmLevel given at construction is.
                    case AlarmLevel.ProtocolError:
                        switch (_code)
                        {
                            case 14:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Invalid PDU received from PLC";
                            case 4:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " invalid PG ID received from PLC";
                            case 12:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " PLC does not recognize the livelist request";
                            case 20:
                                // Unlike the other branches, this one places the formatted code
                                // after "Item address", inside the sentence.
                                return "ERROR: Item address" + _code.ToString(ResourceStrings2.Lookup(4887)) + " PLC does not recognize as valid";
                            case 21:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + "Service not currently available on this PGID";
                            default:
                                return "ERROR:" + _code.ToString(ResourceStrings2.Lookup(4887)) + " Unknown Error in S7";
                        }
                    // Only code -3 has its own text, and every other code gets the generic
                    // message. Both begin with "ERROR: " followed by a space, unlike the other
                    // tables.
                    case AlarmLevel.ClassSoftwareError:
                        if (_code == -3)
                        {
                            return "ERROR: " + _code.ToString(ResourceStrings2.Lookup(4887)) + " Software Defined Error, unable to interpret item address";
                        }
                        return "ERROR: " + _code.ToString(ResourceStrings2.Lookup(4887)) + " Unknown Error in S7";
                    // Any other AlarmLevel returns a fixed string without the code, so in that
                    // case the number is available only through ErrorCode.
                    default:
                        return "Unknown Error in S7Exception";
                }
            }
        }

        /// <summary>
        /// Gives the raw code to callers that branch on the number instead of parsing Message.
        /// </summary>
        internal int ErrorCode
        {
            get { return _code; }
        }

        /// <summary>
        /// Gives the raw AlarmLevel the code belongs to. Read it together with ErrorCode, since the
        /// same number means different things in different tables.
        /// </summary>
        internal AlarmLevel ErrorKind
        {
            get { return _eClass; }
        }
    }
}
