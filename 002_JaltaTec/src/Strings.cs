/*
 * Serves text by integer id from a table loaded once from an embedded assembly resource.
 * ResolveKey builds the resource name by XORing each char of a short fixed string with KeyMask and
 * the given key. Each entry is a BinaryReader length-prefixed string, keyed by its byte position
 * after an offset and a mask.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class Strings
{
  private const int KeyMask = -641449764 ^ 203027449 ^ -706890922;

  public static string GetString(int id)
  {
    return ResourceTable.instance.Lookup(id);
  }

  public static string ResolveKey(int key)
  {
    char[] chars = "\u001466\n+".ToCharArray();
    for (int index = chars.Length - 1; index >= 0; index--)
    {
      chars[index] = (char)(chars[index] ^ KeyMask ^ key);
    }
    return new string(chars);
  } // end method ResolveKey

  private sealed class ResourceTable
  {
    private const int ResourceKey = unchecked((~-224717867 ^ 614024572) - 704489814);
    private const int PositionOffset = ~((565483487 ^ -565482977) >> 4);
    private const int PositionMask = ~(unchecked(-(595743896) + -17693150) ^ 613422328);

    /// <summary>
    /// Static fields initialize in textual order, so the resolver must be declared before the
    /// instance whose constructor calls it.
    /// </summary>
    private static readonly KeyResolver resolver = new KeyResolver(ResolveKey);
    public static readonly ResourceTable instance = new ResourceTable();

    private readonly Dictionary<int, string> entries = new Dictionary<int, string>();

    private ResourceTable()
    {
      MemoryStream stream = StreamUtil.ToMemoryStream(
        typeof(ResourceTable).GetTypeInfo().Assembly.GetManifestResourceStream(resolver(ResourceKey)));
      long length = stream.Length;
      BinaryReader reader = new BinaryReader(stream);
      while (stream.Position < length)
      {
        // The key is taken from the position before ReadString moves the stream forward. A
        // repeated key makes Dictionary.Add throw.
        entries.Add(((int)stream.Position + PositionOffset) ^ PositionMask, reader.ReadString());
      }
    } // end constructor

    public string Lookup(int id)
    {
      // An id that is not in the table throws KeyNotFoundException.
      return entries[id];
    }
  } // end class ResourceTable

  private delegate string KeyResolver(int key);
} // end class
