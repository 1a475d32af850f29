/*
 * Holds two static helpers. EqualityHelper compares types, byte arrays and lists element by
 * element. ByteConversion adds an extension method on object that turns a boxed primitive, a
 * string or a one-dimensional array of primitives or strings into raw bytes. ToByteArray tests the
 * runtime type in a fixed order and returns on the first match. Its multi-byte values come from
 * BitConverter and Buffer.BlockCopy, so they are in the machine's native byte order, unlike the
 * results of BigEndianConverter. Strings become their UTF-16 code units, two bytes per char, and
 * every unmatched type ends in a plain Exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Pure static checks with no state; a null b in IsSameOrSubclassOf throws from the IsSubclassOf
/// call.
/// </summary>
internal static class EqualityHelper
{
    /// <summary>
    /// Checks whether b is the type a or a subclass of it.
    /// </summary>
    /// <param name="a">The Type to use in the comparison.</param>
    /// <param name="b">The Type to compare with.</param>
    /// <returns>Boolean:  If b is subclass or type of a.</returns>
    public static bool IsSameOrSubclassOf(Type a, Type b) { return b.IsSubclassOf(a) || b == a; }
    /// <summary>
    /// Compares two byte arrays for equality
    /// </summary>
    public static bool ByteArraysEqual(byte[] to_check, byte[] comparand)
    {
        // The reference test comes first, so the same array, or two nulls, counts as equal without
        // reading any contents; nulls, lengths and bytes are checked only when the references
        // differ.
        if (to_check != comparand)
        {
            if (to_check == null || comparand == null) return false;
            if (to_check.Length != comparand.Length) return false;
            // Example: {1,2,3} against {1,2,4} fails at i = 2, while {1,2} against {1,2,3} has
            // already failed on length.
            for (int i = 0; i < to_check.Length; i++) if (to_check[i] != comparand[i]) return false;
            return true;
        }
        return true;
    }
    /// <summary>
    /// Compares two lists for equality.  Useful for comparing lists of value types.  Will not work with lists containing mixed types.
    /// </summary>
    public static bool ListsEqual(IList to_check, IList comparand)
    {
        // A null on either side gives false, even when both are null, which differs from
        // ByteArraysEqual.
        if (to_check == null || comparand == null) return false;
        // For arrays and List<T>, Equals is reference equality, so this shortcut only catches the
        // same instance.
        if (to_check.Equals(comparand)) return true;
        if (to_check.Count != comparand.Count) return false;
        for (int i = 0; i < to_check.Count; i++)
        {
            // Both branches call the element's own Equals, so boxed primitives compare by value
            // and other types by their Equals; a null element in to_check throws
            // NullReferenceException.
            if (to_check[i].GetType().IsPrimitive)
            {
                if (!to_check[i].Equals(comparand[i])) return false;
            }
            else
            {
                if (!to_check[i].Equals(comparand[i])) return false;
            }
        }
        return true;
    }
}

internal static class ByteConversion
{
    /// <summary>
    /// The result depends on the runtime type of the boxed value, so an int passed as object yields
    /// 4 bytes and a double yields 8.
    /// </summary>
    public static byte[] ToByteArray(this object value)
    {
        //short, ushort, int, uint, long, ulong, float

        try
        {
            // Null input gives a null result rather than an empty array.
            if (value == null) return null;

            //byte
            if (value is byte) return new byte[] { (byte)value };

            //char
            if (value is char) return BitConverter.GetBytes((Char)value);

            //short, ushort
            if (value is Int16) return BitConverter.GetBytes((Int16)value);
            if (value is UInt16) return BitConverter.GetBytes((UInt16)value);

            //int, uint
            if (value is Int32) return BitConverter.GetBytes((Int32)value);
            if (value is UInt32) return BitConverter.GetBytes((UInt32)value);

            //long, ulong
            if (value is Int64) return BitConverter.GetBytes((Int64)value);
            if (value is UInt64) return BitConverter.GetBytes((UInt64)value);

            //float, double
            if (value is float) return BitConverter.GetBytes((float)value);
            if (value is double) return BitConverter.GetBytes((double)value);


            //string
            String str;
            // The as-cast yields null for anything that is not a string. A string gives Length*2
            // bytes with no terminator or length prefix, so "AB" gives 4 bytes and "" gives an
            // empty array.
            if ((string)null != (str = value as string))
            {
                byte[] result = new byte[str.Length * 2];
                Buffer.BlockCopy(str.ToCharArray(), 0, result, 0, result.Length);
                return result;
            }


            // Arrays with element types not listed below, and all non-array types, fall through to
            // the exception at the end. A multi-dimensional array fails its cast and the catch
            // turns that into the same exception.
            Type type = value.GetType();
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // The byte array is cloned, so the caller can change the result without touching
                // the source.
                if (elementType == typeof(byte))
                    return (byte[])((byte[])value).Clone();

                if (elementType == typeof(Int16))
                {
                    byte[] result = new byte[((Int16[])value).Length * 2];
                    Buffer.BlockCopy((Int16[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(UInt16))
                {
                    byte[] result = new byte[((UInt16[])value).Length * 2];
                    Buffer.BlockCopy((UInt16[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(char))
                {
                    byte[] result = new byte[((char[])value).Length * 2];
                    Buffer.BlockCopy((char[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(string))
                {
                    string[] strings = (string[])value;
                    // Null entries are skipped both in the size and in the copy. {"ab", null, "c"}
                    // gives 3 chars, so 6 bytes, joined with no separators, and the string
                    // boundaries cannot be recovered.
                    int stringsSum = strings.Where(x => (null != x)).Sum(x => x.Length);
                    byte[] result = new byte[stringsSum * 2];
                    int index = 0;
                    foreach (var s in strings)
                    {
                        if (null != s)
                        {
                            Buffer.BlockCopy(s.ToCharArray(), 0, result, index, s.Length * 2);
                            index += s.Length * 2;
                        }
                    }
                    return result;
                }

                // Each numeric array is sized as Length times the element size and copied in one
                // block; int[]{1,2} gives 8 bytes.
                if (elementType == typeof(Int32))
                {
                    byte[] result = new byte[((Int32[])value).Length * 4];
                    Buffer.BlockCopy((Int32[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(UInt32))
                {
                    byte[] result = new byte[((UInt32[])value).Length * 4];
                    Buffer.BlockCopy((UInt32[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(Int64))
                {
                    byte[] result = new byte[((Int64[])value).Length * 8];
                    Buffer.BlockCopy((Int64[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(UInt64))
                {
                    byte[] result = new byte[((UInt64[])value).Length * 8];
                    Buffer.BlockCopy((UInt64[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(float))
                {
                    byte[] result = new byte[((float[])value).Length * 4];
                    Buffer.BlockCopy((float[])value, 0, result, 0, result.Length);
                    return result;
                }

                if (elementType == typeof(double))
                {
                    byte[] result = new byte[((double[])value).Length * 8];
                    Buffer.BlockCopy((double[])value, 0, result, 0, result.Length);
                    return result;
                }
            }
        }
        catch
        {
            // Any exception thrown during the checks, such as a failed cast, is replaced by this
            // message, and the original exception is not kept.
            throw new Exception("Can only serialize basic types, or arrays of basic types.");
        }


        // This is reached when no branch matched.
        throw new Exception("Can only serialize basic types, or arrays of basic types.");
    }
}
