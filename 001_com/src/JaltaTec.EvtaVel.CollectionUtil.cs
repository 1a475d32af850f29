/// <summary>
/// Equality and type helpers: whether a type is another type or derives from it, a content
/// comparison of byte arrays, and an element-by-element comparison of lists.
/// </summary>
internal static class EqualityHelper
{
    public static bool IsSameOrSubclassOf(System.Type baseType, System.Type type)
    {
        // IsSubclassOf is false for the type itself, so the == test adds the exact match.
        return type.IsSubclassOf(baseType) || type == baseType;
    }

    public static bool ByteArraysEqual(byte[] first, byte[] second)
    {
        // The same reference counts as equal, including two nulls; a single null does not.
        if (first == second)
        {
            return true;
        }
        if (first == null || second == null)
        {
            return false;
        }
        if (first.Length != second.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }
        return true;
    }

    public static bool ListsEqual(System.Collections.IList first, System.Collections.IList second)
    {
        // Unlike ByteArraysEqual, two null lists compare as unequal.
        if (first == null || second == null)
        {
            return false;
        }
        if (first.Equals(second))
        {
            return true;
        }
        if (first.Count != second.Count)
        {
            return false;
        }
        for (int i = 0; i < first.Count; i++)
        {
            // Value-type elements are compared with Equals, because != on boxed values compares
            // references; first[i] must not be null here, since GetType is called on it.
            if (first[i].GetType().IsValueType)
            {
                if (!first[i].Equals(second[i]))
                {
                    return false;
                }
            }
            else if (first[i] != second[i] && !first[i].Equals(second[i]))
            {
                return false;
            }
        }
        return true;
    }
}
