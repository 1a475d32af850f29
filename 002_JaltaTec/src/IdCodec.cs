/*
 * Packs and checks integer codes: a date stamp, a flag word and SHA-1 text hashes. The flag word
 * places a 14-bit value and an 8-bit key at fixed bit positions over a signature pattern. The
 * public methods pass straight through to private cores. TryVerifyStamp combines stamp matching
 * with flag decoding. CreateTimestamp writes month, day, year and random salt bits in the same
 * layout that MatchStamp later reads back.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

internal static class IdCodec
{
  private const int InvalidFlags = -1;
  private const int FlagsSignature = 1107566625;
  private const uint SignatureMask = 3263439913u;
  private const int FlagsMask = 271651458;

  // Word bit for each bit of an encoded value, lowest value bit first.
  private static readonly int[] ValueBits =
  {
    131072, 4194304, 16, 4, 536870912, 256, 16384,
    524288, 134217728, 32768, 16777216, 64, 2048, 67108864
  };

  // Word bit for each bit of the key byte, lowest key bit first.
  private static readonly int[] KeyBits =
  {
    1048576, 268435456, 512, 2, 128, 4096, 2097152, 65536
  };

  public static bool TryVerifyStamp(int stamp, int flagWord, int dateCode, int factor, int offset, int key,
    out int match, out int flags)
  {
    // Both checks run even if the first one fails, so both out values are always assigned.
    match = MatchStamp(stamp, dateCode, factor, offset);
    flags = DecodeFlagsCore(flagWord, key);
    // A zero flag word is accepted even though it decodes to -1, which lets a stamp pass with no
    // flags attached.
    return match != 0 && (flags != InvalidFlags || flagWord == 0);
  } // end method TryVerifyStamp

  public static int ComputeDateCode(int stamp, int dateCode, int factor, int offset)
  {
    return MatchStamp(stamp, dateCode, factor, offset);
  }

  public static int EncodeFlags(int value, int key)
  {
    return EncodeFlagsCore(value, key);
  }

  public static int DecodeFlags(int word, int key)
  {
    return DecodeFlagsCore(word, key);
  }

  public static int BuildTimestamp()
  {
    return CreateTimestamp();
  }

  public static int ComputeXmlHash(List<InventoryItem> items)
  {
    return ComputeHash2(InventoryItem.BuildDocument(items).OuterXml);
  }

  public static int ComputeHash2(string text)
  {
    return HashText(text);
  }

  private static int MatchStamp(int stamp, int dateCode, int factor, int offset)
  {
    // Factors below 1 are raised to 1, and the offset is shifted by 52 before it is mixed in.
    offset += 52;
    if (factor < 1)
    {
      factor = 1;
    }

    int month = (dateCode & 7864320) >> 19;
    int day = (dateCode & 7936) >> 8;
    int year = ((dateCode & 516096) >> 13) + 1980;
    // CreateTimestamp moves random bits 8-15 up to bits 23-30, and the shift by 15 brings them
    // back to bits 8-15, so salt recovers the low 16 random bits.
    int salt = (dateCode & 255) + ((dateCode & 2139095040) >> 15);

    int dateSum = month * 264 + day * 243 + year * 68;
    int mixSum = (salt + factor + offset * 3) * 2 + salt + offset;

    // Tries multipliers 31, 33 and so on up to 129, and returns the first round number whose
    // 31-bit result equals the stamp; 0 means no round matched.
    for (int round = 1; round <= 50; round++)
    {
      if (((dateSum * (29 + 2 * round) + mixSum) & int.MaxValue) == stamp)
      {
        return round;
      }
    }
    return 0;
  } // end method MatchStamp

  /// <summary>
  /// Only key bits 0-7 are read, so any higher bits of the key have no effect.
  /// </summary>
  private static int SpreadKey(int key)
  {
    int spread = 0;
    for (int bit = 0; bit < KeyBits.Length; bit++)
    {
      if ((key & (1 << bit)) != 0)
      {
        spread |= KeyBits[bit];
      }
    }
    return spread;
  } // end method SpreadKey

  private static int EncodeFlagsCore(int value, int key)
  {
    // Values over 14 bits return -1. Only the low 14 bits of any other value are copied into the
    // word.
    if (value > 16383)
    {
      return InvalidFlags;
    }

    int word = FlagsSignature | SpreadKey(key);
    for (int bit = 0; bit < ValueBits.Length; bit++)
    {
      if ((value & (1 << bit)) != 0)
      {
        word |= ValueBits[bit];
      }
    }
    return word;
  } // end method EncodeFlagsCore

  private static int DecodeFlagsCore(int word, int key)
  {
    key &= 255;
    // Decoding fails with -1 unless the signature bits match and the key bits equal those spread
    // from the same low key byte.
    if (FlagsSignature != (word & SignatureMask))
    {
      return InvalidFlags;
    }
    if (SpreadKey(key) != (word & FlagsMask))
    {
      return InvalidFlags;
    }

    int value = 0;
    for (int bit = 0; bit < ValueBits.Length; bit++)
    {
      if ((word & ValueBits[bit]) != 0)
      {
        value |= 1 << bit;
      }
    }
    return value;
  } // end method DecodeFlagsCore

  private static int CreateTimestamp()
  {
    DateTime today = DateTime.UtcNow.Date;
    int stamp = today.Month << 19;
    stamp += today.Day << 8;
    stamp += (today.Year - 1980) << 13;

    byte[] bytes = new byte[4];
    using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
    {
      generator.GetBytes(bytes);
    }
    // The top bit is cleared so the value is nonnegative; only its low 16 bits are used below.
    int random = BitConverter.ToInt32(bytes, 0) & int.MaxValue;

    stamp += random & 255;
    return stamp + (((random & 65280) >> 8) << 23);
  } // end method CreateTimestamp

  private static int HashText(string text)
  {
    byte[] digest;
    using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
    {
      digest = sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToCharArray()));
    }

    // The 20-byte SHA-1 digest gives five ints. The first is XORed with each later int divided by
    // its byte offset (4, 8, 12 or 16), and the top bit is then cleared.
    int hash = BitConverter.ToInt32(digest, 0);
    for (int index = 4; index < digest.Length; index += 4)
    {
      hash ^= BitConverter.ToInt32(digest, index) / index;
    }
    return hash & int.MaxValue;
  } // end method HashText
} // end class
