using System;

namespace JaltaTec.EvtaVel.GE.SRTP
{
	/// <summary>
	/// How a GE memory is addressed: bit memories (%I %Q %M %T %G %S %SA %SB %SC) or word
	/// memories (%R %AI %AQ).
	/// </summary>
	internal enum CommandClass
	{
		/// <summary>Discrete memory; each element is one bit.</summary>
		Bit,
		/// <summary>Register memory; each element takes one or more 16-bit words (see DataType).</summary>
		Word
	}

	/// <summary>
	/// The parsed hardware address of a GE item: "%R1", "AI10", "%M17", "%R100[20]" (a string of 20
	/// characters). Addresses are 1-based as on the PLC; Offset is 0-based as on the wire.
	/// </summary>
	[Serializable]
	internal class TagStore
	{
		/// <summary>Bit or word memory.</summary>
		internal CommandClass Kind;
		/// <summary>SRTP segment selector: word mode for registers, byte mode for bit memories.</summary>
		internal byte Segment;
		/// <summary>0-based bit offset (Bit) or word offset (Word).</summary>
		internal int Offset;
		/// <summary>Characters per string element, from "[n]"; 0 when not given.</summary>
		internal int StringLength;

		// Memory prefixes, longest first so that "SA" is not taken for "S" and "AI" not for "I".
		private static readonly string[] prefixes = { "SA", "SB", "SC", "AI", "AQ", "R", "I", "Q", "T", "M", "G", "S" };
		private static readonly byte[] segments = { 0x18, 0x1A, 0x1C, 0x0A, 0x0C, 0x08, 0x10, 0x12, 0x14, 0x16, 0x38, 0x1E };

		internal TagStore(string hwTagName)
		{
			string name = (hwTagName ?? "").Trim().ToUpperInvariant().TrimStart('%');
			int p = Array.FindIndex(prefixes, x => name.StartsWith(x, StringComparison.Ordinal));
			if (p < 0)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
			Segment = segments[p];
			Kind = (prefixes[p] == "R" || prefixes[p] == "AI" || prefixes[p] == "AQ") ? CommandClass.Word : CommandClass.Bit;

			string rest = name.Substring(prefixes[p].Length);
			int bracket = rest.IndexOf('[');
			if (bracket >= 0)
			{
				if (!rest.EndsWith("]") || !int.TryParse(rest.Substring(bracket + 1, rest.Length - bracket - 2), out StringLength) || StringLength < 1)
					throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.INVALID_STRING_LENGTH));
				rest = rest.Substring(0, bracket);
			}
			int address;
			if (!int.TryParse(rest, out address) || address < 1)
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE));
			Offset = address - 1;
		}

		/// <summary>
		/// Words one element takes in register memory: 1 for 16-bit types, 2 for 32-bit types and
		/// reals, and half the string length (rounded up, at least one word) for strings.
		/// </summary>
		internal int WordsPerElement(DataType dataType)
		{
			switch (dataType)
			{
				case DataType.Int32:
				case DataType.UInt32:
				case DataType.BCD32:
				case DataType.Single:
					return 2;
				case DataType.String:
					return Math.Max(1, (StringLength + 1) / 2);
				default:
					return 1;
			}
		}
	}
}
