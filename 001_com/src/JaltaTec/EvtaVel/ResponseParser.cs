/*
 * Splits a request or reply message into its service byte at 0, a path whose word count is byte 1
 * and whose bytes start at 2, and a trailing payload. The two extraction methods differ only in
 * their error text. Each builds a SegmentDecoder before switching, so a malformed path throws even
 * for services that never use it.
 */
using System;

namespace JaltaTec.EvtaVel
{
	internal class ResponseParser
	{
		public static byte GetFirstByte(byte[] message)
		{
			return message[0];
		}

		public static Packet ParseHeader(byte[] message)
		{
			// The path length is counted in 16-bit words, so byte 1 = 3 copies six bytes.
			byte wordCount = message[1];
			byte[] pathBytes = new byte[wordCount * 2];
			Buffer.BlockCopy(message, 2, pathBytes, 0, wordCount * 2);
			return new Packet(pathBytes);
		}

		public static byte[] ExtractPayload(byte[] message)
		{
			Packet path = ParseHeader(message);
			SegmentDecoder decoder = (SegmentDecoder)path.CreateDecoder();
			byte service = message[0];
			switch (service)
			{
			case 75:
			{
				// The byte just after the path says how many further bytes to skip. Example: with
				// a 4-byte path and a 2 at byte 6, the payload starts at byte 8 and runs to the
				// end.
				byte symbolLength = message[path.Length + 2];
				int start = 1 + path.Length + symbolLength;
				int count = message.Length - start - 1;
				byte[] payload = new byte[count];
				Buffer.BlockCopy(message, start + 1, payload, 0, count);
				return payload;
			}
			case 76:
			{
				// Skips a fixed 8 bytes after the path.
				byte headerLength = 8;
				int start = 1 + path.Length + headerLength;
				int count = message.Length - start - 1;
				byte[] payload = new byte[count];
				Buffer.BlockCopy(message, start + 1, payload, 0, count);
				return payload;
			}
			case 77:
			{
				// With a 4-byte path in a 10-byte message, the payload is bytes 6–9, count 4.
				int start = 1 + path.Length;
				int count = message.Length - start - 1;
				byte[] payload = new byte[count];
				Buffer.BlockCopy(message, start + 1, payload, 0, count);
				return payload;
			}
			default:
				throw new ApplicationException("Unsupported service request: (" + service.ToString("x2") + ") for path: (" + decoder.GetClassIdValue().ToString("x2"));
			}
		}

		public static byte[] ExtractPayloadRaw(byte[] message)
		{
			// Same offsets as ExtractPayload; only the exception text differs.
			Packet path = ParseHeader(message);
			SegmentDecoder decoder = (SegmentDecoder)path.CreateDecoder();
			byte service = message[0];
			switch (service)
			{
			case 75:
			{
				byte symbolLength = message[path.Length + 2];
				int start = 1 + path.Length + symbolLength;
				int count = message.Length - start - 1;
				byte[] payload = new byte[count];
				Buffer.BlockCopy(message, start + 1, payload, 0, count);
				return payload;
			}
			case 76:
			{
				byte headerLength = 8;
				int start = 1 + path.Length + headerLength;
				int count = message.Length - start - 1;
				byte[] payload = new byte[count];
				Buffer.BlockCopy(message, start + 1, payload, 0, count);
				return payload;
			}
			case 77:
			{
				int start = 1 + path.Length;
				int count = message.Length - start - 1;
				byte[] payload = new byte[count];
				Buffer.BlockCopy(message, start + 1, payload, 0, count);
				return payload;
			}
			default:
				throw new ApplicationException("Unsupported service response: (" + service.ToString("x2") + ") for path: (" + decoder.GetClassIdValue().ToString("x2"));
			}
		}
	}
}
