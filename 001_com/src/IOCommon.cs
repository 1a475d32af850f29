using System.IO;
using System.IO.Compression;

// Stream helpers for PayloadCrypto.
internal static class IOCommon
{
	// Decompresses a gzip stream into another stream.
	internal static void Gunzip(Stream input, Stream output)
	{
		using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress, true))
			gzip.CopyTo(output);
	}
}
