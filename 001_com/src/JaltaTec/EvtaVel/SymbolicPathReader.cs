/*
 * Reads a path of symbolic segments, each made of the marker byte 145, a length byte, and the name
 * bytes padded to even length.
 */
using System;
using System.Linq;
using System.Text;

namespace JaltaTec.EvtaVel
{
	internal class SymbolicPathReader : RawBlock
	{
		public SymbolicPathReader(byte[] path)
			: base(path)
		{
		}

		/// <summary>
		/// Returns one result for 128, another for 145, and a third for every other first byte.
		/// </summary>
		public Direction GetPathType()
		{
			byte segmentType = buffer[0];
			switch (segmentType)
			{
			case 128:
				return Direction.NUCodedWithASCIIContext_AnsiKTLModuleReference;
			default:
				if (segmentType != 145)
				{
					return Direction.NUExtendedNUWithANSIExtendedSymbolSegment;
				}
				return Direction.NUExtendedNUWithMSIdentifierNUMemberID;
			}
		}

		public string ReadSymbolicPath()
		{
			int position = 0;
			StringBuilder stringBuilder = new StringBuilder();
			if (buffer.Length < 4)
			{
				throw new ApplicationException("Request path is too short");
			}
			while (true)
			{
				// The loop ends once fewer than four bytes remain. The trailing dot is dropped
				// then, so "ab" and "c" join as "ab.c".
				if (position + 4 > buffer.Length)
				{
					return stringBuilder.ToString(0, stringBuilder.Length - 1);
				}
				if (buffer[position] != 145)
				{
					break;
				}
				int length = buffer[1 + position];
				// Names are decoded with code page 28591.
				string symbol = Encoding.GetEncoding(28591).GetString(buffer, 2 + position, length);
				stringBuilder.Append(symbol);
				stringBuilder.Append('.');
				// Example: length 3 advances 3 + 2 + 1 = 6, covering the pad byte. A segment not
				// starting with 145 leaves the loop and throws.
				position += length + 2 + (length & 1);
			}
			throw new ApplicationException("Request path is too short");
		}
	}
}
