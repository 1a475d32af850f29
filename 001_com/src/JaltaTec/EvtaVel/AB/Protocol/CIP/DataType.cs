/*
 * Lists CIP tag type codes and translates a raw 16-bit type code into a .NET type, a named TagType
 * or an element size in bytes. The three translators are independent but share one rule: low byte
 * 0xC1 with a high byte from 0x00 to 0x07 counts as BOOL. They differ on codes they don't
 * recognize. ToSystemType falls back to Object, ToTagType falls back to UNKNOWN, and
 * GetSizeInBytes throws.
 */
using System;

namespace JaltaTec.EvtaVel.AB.Protocol.CIP
{
    /// <summary>
    /// Class for listing CIP Data types.
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// Enumeration for Tag Types
        /// </summary>
        public enum TagType : ushort
        {
            /// <summary>
            /// Unknown tag type.
            /// </summary>
            UNKNOWN = 0x00,
            /// <summary>
            /// Boolean (1 bit).
            /// </summary>
            BOOL = 0xC1,
            /// <summary>
            /// Signed 8-bit integer.
            /// </summary>
            SINT = 0xC2,
            /// <summary>
            /// Signed 16-bit integer.
            /// </summary>
            INT = 0xC3,
            /// <summary>
            /// Signed 32-bit integer.
            /// </summary>
            DINT = 0xC4,
            /// <summary>
            /// Signed 64-bit integer.
            /// </summary>
            LINT = 0xC5,
            /// <summary>
            /// Unsigned 8-bit integer.
            /// </summary>
            USINT = 0xC6,
            /// <summary>
            /// Unsigned 16-bit integer.
            /// </summary>
            UINT = 0xC7,
            /// <summary>
            /// Unsigned 32-bit integer.
            /// </summary>
            UDINT = 0xC8,
            /// <summary>
            /// Unsigned 64-bit integer.
            /// </summary>
            ULINT = 0xC9,
            /// <summary>
            /// 32-bit floating point number.
            /// </summary>
            REAL = 0xCA,
            /// <summary>
            /// 64-bit floating point number.
            /// </summary>
            LREAL = 0xCB,
            /// <summary>
            /// STRING value.
            /// </summary>
            STRING = 0xD0,
            /// <summary>
            /// BYTE value (8 bits).
            /// </summary>
            BYTE = 0xD1,
            /// <summary>
            /// WORD value (16 bits).
            /// </summary>
            WORD = 0xD2,
            /// <summary>
            /// DWORD value (32 bits).
            /// </summary>
            DWORD = 0xD3,
            /// <summary>
            /// LWORD value (64 bits).
            /// </summary>
            LWORD = 0xD4,
            /// <summary>
            /// STRUCT type.
            /// </summary>
            STRUCTURE = 0x2A0,
        }

        /// <summary>
        /// Maps a raw code to the .NET type for its values. STRING maps to string, while STRUCTURE,
        /// UNKNOWN and any other code fall to Object; e.g. 0x2A0 gives Object and 0xC4 gives int.
        /// </summary>
        internal static Type ToSystemType(ushort tagType)
        {
            switch (tagType)
            {
                // 0xC1 and that value with 0x100 through 0x700 ORed in all give bool; e.g. 0x3C1
                // and 0x7C1 both match, while 0x8C1 falls to the default.
                case (int)TagType.BOOL:
                case (int)TagType.BOOL | 0x100:
                case (int)TagType.BOOL | 0x200:
                case (int)TagType.BOOL | 0x300:
                case (int)TagType.BOOL | 0x400:
                case (int)TagType.BOOL | 0x500:
                case (int)TagType.BOOL | 0x600:
                case (int)TagType.BOOL | 0x700:
                    return typeof(bool);
                case (int)TagType.SINT:
                    return typeof(sbyte);
                case (int)TagType.INT:
                    return typeof(short);
                case (int)TagType.DINT:
                    return typeof(int);
                case (int)TagType.LINT:
                    return typeof(long);
                case (int)TagType.USINT:
                    return typeof(byte);
                case (int)TagType.UINT:
                    return typeof(ushort);
                case (int)TagType.UDINT:
                    return typeof(uint);
                case (int)TagType.ULINT:
                    return typeof(ulong);
                case (int)TagType.REAL:
                    return typeof(float);
                case (int)TagType.LREAL:
                    return typeof(double);
                case (int)TagType.STRING:
                    return typeof(string);
                case (int)TagType.BYTE:
                    return typeof(byte);
                case (int)TagType.WORD:
                    return typeof(ushort);
                case (int)TagType.DWORD:
                    return typeof(uint);
                case (int)TagType.LWORD:
                    return typeof(ulong);
                // The event args' GetValues and GetStructuredValues treat Object as the structured
                // case. Adding a new code here therefore changes how such tags are decoded.
                default:
                    return typeof(Object);
            }
        }

        /// <summary>
        /// Normalizes a raw code to a named TagType. Only the BOOL codes with high bits set are
        /// folded onto their base value, so e.g. 0x1C4 gives UNKNOWN rather than DINT.
        /// </summary>
        internal static TagType ToTagType(ushort tagType)
        {
            switch (tagType)
            {
                case (int)TagType.BOOL:
                case (int)TagType.BOOL | 0x100:
                case (int)TagType.BOOL | 0x200:
                case (int)TagType.BOOL | 0x300:
                case (int)TagType.BOOL | 0x400:
                case (int)TagType.BOOL | 0x500:
                case (int)TagType.BOOL | 0x600:
                case (int)TagType.BOOL | 0x700:
                    return TagType.BOOL;
                case (int)TagType.SINT:
                    return TagType.SINT;
                case (int)TagType.INT:
                    return TagType.INT;
                case (int)TagType.DINT:
                    return TagType.DINT;
                case (int)TagType.LINT:
                    return TagType.LINT;
                case (int)TagType.USINT:
                    return TagType.USINT;
                case (int)TagType.UINT:
                    return TagType.UINT;
                case (int)TagType.UDINT:
                    return TagType.UDINT;
                case (int)TagType.ULINT:
                    return TagType.ULINT;
                case (int)TagType.REAL:
                    return TagType.REAL;
                case (int)TagType.LREAL:
                    return TagType.LREAL;
                case (int)TagType.STRING:
                    return TagType.STRING;
                case (int)TagType.BYTE:
                    return TagType.BYTE;
                case (int)TagType.WORD:
                    return TagType.WORD;
                case (int)TagType.DWORD:
                    return TagType.DWORD;
                case (int)TagType.LWORD:
                    return TagType.LWORD;
                // STRUCTURE gets its own name here, while ToSystemType returns Object for it and
                // GetSizeInBytes rejects it.
                case (int)TagType.STRUCTURE:
                    return TagType.STRUCTURE;
                default:
                    return TagType.UNKNOWN;
            }
        }

        /// <summary>
        /// Byte width of one element of a fixed-size type, always 1, 2, 4 or 8; e.g. REAL (0xCA)
        /// gives 4, and every BOOL variant counts as 1.
        /// </summary>
        internal static int GetSizeInBytes(ushort tagType)
        {
            switch (tagType)
            {
                case (int)TagType.BOOL:
                case (int)TagType.BOOL | 0x100:
                case (int)TagType.BOOL | 0x200:
                case (int)TagType.BOOL | 0x300:
                case (int)TagType.BOOL | 0x400:
                case (int)TagType.BOOL | 0x500:
                case (int)TagType.BOOL | 0x600:
                case (int)TagType.BOOL | 0x700:
                case (int)TagType.SINT:
                case (int)TagType.USINT:
                case (int)TagType.BYTE:
                    return 1;
                case (int)TagType.INT:
                case (int)TagType.UINT:
                case (int)TagType.WORD:
                    return 2;
                case (int)TagType.DINT:
                case (int)TagType.UDINT:
                case (int)TagType.DWORD:
                case (int)TagType.REAL:
                    return 4;
                case (int)TagType.LINT:
                case (int)TagType.ULINT:
                case (int)TagType.LWORD:
                case (int)TagType.LREAL:
                    return 8;
                // STRING, STRUCTURE, UNKNOWN and any other code throw ArgumentOutOfRangeException
                // instead of returning a size. Check the type first when a code may not have a
                // fixed width.
                default:
                    throw new ArgumentOutOfRangeException("CIPType", "Unrecognized Type");
            }
        }

    }
}
