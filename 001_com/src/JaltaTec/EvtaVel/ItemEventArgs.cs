/*
 * Turns numeric error codes from several industrial protocol families into readable messages, and
 * carries the results and change notifications of item operations. ItemEventArgs stores a
 * category, a raw code or a free-text system message, and a creation time. Its Message property
 * picks a code table by category, and every piece of text comes from ResourceStrings.Lookup by
 * integer key. ItemDataChangedEventArgs carries a list of changed data indexes. Result wraps at
 * most one ItemEventArgs, where null means success, and internal setters switch it between success
 * and failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace JaltaTec.EvtaVel
{
    /// <summary>
    /// Argument type used by all asynchronous events in EvtaVel communication items. The item event arguments provide for interactive exception handling
    /// (i.e. you can trap for specific exception types and handle them for specific errors in a number of ways
    /// independent of each other).
    /// </summary>
    public class ItemEventArgs : EventArgs
    {
        /// <summary>
        /// Error family chosen at construction. Message switches on it to decide which table
        /// interprets the code, so the same ErrorCode number means different things under different
        /// categories.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Categories category;

        /// <summary>
        /// Raw numeric code. For the ErrorCodes constructor it is the enum's integer value, and for
        /// protocol categories it is whatever the caller passed. It stays 0 when the object is
        /// built from a system message. Because it is internal, other code in the assembly can
        /// change it after construction, and Message reads it fresh on every get.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int errorCodeValue;

        /// <summary>
        /// Free text set only by the string constructor. Only the SYSTEM branch of Message reads
        /// it, and it stays null for objects built from a code.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string messageText;

        /// <summary>
        /// Each constructor sets this once from DateTime.Now, the local clock. It records when the
        /// object was created, not when Message is read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime timestamp;

        /// <summary>
        /// The item event arguments error category enumerator.
        /// </summary>
        public enum Categories
        {
            /// <summary>
            /// System error  such file IO or issues with a DTM communication stack.
            /// </summary>
            SYSTEM,
            /// <summary>
            /// General EvtaVel errors not specific to a communication protocol.
            /// </summary>
            GENERAL,
            /// <summary>
            /// Warning or low level system message
            /// </summary>
            WARNING,
            /// <summary>
            /// Allen-Bradley Common Industrial Protocol.
            /// </summary>
            AB_CIP,
            /// <summary>
            /// Allen-Bradley Programmable Controller Communications Commands.
            /// </summary>
            AB_PCCC,
            /// <summary>
            /// Modbus TCP/IP and RTU.
            /// </summary>
            MODBUS,
            /// <summary>
            /// GE SRTP/TCP/IP.
            /// </summary>
            GE_SRTP,
            /// <summary>
            /// Siemens S7.
            /// </summary>
            SI_S7
        }

        /// <summary>
        /// Item event category generic error codes.
        /// </summary>
        public enum ErrorCodes
        {
            /// <summary>
            /// null parent object in AB variable.
            /// </summary>
            NULL_PARENT,

            /// <summary>
            /// TagType is an unsupported data type in EvtaVel
            /// </summary>
            UNSUPPORTED_DATATYPE,

            /// <summary>
            /// conversion error, string data could not be converted to native data type.
            /// </summary>
            DATA_CONVERSION_ERROR,

            /// <summary>
            /// values were truncated based on data boundry limitations.
            /// </summary>
            VALUES_TRUNCATED,

            /// <summary>
            /// string value was truncted because it exceeded the length of the string controller tag
            /// </summary>
            STRING_LENGTH_EXCEEDED,

            /// <summary>
            /// The number of data elements was insufficient for the tag.
            /// </summary>
            INSUFFICIENT_WRITE_DATA,

            /// <summary>
            /// Bit level addressing is not supported with AB variable type LOGIX CIP Custom Datatype (UDT)
            /// </summary>
            BIT_NOT_SUPPORTED,

            /// <summary>
            /// Binary Array Operations are not supported with current tag type.
            /// </summary>
            ARRAY_NOT_SUPPORTED,

            /// <summary>
            /// Null object reference
            /// </summary>
            NULL_REFERENCE,

            /// <summary>
            /// Null value for tag name
            /// </summary>
            NULL_VALUE,

            /// <summary>
            /// Hardware address not recognizable
            /// </summary>
            HW_TAG_NAME_NOT_RECOGNIZABLE,

            /// <summary>
            /// Hardware defined data types may not have TagType = AUTO. This will not work on Write and will lead to binary formatting error on read.
            /// </summary>
            HW_TAG_TYPE_AUTO,

            /// <summary>
            /// Hardware defined tag not appropriate for protocol.
            /// </summary>
            HW_TAG_NAME_INVALID_VALUE,

            /// <summary>
            /// The control byte count exceeds data boundry
            /// </summary>
            DATA_BOUNDRY_EXCEEDED,

            /// <summary>
            /// ReadString/WriteString
            /// </summary>
            INVALID_STRING_LENGTH,

            /// <summary>
            /// Elements is a required property to define this hardware defined address..
            /// </summary>
            ELEMENTS_INVALID_VALUE,

            /// <summary>
            /// Driver is in process of disposing.
            /// </summary>
            DISPOSING,

            /// <summary>
            /// Hardware defined String addresses may not use TagType Auto
            /// </summary>
            HW_TAG_TYPE_AUTO_NOT_VALID_FOR_STRINGS,

            /// <summary>
            /// SimType not support for write operation.
            /// </summary>
            WRITE_SIMTYPE_NOT_SUPPORTED,

            /// <summary>
            /// String is not a valid tagname for TagType.
            /// </summary>
            HW_TAG_NAME_INVALID_FOR_TAG_TYPE,

            /// <summary>
            /// String is not a valid tagname for DataType.
            /// </summary>
            HW_TAG_NAME_INVALID_FOR_DATA_TYPE,

            /// <summary>
            /// Read Only Tag
            /// </summary>
            READ_ONLY_TAG,

            /// <summary>
            /// Data Type does not support read and/or write via Register Read/Write.
            /// </summary>
            UNSUPPORTED_REGISTER_DATATYPE,

            /// <summary>
            /// Structure Length property must be set before ReadStructureData() or WriteStructureData() is called.
            /// </summary>
            STRUCTURE_LENGTH_PROPERTY_NOT_SET,

            /// <summary>
            /// Packed ASCII data indicated an odd length value.
            /// </summary>
            PACKED_ASCII_ODD_LENGTH,

            /// <summary>
            /// Data size does not match size of expected data.
            /// </summary>
            DATA_SIZE_MISMATCH,

            /// <summary>
            /// Has implicit value 26, which case 26 of GetGeneralMessage matches. Every member's
            /// value comes from its position, 0 to 29, so inserting or reordering members shifts
            /// the numbers and pairs later codes with the wrong message text.
            /// </summary>
            SYMBOLIC_LOOKUP_FAILED,

            /// <summary>
            /// Bit specifier is not valid for this tagname.
            /// </summary>
            HW_TAG_NAME_INVALID_BIT_SPECIFIER,

            /// <summary>
            /// The Tag's data type is not supported for the specified controller (PLC).
            /// </summary>
            HWDATATYPE_NOT_SUPPORTED_FOR_SPECIFIED_CONTROLLER,

            /// <summary>
            /// Data in controller does not match TAG_DATA_TYPES in PDT. Controller CDT may have been updated.
            /// </summary>
            CONTROLLER_DATA_DOES_NOT_MATCH_PDT_DEFINITION,
        }

        /// <summary>
        /// Used for protocol-specific codes. The int is stored untouched and interpreted later by
        /// the category's table in Message, so the caller must supply it in the form that table
        /// expects; for GE_SRTP, for example, the branch reads bits 8 to 15 and sometimes bits 0 to
        /// 7. messageText remains null.
        /// </summary>
        internal ItemEventArgs(Categories category, int code)
        {
            this.category = category;
            errorCodeValue = code;
            timestamp = DateTime.Now;
        }

        /// <summary>
        /// Fixes the category to GENERAL and stores the enum's integer value so GetGeneralMessage
        /// can match it. For example, ErrorCodes.READ_ONLY_TAG is stored as 21.
        /// </summary>
        internal ItemEventArgs(ErrorCodes code)
        {
            category = Categories.GENERAL;
            errorCodeValue = (int)code;
            timestamp = DateTime.Now;
        }

        /// <summary>
        /// Wraps free text as a SYSTEM error. errorCodeValue keeps its default of 0, so ErrorCode
        /// reports 0 for these objects.
        /// </summary>
        internal ItemEventArgs(string systemMessage)
        {
            category = Categories.SYSTEM;
            messageText = systemMessage;
            timestamp = DateTime.Now;
        }

        /// <summary>
        /// Gets the timestamp of the item event exception argument. This is the same as that of the Result object in which it is returned.
        /// </summary>
        public DateTime Timestamp => timestamp;

        /// <summary>
        /// Gets the error category of the item event exception argument.
        /// </summary>
        public Categories Category => category;

        /// <summary>
        /// Gets the error code of the item event exception argument based on the variable type.
        /// </summary>
        public int ErrorCode => errorCodeValue;

        /// <summary>
        /// Gets the error message of the item event argument.
        /// </summary>
        public string Message
        {
            // Builds the text on every read, with no caching. Each branch returns a resource
            // string looked up by integer key, sometimes joined with the code formatted by the
            // format string stored under key 9906.
            get
            {
                // The category alone decides which table interprets errorCodeValue. The same
                // number, for example 5, gives different text under AB_PCCC, MODBUS and SI_S7, and
                // under GENERAL it means the sixth ErrorCodes member.
                switch (category)
                {
                    case Categories.SYSTEM:
                        // The stored text is appended after a looked-up prefix. When a SYSTEM
                        // object came from the category-and-code constructor, messageText is null,
                        // and C# string concatenation treats null as empty, so only the prefix is
                        // returned.
                        return ResourceStrings.Lookup(12503) + messageText;
                    case Categories.GENERAL:
                        return GetGeneralMessage();
                    // CIP codes go through a two-stage lookup in GetCipMessage rather than a
                    // single switch.
                    case Categories.AB_CIP:
                        return GetCipMessage();
                    case Categories.AB_PCCC:
                        // Exact-value table. The values 1 to 8, the multiples of 16 from 16 to
                        // 224, and the run 61441 to 61471 each have an entry. Any other value, for
                        // example 9 or 17, falls to the default.
                        switch (errorCodeValue)
                        {
                            case 1:
                                return ResourceStrings.Lookup(63131);
                            case 2:
                                return ResourceStrings.Lookup(62730);
                            case 3:
                                return ResourceStrings.Lookup(62672);
                            case 4:
                                return ResourceStrings.Lookup(62621);
                            case 5:
                                return ResourceStrings.Lookup(62531);
                            case 6:
                                return ResourceStrings.Lookup(62499);
                            case 7:
                                return ResourceStrings.Lookup(60397);
                            case 8:
                                return ResourceStrings.Lookup(60316);
                            case 16:
                                return ResourceStrings.Lookup(60260);
                            case 32:
                                return ResourceStrings.Lookup(59920);
                            case 48:
                                return ResourceStrings.Lookup(59880);
                            case 64:
                                return ResourceStrings.Lookup(59657);
                            case 80:
                                return ResourceStrings.Lookup(59614);
                            case 96:
                                return ResourceStrings.Lookup(59563);
                            case 112:
                                return ResourceStrings.Lookup(59506);
                            case 128:
                                return ResourceStrings.Lookup(59454);
                            case 144:
                                return ResourceStrings.Lookup(61343);
                            // Codes 160 and 192 resolve to the same resource key, as do 208 and
                            // 224, and also 61468 and 61469. Changing one of these shared texts
                            // changes the message for both codes.
                            case 160:
                                return ResourceStrings.Lookup(61162);
                            case 176:
                                return ResourceStrings.Lookup(61079);
                            case 192:
                                return ResourceStrings.Lookup(61162);
                            case 208:
                                return ResourceStrings.Lookup(60932);
                            case 224:
                                return ResourceStrings.Lookup(60932);
                            case 61441:
                                return ResourceStrings.Lookup(60801);
                            case 61442:
                                return ResourceStrings.Lookup(60795);
                            case 61443:
                                return ResourceStrings.Lookup(60660);
                            case 61444:
                                return ResourceStrings.Lookup(60498);
                            case 61445:
                                return ResourceStrings.Lookup(60419);
                            case 61446:
                                return ResourceStrings.Lookup(58078);
                            case 61447:
                                return ResourceStrings.Lookup(57594);
                            case 61448:
                                return ResourceStrings.Lookup(57517);
                            case 61449:
                                return ResourceStrings.Lookup(59111);
                            case 61450:
                                return ResourceStrings.Lookup(58947);
                            case 61451:
                                return ResourceStrings.Lookup(58897);
                            case 61452:
                                return ResourceStrings.Lookup(54551);
                            case 61453:
                                return ResourceStrings.Lookup(54524);
                            case 61454:
                                return ResourceStrings.Lookup(52165);
                            case 61455:
                                return ResourceStrings.Lookup(52130);
                            case 61456:
                                return ResourceStrings.Lookup(52095);
                            case 61457:
                                return ResourceStrings.Lookup(52009);
                            case 61458:
                                return ResourceStrings.Lookup(51948);
                            case 61459:
                                return ResourceStrings.Lookup(51807);
                            case 61460:
                                return ResourceStrings.Lookup(51433);
                            case 61461:
                                return ResourceStrings.Lookup(51362);
                            case 61462:
                                return ResourceStrings.Lookup(51303);
                            case 61463:
                                return ResourceStrings.Lookup(53194);
                            case 61464:
                                return ResourceStrings.Lookup(53121);
                            case 61465:
                                return ResourceStrings.Lookup(53056);
                            case 61466:
                                return ResourceStrings.Lookup(53005);
                            case 61467:
                                return ResourceStrings.Lookup(52952);
                            case 61468:
                                return ResourceStrings.Lookup(52409);
                            case 61469:
                                return ResourceStrings.Lookup(52409);
                            case 61470:
                                return ResourceStrings.Lookup(52309);
                            case 61471:
                                return ResourceStrings.Lookup(52267);
                            default:
                                // Unlisted codes still produce text: the code, formatted with the
                                // key-9906 format string, is placed between a fixed prefix and a
                                // fixed suffix, so the raw number reaches the reader.
                                return ResourceStrings.Lookup(50132) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(50051);
                        }
                    case Categories.MODBUS:
                        // Every branch, the default included, starts with the same prefix and the
                        // formatted code; only the trailing resource text varies. Codes 0, 7 and
                        // 9, negative values, and anything above 11 take the default suffix.
                        switch (errorCodeValue)
                        {
                            case 1:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(50039);
                            case 2:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(49483);
                            case 3:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(50699);
                            case 4:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(50218);
                            case 5:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(80399);
                            case 6:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(81793);
                            case 8:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(81295);
                            case 10:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(80926);
                            case 11:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(78643);
                            default:
                                return ResourceStrings.Lookup(50009) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(78353);
                        }
                    // The braces give this branch its own scope for the local byte b.
                    case Categories.GE_SRTP:
                        {
                            // Only bits 8 to 15 choose the branch; higher bits are masked off. For
                            // 0x05FE (1534), 1534 & 0xFF00 is 0x0500, and shifting right by 8
                            // gives 5, so the nested table below is used. For 0x0201 the result is
                            // 2, and the low byte is ignored.
                            byte b = (byte)((errorCodeValue & 0xFF00) >> 8);
                            switch (b)
                            {
                                // High bytes 1, 2, 4, 6 and 7 each map to a single text without
                                // looking at the low byte. Only high byte 5 looks further.
                                case 1:
                                    return ResourceStrings.Lookup(78118);
                                case 2:
                                    return ResourceStrings.Lookup(78070);
                                case 4:
                                    return ResourceStrings.Lookup(77937);
                                case 5:
                                    {
                                        // The low byte is read only when the high byte is 5.
                                        // Continuing the 0x05FE example, 0x05FE & 0xFF is 254,
                                        // which maps to key 79530.
                                        byte b2 = (byte)(errorCodeValue & 0xFF);
                                        switch (b2)
                                        {
                                            // Entries run downward from 255 to 178. Any low byte
                                            // of 177 or less reaches the default below.
                                            case byte.MaxValue:
                                                return ResourceStrings.Lookup(79639);
                                            case 254:
                                                return ResourceStrings.Lookup(79530);
                                            case 253:
                                                return ResourceStrings.Lookup(79197);
                                            case 252:
                                                return ResourceStrings.Lookup(78956);
                                            case 251:
                                                return ResourceStrings.Lookup(78892);
                                            case 250:
                                                return ResourceStrings.Lookup(77678);
                                            case 249:
                                                return ResourceStrings.Lookup(77506);
                                            case 248:
                                                return ResourceStrings.Lookup(74997);
                                            case 247:
                                                return ResourceStrings.Lookup(74872);
                                            case 246:
                                                return ResourceStrings.Lookup(72667);
                                            case 245:
                                                return ResourceStrings.Lookup(72601);
                                            case 244:
                                                return ResourceStrings.Lookup(72322);
                                            case 243:
                                                return ResourceStrings.Lookup(72983);
                                            case 242:
                                                return ResourceStrings.Lookup(72919);
                                            case 241:
                                                return ResourceStrings.Lookup(72781);
                                            case 240:
                                                return ResourceStrings.Lookup(72723);
                                            case 239:
                                                return ResourceStrings.Lookup(70491);
                                            case 238:
                                                return ResourceStrings.Lookup(70710);
                                            case 237:
                                                return ResourceStrings.Lookup(68488);
                                            case 236:
                                                return ResourceStrings.Lookup(68428);
                                            case 235:
                                                return ResourceStrings.Lookup(68363);
                                            case 234:
                                                return ResourceStrings.Lookup(68406);
                                            case 233:
                                                return ResourceStrings.Lookup(68231);
                                            case 232:
                                                return ResourceStrings.Lookup(68182);
                                            case 231:
                                                return ResourceStrings.Lookup(68131);
                                            case 230:
                                                return ResourceStrings.Lookup(67273);
                                            case 229:
                                                return ResourceStrings.Lookup(67212);
                                            case 228:
                                                return ResourceStrings.Lookup(67073);
                                            case 227:
                                                return ResourceStrings.Lookup(66735);
                                            case 226:
                                                return ResourceStrings.Lookup(66663);
                                            case 225:
                                                return ResourceStrings.Lookup(97222);
                                            case 224:
                                                return ResourceStrings.Lookup(97168);
                                            case 223:
                                                return ResourceStrings.Lookup(91120);
                                            case 222:
                                                return ResourceStrings.Lookup(90802);
                                            case 221:
                                                return ResourceStrings.Lookup(90684);
                                            case 220:
                                                return ResourceStrings.Lookup(90553);
                                            case 219:
                                                return ResourceStrings.Lookup(90383);
                                            case 218:
                                                return ResourceStrings.Lookup(90311);
                                            case 217:
                                                return ResourceStrings.Lookup(90262);
                                            case 216:
                                                return ResourceStrings.Lookup(89755);
                                            case 215:
                                                return ResourceStrings.Lookup(89683);
                                            case 214:
                                                return ResourceStrings.Lookup(89436);
                                            case 213:
                                                return ResourceStrings.Lookup(89307);
                                            case 212:
                                                return ResourceStrings.Lookup(89258);
                                            case 211:
                                                return ResourceStrings.Lookup(89200);
                                            case 210:
                                                return ResourceStrings.Lookup(86955);
                                            case 209:
                                                return ResourceStrings.Lookup(86797);
                                            case 208:
                                                return ResourceStrings.Lookup(86756);
                                            case 207:
                                                return ResourceStrings.Lookup(86598);
                                            case 206:
                                                return ResourceStrings.Lookup(86585);
                                            case 205:
                                                return ResourceStrings.Lookup(86420);
                                            case 204:
                                                return ResourceStrings.Lookup(86296);
                                            case 203:
                                                return ResourceStrings.Lookup(86145);
                                            case 202:
                                                return ResourceStrings.Lookup(86128);
                                            case 201:
                                                return ResourceStrings.Lookup(87948);
                                            case 200:
                                                return ResourceStrings.Lookup(87816);
                                            case 199:
                                                return ResourceStrings.Lookup(82349);
                                            case 198:
                                                return ResourceStrings.Lookup(82227);
                                            case 197:
                                                return ResourceStrings.Lookup(81986);
                                            case 196:
                                                return ResourceStrings.Lookup(83869);
                                            case 195:
                                                return ResourceStrings.Lookup(83672);
                                            case 194:
                                                return ResourceStrings.Lookup(83557);
                                            case 193:
                                                return ResourceStrings.Lookup(83422);
                                            case 192:
                                                return ResourceStrings.Lookup(83387);
                                            case 191:
                                                return ResourceStrings.Lookup(83243);
                                            case 190:
                                                return ResourceStrings.Lookup(83170);
                                            case 189:
                                                return ResourceStrings.Lookup(83128);
                                            case 188:
                                                return ResourceStrings.Lookup(112205);
                                            case 187:
                                                return ResourceStrings.Lookup(112161);
                                            case 186:
                                                return ResourceStrings.Lookup(111750);
                                            case 185:
                                                return ResourceStrings.Lookup(108412);
                                            case 184:
                                                return ResourceStrings.Lookup(108256);
                                            case 183:
                                                return ResourceStrings.Lookup(108112);
                                            case 182:
                                                return ResourceStrings.Lookup(108011);
                                            case 181:
                                                return ResourceStrings.Lookup(107842);
                                            case 180:
                                                return ResourceStrings.Lookup(107658);
                                            case 179:
                                                return ResourceStrings.Lookup(107535);
                                            case 178:
                                                return ResourceStrings.Lookup(105396);
                                            default:
                                                // Fallback made of a prefix, the low byte in plain
                                                // decimal, and a suffix. No format string is used
                                                // here, unlike the other categories, so a low byte
                                                // of 100 appears as the digits 100.
                                                return ResourceStrings.Lookup(105232) + b2.ToString() + ResourceStrings.Lookup(104152);
                                        }
                                    }
                                case 6:
                                    return ResourceStrings.Lookup(104064);
                                case 7:
                                    return ResourceStrings.Lookup(104057);
                                default:
                                    // High bytes with no entry, including 0 and 3, reuse the
                                    // prefix of the nested default but take a different suffix.
                                    // The byte is again shown in plain decimal.
                                    return ResourceStrings.Lookup(105232) + b.ToString() + ResourceStrings.Lookup(103868);
                            }
                        }
                    case Categories.SI_S7:
                        // S7 formatting lives in GetS7Message, which always puts the formatted
                        // code in its prefix.
                        return GetS7Message();
                    default:
                        // Reached by WARNING, which has no branch here, and by any integer cast to
                        // Categories that lies outside the defined members.
                        return ResourceStrings.Lookup(121522);
                }
            }
        }

        /// <summary>
        /// Maps the ErrorCodes values 0 to 29 to text, one case per member in declaration order.
        /// Any value outside that range, such as a negative code, returns the generic text under
        /// key 10034.
        /// </summary>
        private string GetGeneralMessage()
        {
            switch (errorCodeValue)
            {
                case 0:
                    return ResourceStrings.Lookup(12415);
                case 1:
                    return ResourceStrings.Lookup(14315);
                case 2:
                    return ResourceStrings.Lookup(14130);
                case 3:
                    return ResourceStrings.Lookup(10150);
                case 4:
                    return ResourceStrings.Lookup(13845);
                case 5:
                    return ResourceStrings.Lookup(13686);
                case 6:
                    return ResourceStrings.Lookup(13344);
                case 7:
                    return ResourceStrings.Lookup(11252);
                case 8:
                    return ResourceStrings.Lookup(11018);
                case 9:
                    return ResourceStrings.Lookup(10991);
                case 10:
                    return ResourceStrings.Lookup(10824);
                case 11:
                    return ResourceStrings.Lookup(10779);
                case 12:
                    return ResourceStrings.Lookup(10434);
                case 13:
                    return ResourceStrings.Lookup(10384);
                case 14:
                    return ResourceStrings.Lookup(12170);
                case 15:
                    return ResourceStrings.Lookup(12132);
                case 16:
                    return ResourceStrings.Lookup(11919);
                case 17:
                    return ResourceStrings.Lookup(11890);
                case 18:
                    return ResourceStrings.Lookup(11603);
                case 19:
                    return ResourceStrings.Lookup(11560);
                case 20:
                    return ResourceStrings.Lookup(9042);
                case 21:
                    return ResourceStrings.Lookup(11407);
                case 22:
                    return ResourceStrings.Lookup(11344);
                case 23:
                    return ResourceStrings.Lookup(9165);
                case 24:
                    return ResourceStrings.Lookup(8940);
                case 25:
                    return ResourceStrings.Lookup(8888);
                case 26:
                    return ResourceStrings.Lookup(8745);
                case 27:
                    return ResourceStrings.Lookup(8441);
                case 28:
                    return ResourceStrings.Lookup(8272);
                case 29:
                    return ResourceStrings.Lookup(8249);
                // Also catches codes outside 0 to 29 that reached GENERAL through the
                // category-and-code constructor instead of the ErrorCodes one.
                default:
                    return ResourceStrings.Lookup(10034);
            }
        }

        /// <summary>
        /// Works in two stages. First it tries an exact match on the full 32-bit code. If nothing
        /// matches, it treats the low byte alone as a general status and looks it up in a second
        /// table. A new full-code entry therefore overrides whatever the low-byte table would
        /// return for that value.
        /// </summary>
        private string GetCipMessage()
        {
            switch (errorCodeValue)
            {
                // From here through case 65796, the message embeds the formatted full code. The
                // entries from case 261 onward return fixed text with no code in it.
                case 16777473:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9911);
                case 16974081:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9839);
                case 17170689:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9757);
                case 17236225:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9780);
                case 17301761:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9609);
                case 17367297:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9547);
                case 17826049:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(9475);
                case 17891585:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(6402);
                case 18088193:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(6376);
                case 18153729:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(8161);
                case 18219265:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(8096);
                case 18350337:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(8034);
                case 18481409:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(2484);
                case 33751297:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(2423);
                case 33816833:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(2248);
                case 33882369:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(2113);
                case 33947905:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(4051);
                case 50397441:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3979);
                case 50462977:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(4000);
                case 50528513:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3851);
                case 50659585:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3878);
                case 51446017:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3804);
                case 51511553:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3742);
                case 51708161:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3694);
                case 51839233:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3619);
                case 260:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3578);
                case 65796:
                    return ResourceStrings.Lookup(9877) + errorCodeValue.ToString(ResourceStrings.Lookup(9906)) + ResourceStrings.Lookup(3114);
                case 261:
                    return ResourceStrings.Lookup(27806);
                case 65797:
                    return ResourceStrings.Lookup(25491);
                case 287:
                    return ResourceStrings.Lookup(25401);
                case 536936959:
                    return ResourceStrings.Lookup(24571);
                case 537002495:
                    return ResourceStrings.Lookup(24468);
                case 538444287:
                    return ResourceStrings.Lookup(24423);
                case 538640895:
                    return ResourceStrings.Lookup(24341);
                case 538706431:
                    return ResourceStrings.Lookup(24257);
                case 553648639:
                    return ResourceStrings.Lookup(24233);
                case 553714175:
                    return ResourceStrings.Lookup(24051);
                case 553779711:
                    return ResourceStrings.Lookup(16674);
                case 553845247:
                    return ResourceStrings.Lookup(16524);
                case 553910783:
                    return ResourceStrings.Lookup(16489);
                case 553976319:
                    return ResourceStrings.Lookup(16411);
                case 554041855:
                    return ResourceStrings.Lookup(18386);
                case 554107391:
                    return ResourceStrings.Lookup(18317);
                case 554172927:
                    return ResourceStrings.Lookup(18251);
                case 554238463:
                    return ResourceStrings.Lookup(18188);
                case 554303999:
                    return ResourceStrings.Lookup(18118);
                case 554369535:
                    return ResourceStrings.Lookup(18057);
                case 554566143:
                    return ResourceStrings.Lookup(18106);
                case 554631679:
                    return ResourceStrings.Lookup(18007);
                case 554697215:
                    return ResourceStrings.Lookup(17924);
                case 554762751:
                    return ResourceStrings.Lookup(46014);
                case 554828287:
                    return ResourceStrings.Lookup(45347);
                case 554893823:
                    return ResourceStrings.Lookup(45290);
                case 554959359:
                    return ResourceStrings.Lookup(45202);
            }

            // Reached only when no full-code match was found. Masking with 0xFF and casting keeps
            // bits 0 to 7: 773 (0x0305) gives 5, and 300 (0x012C) gives 44.
            byte generalStatus = (byte)(errorCodeValue & 0xFF);
            // The prefix shows only the status byte, formatted with the key-9906 format string,
            // not the full code. The higher bytes of the code therefore do not appear in these
            // messages.
            string prefix = ResourceStrings.Lookup(45122) + generalStatus.ToString(ResourceStrings.Lookup(9906));
            // Statuses 1 to 41 are listed one by one, with 35 and 36 merged. The default splits
            // the remaining values into a shared range and a catch-all.
            switch (generalStatus)
            {
                case 1:
                    return prefix + ResourceStrings.Lookup(45160);
                case 2:
                    return prefix + ResourceStrings.Lookup(47032);
                case 3:
                    return prefix + ResourceStrings.Lookup(41112);
                case 4:
                    return prefix + ResourceStrings.Lookup(41005);
                case 5:
                    return prefix + ResourceStrings.Lookup(42836);
                case 6:
                    return prefix + ResourceStrings.Lookup(42364);
                case 7:
                    return prefix + ResourceStrings.Lookup(42188);
                case 8:
                    return prefix + ResourceStrings.Lookup(39896);
                case 9:
                    return prefix + ResourceStrings.Lookup(39685);
                case 10:
                    return prefix + ResourceStrings.Lookup(39514);
                case 11:
                    return prefix + ResourceStrings.Lookup(39404);
                case 12:
                    return prefix + ResourceStrings.Lookup(39238);
                case 13:
                    return prefix + ResourceStrings.Lookup(38962);
                case 14:
                    return prefix + ResourceStrings.Lookup(40858);
                case 15:
                    return prefix + ResourceStrings.Lookup(40731);
                case 16:
                    return prefix + ResourceStrings.Lookup(40561);
                case 17:
                    return prefix + ResourceStrings.Lookup(40296);
                case 18:
                    return prefix + ResourceStrings.Lookup(40180);
                case 19:
                    return prefix + ResourceStrings.Lookup(39982);
                case 20:
                    return prefix + ResourceStrings.Lookup(37781);
                case 21:
                    return prefix + ResourceStrings.Lookup(37657);
                case 22:
                    return prefix + ResourceStrings.Lookup(37590);
                case 23:
                    return prefix + ResourceStrings.Lookup(37417);
                case 24:
                    return prefix + ResourceStrings.Lookup(36937);
                case 25:
                    return prefix + ResourceStrings.Lookup(38855);
                case 26:
                    return prefix + ResourceStrings.Lookup(38731);
                case 27:
                    return prefix + ResourceStrings.Lookup(38530);
                case 28:
                    return prefix + ResourceStrings.Lookup(38038);
                case 29:
                    return prefix + ResourceStrings.Lookup(35796);
                case 30:
                    return prefix + ResourceStrings.Lookup(35606);
                case 31:
                    return prefix + ResourceStrings.Lookup(35254);
                case 32:
                    return prefix + ResourceStrings.Lookup(34833);
                case 33:
                    return prefix + ResourceStrings.Lookup(36638);
                case 34:
                    return prefix + ResourceStrings.Lookup(36471);
                // Statuses 35 and 36 share one text, and the range check in the default branch
                // reuses it as well.
                case 35:
                case 36:
                    return prefix + ResourceStrings.Lookup(36124);
                case 37:
                    return prefix + ResourceStrings.Lookup(36051);
                case 38:
                    return prefix + ResourceStrings.Lookup(64768);
                case 39:
                    return prefix + ResourceStrings.Lookup(64602);
                case 40:
                    return prefix + ResourceStrings.Lookup(62060);
                case 41:
                    return prefix + ResourceStrings.Lookup(61810);
                default:
                    // Statuses 42 through 207 all reuse the text of 35 and 36; code 300 from the
                    // example above gives status 44 and lands here. Status 0 and statuses 208 to
                    // 255 fall through to key 63465.
                    if (generalStatus >= 42 && generalStatus <= 207)
                    {
                        return prefix + ResourceStrings.Lookup(36124);
                    }
                    return prefix + ResourceStrings.Lookup(63465);
            }
        }

        /// <summary>
        /// Unlike the CIP lookup, the full code is matched exactly and shown in the prefix, with no
        /// splitting into bytes. Any unlisted value gets the default suffix.
        /// </summary>
        private string GetS7Message()
        {
            string prefix = ResourceStrings.Lookup(103793) + errorCodeValue.ToString(ResourceStrings.Lookup(9906));
            switch (errorCodeValue)
            {
                case 1:
                    return prefix + ResourceStrings.Lookup(98485);
                case 3:
                    return prefix + ResourceStrings.Lookup(98389);
                case 4:
                    return prefix + ResourceStrings.Lookup(128206);
                case 5:
                    return prefix + ResourceStrings.Lookup(125866);
                case 6:
                    return prefix + ResourceStrings.Lookup(125498);
                case 7:
                    return prefix + ResourceStrings.Lookup(126916);
                case 10:
                    return prefix + ResourceStrings.Lookup(126783);
                case 32768:
                    return prefix + ResourceStrings.Lookup(126602);
                case 32769:
                    return prefix + ResourceStrings.Lookup(126530);
                case 33025:
                    return prefix + ResourceStrings.Lookup(126477);
                case 33026:
                    return prefix + ResourceStrings.Lookup(126341);
                case 33027:
                    return prefix + ResourceStrings.Lookup(126168);
                case 33028:
                    return prefix + ResourceStrings.Lookup(126141);
                case 33029:
                    return prefix + ResourceStrings.Lookup(123682);
                case 33030:
                    return prefix + ResourceStrings.Lookup(123566);
                case 33031:
                    return prefix + ResourceStrings.Lookup(123407);
                // Code 33034 resolves to the same key, 126783, as code 10 above, so both codes
                // show identical trailing text.
                case 33034:
                    return prefix + ResourceStrings.Lookup(126783);
                // Values 33280, 33536, 34048 and 34560 are matched as whole numbers; their low
                // bytes are not examined separately.
                case 33280:
                    return prefix + ResourceStrings.Lookup(123310);
                case 33536:
                    return prefix + ResourceStrings.Lookup(123218);
                case 34048:
                    return prefix + ResourceStrings.Lookup(123199);
                case 34560:
                    return prefix + ResourceStrings.Lookup(123014);
                case 34562:
                    return prefix + ResourceStrings.Lookup(124904);
                case 53761:
                    return prefix + ResourceStrings.Lookup(124852);
                case 53762:
                    return prefix + ResourceStrings.Lookup(124780);
                case 53763:
                    return prefix + ResourceStrings.Lookup(124584);
                case 53764:
                    return prefix + ResourceStrings.Lookup(124510);
                case 53765:
                // 53765 and 53766 share one text, as do 53769 and 53774 below. The values 53768,
                // 53770 to 53773 and 53775 have no case and get the default.
                case 53766:
                    return prefix + ResourceStrings.Lookup(124430);
                case 53767:
                    return prefix + ResourceStrings.Lookup(124381);
                case 53769:
                case 53774:
                    return prefix + ResourceStrings.Lookup(123919);
                case 53776:
                    return prefix + ResourceStrings.Lookup(121649);
                // Every unlisted value, including 0, 2, 8 and 9, lands here with the default text
                // after the formatted code.
                default:
                    return prefix + ResourceStrings.Lookup(121582);
            }
        }
    }

    /// <summary>
    /// Argument type used for asynchronous ItemDataChanged() events. Held in a list, each element is the index of
    /// a data value in the Item's underlying data array that has changed. This event, unlike ItemDataRead(), which
    /// is generated on each read regardless of whether any data has changed, is only generated if one or more of
    /// the items' underlying data has been changed at the completion of an asynchronous method.
    /// </summary>
    public class ItemDataChangedEventArgs : EventArgs
    {


        /// <summary>
        /// Holds the caller's list object itself. Assigning a List reference does not copy it, so
        /// later changes the owner makes to that list show through this property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<int> dataChangedIndexList;

        /// <summary>
        /// Accepts any list, including null or an empty list, without checks. Readers get exactly
        /// what was passed in.
        /// </summary>
        internal ItemDataChangedEventArgs(List<int> indexList)
        {
            dataChangedIndexList = indexList;

        }

        /// <summary>
        /// Gets the list of indexes for any of the item's data elements which have changed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<int> DataChangedIndexList
        {
            // Returns the stored reference: the same object the constructor received, or the one
            // the setter last assigned.
            get
            {
                return dataChangedIndexList;
            }
            // This public setter lets an event handler replace the list, or set it to null, for
            // any later reader of the same args object.
            set
            {
                dataChangedIndexList = value;
            }
        }



    }
    /// <summary>
    /// Return type returned by most asynchronous methods in the ASComm library. It contains an event argument that can indicate success or failure
    /// and if applicable, provide a protocol specific error code.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// The only state of Result: null means success, and any ItemEventArgs means failure. IsOK
        /// reads this field directly, so there is no separate success flag to keep in step.
        /// </summary>
        private ItemEventArgs evArgs;

        /// <summary>
        /// Gets the event arguments object. If the underlying asynchronous communications call, and by extension the Result class,
        /// returns success then the event arguments object will be null,  If an error occured, the return is false and
        /// the event arguments can be parsed for protocol specific error information.
        /// </summary>
        public ItemEventArgs EvArgs => evArgs;
        /// <summary>
        /// Gets a bool value indicating whether the completion of the method that returned this result was successful. Exception information
        /// can be accessed via the Result.EvArgs.
        /// </summary>
        public bool IsOK => evArgs == null;

        /// <summary>
        /// Marks the result as successful by dropping any earlier error.
        /// </summary>
        internal void ClearEvArgs()
        {
            evArgs = null;
        }

        /// <summary>
        /// Replaces any existing error with a new SYSTEM-category object whose timestamp is taken
        /// now. A protocol code stored earlier is lost.
        /// </summary>
        internal void SetSystemMessage(string message)
        {
            evArgs = new ItemEventArgs(message);
        }

        /// <summary>
        /// Stores the given object as-is, sharing it rather than copying it. Passing null has the
        /// same effect as ClearEvArgs and makes IsOK true.
        /// </summary>
        internal void SetEvArgs(ItemEventArgs args)
        {
            evArgs = args;

        }
    }


}
