/*
 * Groups stateless static helpers: a check for an IPv4 dotted-quad string, conversion of octal
 * digit text to decimal text, conversions between binary values and packed BCD, extraction of high
 * and low bytes and words, and a count of the bytes a bit range spans. No method keeps state, so
 * they can be called in any order.
 */
using System;
using System.Text.RegularExpressions;

namespace JaltaTec.Util
{
    public sealed class SocketHelper
    {
        /// <summary>
        /// Determines if a given string value is a valid IPv4 address.
        /// </summary>
        /// <param name="ipAddr">The string value to evaluate.</param>
        /// <returns>Boolean.  True indicates a valid IP address, false indicates an invalid IP address.</returns>
        public static bool IsValidIPAddress(string ipAddr)
        {
            // Each octet accepts one or two digits such as "7" or "07", 100-199 through the
            // optional leading 1, and 200-255 through the other two alternatives. The anchors
            // reject "256", three-digit values with a leading zero and addresses with five parts,
            // and a null ipAddr throws from Regex.IsMatch.
            string pattern = @"^([1]?\d\d?|2[0-4]\d|25[0-5])\.([1]?\d\d?|2[0-4]\d|25[0-5])\.([1]?\d\d?|2[0-4]\d|25[0-5])\.([1]?\d\d?|2[0-4]\d|25[0-5])$";
            return Regex.IsMatch(ipAddr, pattern);
        }
    }

    public sealed class DataHelper
    {
        #region Radix Conversions
        public static string OctalToDecimal(string octalNumber)
        {
            int numSource;            // Holder for the objective of the conversion
            int resultWork;           // Numeric work value
            int exp;                  // Value of the exponent
            double numResult;         // The result of the calculation

            // The text is read as a decimal int, and each decimal digit is then treated as one
            // octal digit; text outside the int range or non-numeric text throws from int.Parse.
            numSource = int.Parse(octalNumber);
            exp = 0;
            numResult = 0.0;

            while (numSource != 0)
            {
                resultWork = numSource % 10;
                // Any digit 8 or 9 throws, so "18" is rejected while "17" gives 7*1 + 1*8 = 15,
                // returned as "15".
                if (resultWork > 7)
                {
                    throw new System.ArgumentOutOfRangeException("octalNumber", octalNumber, "Octal numbers are 0 - 7");
                }

                // Sums in double through Math.Pow and turns the result to text with the current
                // culture's number format.
                numResult = numResult + (resultWork) * System.Math.Pow(8.0, (exp++));
                numSource = numSource / 10;
            }

            return numResult.ToString();
        }
        /// <summary>
        /// Converts a decimal value to a packed byte BCD.
        /// </summary>
        /// <returns>Byte representation of specified decimal.</returns>
        public static byte DecimalToBcd(byte dec)
        {
            // Only two decimal digits fit, so 42 gives 0x42 and 123 gives 0x23, dropping the
            // hundreds digit.
            byte bcdReturn = 0;
            byte decWork = dec;

            for (int i = 0; i < 2; i++)
            {
                bcdReturn += (byte)(((byte)(decWork % 10)) * System.Math.Pow(16, i));
                decWork /= 10;
            }

            return bcdReturn;
        }
        public static byte BcdToDecimal(byte bcd)
        {
            // Nibbles above 9 are not rejected: 0x42 gives 42, but 0x1A gives 10 + 1*10 = 20.
            byte decReturn = 0;
            byte bcdWork = bcd;

            for (int i = 0; i < 2; i++)
            {
                decReturn += (byte)(((byte)(bcdWork % 16)) * System.Math.Pow(10, i));
                bcdWork /= 16;
            }

            return decReturn;
        }
        public static ushort DecimalToBcd(ushort val)
        {
            ushort bcdReturn = 0;
            ushort decWork = val;

            for (int i = 0; i < 16; i += 4)
            {
                // Each pass puts the next decimal digit into the next nibble, so 1234 gives
                // 0x1234; above 9999 the top digit is lost, and 65535 gives 0x5535.
                bcdReturn |= (ushort)((decWork % 10) << i);
                decWork /= 10;
            }

            return bcdReturn;
        }
        public static ushort BcdToDecimal(ushort bcd)
        {
            ushort decReturn = 0;
            ushort bcdWork = bcd;

            for (int i = 0; i < 4; i++)
            {
                // Reads four nibbles as decimal digits with weights 1, 10, 100 and 1000, so 0x1234
                // gives 1234.
                decReturn += (ushort)(((ushort)(bcdWork % 16)) * System.Math.Pow(10, i));
                bcdWork /= 16;
            }

            return decReturn;
        }
        public static uint DecimalToBcd(uint val)
        {
            uint bcdReturn = 0;
            uint decWork = val;

            for (int i = 0; i < 32; i += 4)
            {
                // Eight nibbles hold eight digits, so 12345678 gives 0x12345678, and any digits
                // above the eighth are dropped.
                bcdReturn |= ((decWork % 10) << i);
                decWork /= 10;
            }

            return bcdReturn;
        }
        public static uint BcdToDecimal(uint bcd)
        {
            uint decReturn = 0;
            uint bcdWork = bcd;

            for (int i = 0; i < 8; i++)
            {
                // Mirrors the ushort version with eight nibbles, weighting each by a power of ten
                // computed in double.
                decReturn += (uint)(((uint)(bcdWork % 16)) * System.Math.Pow(10, i));
                bcdWork /= 16;
            }

            return decReturn;
        }
        #endregion

        #region HIBYTE, LOBYTE, HIWORD, LOWORD

        /// <summary>
        /// The mask keeps the low 8 bits whatever the sign, so a short of -2 (0xFFFE) gives LOBYTE
        /// 0xFE.
        /// </summary>
        public static byte LOBYTE(short val) { return ((byte)(val & 0x00FF)); }
        public static byte LOBYTE(ushort val) { return ((byte)(val & 0x00FF)); }
        public static ushort LOWORD(int val) { return ((ushort)(val & 0x0000FFFF)); }
        public static ushort LOWORD(uint val) { return ((ushort)(val & 0x0000FFFF)); }
        /// <summary>
        /// The right shift of a negative short copies the sign bit, but the mask removes those
        /// bits: -2 gives HIBYTE 0xFF.
        /// </summary>
        public static byte HIBYTE(short val) { return ((byte)((val >> 8) & 0x00FF)); }
        public static byte HIBYTE(ushort val) { return ((byte)((val >> 8) & 0x00FF)); }
        /// <summary>
        /// HIWORD(-1) gives 0xFFFF, since the mask discards the sign bits the shift copies in.
        /// </summary>
        public static ushort HIWORD(int val) { return ((ushort)((val >> 16) & 0x0000FFFF)); }
        public static ushort HIWORD(uint val) { return ((ushort)((val >> 16) & 0x0000FFFF)); }
        #endregion

        /// <summary>
        /// Counts the bytes touched by a run of bits that starts at startBit's position within its
        /// byte. startBit 6 with 4 bits gives (6+4-1)/8+1 = 2, and startBit 0 with 8 bits gives 1.
        /// </summary>
        public static int BitsToBytes(int startBit, int bits) { return (((startBit % 8) + bits - 1) / 8) + 1; }
    }
}
