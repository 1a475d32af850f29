/// <summary>
/// Computes the 32-bit FNV-1a hash over a string's UTF-16 chars; null yields 0 and an empty string
/// yields the offset basis.
/// </summary>
internal sealed class HashHelper
{
  internal static uint ComputeFnvHash(string text)
  {
    uint hash = 0;
    if (text != null)
    {
      hash = 2166136261u;
      for (int index = 0; index < text.Length; index++)
      {
        hash = (text[index] ^ hash) * 16777619u;
      }
    }
    return hash;
  } // end method ComputeFnvHash
} // end class
