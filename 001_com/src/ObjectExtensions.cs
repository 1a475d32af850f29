/*
 * Converts a boxed value into its raw in-memory bytes. Numeric primitives go through BitConverter,
 * so they follow the machine's byte order. Strings and supported arrays are copied with
 * Buffer.BlockCopy, with text as UTF-16 code units. A null value returns null. Any other type
 * reaches the final throw, and any exception raised during conversion is replaced by a generic
 * one.
 */
using System;
using System.Linq;

internal static class ObjectExtensions {
    public static byte[] ToBytes(this object value) {
        try {
            if (value == null) return null;
            // A single byte is wrapped as is. Types not listed here, such as bool, sbyte or
            // decimal, fall through to the final throw.
            if (value is byte) return new byte[] { (byte)value };
            if (value is char) return BitConverter.GetBytes((char)value);
            if (value is int) return BitConverter.GetBytes((int)value);
            if (value is short) return BitConverter.GetBytes((short)value);
            if (value is ushort) return BitConverter.GetBytes((ushort)value);
            if (value is uint) return BitConverter.GetBytes((uint)value);
            if (value is long) return BitConverter.GetBytes((long)value);
            if (value is ulong) return BitConverter.GetBytes((ulong)value);
            if (value is float) return BitConverter.GetBytes((float)value);
            if (value is double) return BitConverter.GetBytes((double)value);
            string text = value as string;
            if (text != null) {
                // Each char takes two bytes, so "AB" becomes 4 bytes. No length prefix or
                // terminator is added.
                byte[] result = new byte[text.Length * 2];
                Buffer.BlockCopy(text.ToCharArray(), 0, result, 0, result.Length);
                return result;
            }
            Type type = value.GetType();
            if (type.IsArray) {
                Type elementType = type.GetElementType();
                // The byte array is cloned, so changes to the result do not affect the caller's
                // array.
                if (elementType == typeof(byte)) return (byte[])((byte[])value).Clone();
                if (elementType == typeof(short)) { byte[] bytes = new byte[((short[])value).Length * 2]; Buffer.BlockCopy((short[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(ushort)) { byte[] bytes = new byte[((ushort[])value).Length * 2]; Buffer.BlockCopy((ushort[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(char)) { byte[] bytes = new byte[((char[])value).Length * 2]; Buffer.BlockCopy((char[])value, 0, bytes, 0, (bytes.Length)); return bytes; }
                // Null elements are skipped and the rest are concatenated with no separators. For
                // example, {"ab", null, "c"} gives 6 bytes, and the boundaries between strings
                // cannot be recovered.
                if (elementType == typeof(string)) { string[] strings = (string[])value; byte[] result = new byte[strings.Where(x => x != null).Sum(x => x.Length) * 2]; int offset = 0; foreach (var item in strings) { if (item == null) continue; Buffer.BlockCopy(item.ToCharArray(), 0, result, offset, item.Length * 2); offset += item.Length * 2; } return result; }
                if (elementType == typeof(int)) { byte[] bytes = new byte[((int[])value).Length * 4]; Buffer.BlockCopy((int[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(uint)) { byte[] bytes = new byte[((uint[])value).Length * 4]; Buffer.BlockCopy((uint[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(long)) { byte[] bytes = new byte[((long[])value).Length * 8]; Buffer.BlockCopy((long[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(ulong)) { byte[] bytes = new byte[((ulong[])value).Length * 8]; Buffer.BlockCopy((ulong[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(float)) { byte[] bytes = new byte[((float[])value).Length * 4]; Buffer.BlockCopy((float[])value, 0, bytes, 0, bytes.Length); return bytes; }
                if (elementType == typeof(double)) { byte[] bytes = new byte[((double[])value).Length * 8]; Buffer.BlockCopy((double[])value, 0, bytes, 0, bytes.Length); return bytes; }
            }
        } catch {
            // The original exception is discarded and only the looked-up message is kept.
            throw new Exception(ResourceStrings2.Lookup(15966));
        }
        // This throw sits outside the try block, so it is not rewrapped. It is reached for
        // unsupported element types such as bool[] and for any other object type.
        throw new Exception(ResourceStrings2.Lookup(15852));
    }
}
