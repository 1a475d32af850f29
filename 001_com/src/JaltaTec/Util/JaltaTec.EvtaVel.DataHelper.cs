/*
 * Numeric helpers: reading octal digit strings as decimal, BCD encoding and decoding at 8, 16 and
 * 32 bits, taking the high or low byte or word, and counting the bytes a bit range spans.
 */
namespace JaltaTec.Util {
    public sealed class DataHelper
    {
        public static string OctalToDecimal(string octalNumber)
        {
            // The string is parsed as a base-10 integer, and its decimal digits are then read as
            // octal digits; a digit of 8 or 9 throws. Example: "17" gives 1*8+7 = 15, returned as
            // "15".
            int number = int.Parse(octalNumber);
            int digit = 0;
            int power = 0;
            double result = 0d;
            for (; number != 0; number /= 10)
            {
                digit = number % 10;
                if (digit > 7)
                {
                    throw new System.ArgumentOutOfRangeException(ResourceStrings2.Lookup(15357), octalNumber, ResourceStrings2.Lookup(5742));
                }
                result += digit * System.Math.Pow(8d, power++);
            }
            return result.ToString();
        }

        public static byte DecimalToBcd(byte dec)
        {
            // Only the two lowest decimal digits are kept: 45 becomes 0x45, and 123 becomes 0x23.
            byte result = 0;
            byte remaining = dec;
            for (int digit = 0; digit < 2; digit++)
            {
                result += (byte)(remaining % 10 * System.Math.Pow(16d, digit));
                remaining /= 10;
            }
            return result;
        }

        public static byte BcdToDecimal(byte bcd)
        {
            // Each nibble is read as one decimal digit, so 0x45 gives 45.
            byte result = 0;
            byte remaining = bcd;
            for (int digit = 0; digit < 2; digit++)
            {
                result += (byte)(remaining % 16 * System.Math.Pow(10d, digit));
                remaining /= 16;
            }
            return result;
        }

        public static ushort DecimalToBcd(ushort val)
        {
            ushort result = 0;
            ushort remaining = val;
            // Four nibbles hold the four lowest decimal digits: 1234 becomes 0x1234, and 12345
            // becomes 0x2345.
            for (int shift = 0; shift < 16; shift += 4)
            {
                result |= (ushort)(remaining % 10 << shift);
                remaining /= 10;
            }
            return result;
        }

        public static ushort BcdToDecimal(ushort bcd)
        {
            ushort result = 0;
            ushort remaining = bcd;
            for (int digit = 0; digit < 4; digit++)
            {
                result += (ushort)(remaining % 16 * System.Math.Pow(10d, digit));
                remaining /= 16;
            }
            return result;
        }

        public static uint DecimalToBcd(uint val)
        {
            uint result = 0u;
            uint remaining = val;
            // Eight nibbles hold up to eight decimal digits, so 12345678 becomes 0x12345678.
            for (int shift = 0; shift < 32; shift += 4)
            {
                result |= remaining % 10u << shift;
                remaining /= 10u;
            }
            return result;
        }

        public static uint BcdToDecimal(uint bcd)
        {
            uint result = 0u;
            uint remaining = bcd;
            for (int digit = 0; digit < 8; digit++)
            {
                // Each digit's Math.Pow product is a double cast back to uint before it is added;
                // 0x12345678 gives 12345678.
                result += (uint)(remaining % 16u * System.Math.Pow(10d, digit));
                remaining /= 16u;
            }
            return result;
        }

        public static byte LOBYTE(short val)
        {
            return (byte)(val & 255);
        }

        public static byte LOBYTE(ushort val)
        {
            return (byte)(val & 255);
        }

        public static ushort LOWORD(int val)
        {
            return (ushort)(val & 65535);
        }

        public static ushort LOWORD(uint val)
        {
            return (ushort)(val & 65535u);
        }

        public static byte HIBYTE(short val)
        {
            // Example: 0x1234 gives 0x12; for a negative short the shift brings in sign bits,
            // which the mask removes.
            return (byte)(val >> 8 & 255);
        }

        public static byte HIBYTE(ushort val)
        {
            return (byte)(val >> 8 & 255);
        }

        public static ushort HIWORD(int val)
        {
            // The mask removes the sign bits a negative int shifts in, so -1 gives 0xFFFF.
            return (ushort)(val >> 16 & 65535);
        }

        public static ushort HIWORD(uint val)
        {
            return (ushort)(val >> 16 & 65535u);
        }

        public static int BitsToBytes(int startBit, int bits)
        {
            // Counts the bytes a run of bits touches, measured from startBit's position within its
            // byte: startBit 6 with 4 bits gives (6+3)/8+1 = 2.
            return (startBit % 8 + bits - 1) / 8 + 1;
        }
    }
}
