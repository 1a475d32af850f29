using System.IO;

internal static class StreamUtil
{
  /// <summary>
  /// Copies the whole stream into a new MemoryStream positioned at its start.
  /// </summary>
  public static MemoryStream ToMemoryStream(Stream stream)
  {
    MemoryStream memory = new MemoryStream();
    stream.CopyTo(memory);
    memory.Position = 0;
    return memory;
  } // end method ToMemoryStream
}
