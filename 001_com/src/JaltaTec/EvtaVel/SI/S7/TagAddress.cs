using System;
using System.Globalization;

namespace JaltaTec.EvtaVel.SI.S7
{
	/// <summary>
	/// A parsed S7 hardware tag name: "MW0", "IB3", "Q0.1", "MX1.2", "DB1.DBW0", "DB1.DBX2.3",
	/// "T1", "C1" and, on the S7-200, "VW100" or "V10.2". A name that does not parse leaves
	/// IsValid false, so TagLookup refuses it; the constructor never throws.
	/// </summary>
	[Serializable]
	internal class TagAddress
	{
		/// <summary>Memory area: 'I', 'Q', 'M', 'V', 'D' (data block), 'T' or 'C'.</summary>
		internal char Area;
		/// <summary>Data block number; 0 outside DBs.</summary>
		internal int DbNumber;
		/// <summary>Byte offset in the area, or the number of a timer or counter.</summary>
		internal int ByteOffset;
		/// <summary>Bit within the byte, for bit addresses.</summary>
		internal int BitOffset;
		/// <summary>Size letter: 'X' bit, 'B' byte, 'W' word, 'D' double word; 'T'/'C' for timers and counters.</summary>
		internal char Size;
		internal bool isBoolean;
		internal bool IsValid;

		public TagAddress(string tagName)
		{
			if (tagName == null)
				return;
			string tag = tagName.Trim().ToUpperInvariant();
			if (tag.Length < 2)
				return;
			string rest;
			if (tag.StartsWith("DB"))
			{
				// "DB<n>.DB<size><offset>[.<bit>]"
				int dot = tag.IndexOf('.');
				if (dot < 0 || !TryNumber(tag.Substring(2, dot - 2), out DbNumber))
					return;
				rest = tag.Substring(dot + 1);
				if (!rest.StartsWith("DB") || rest.Length < 4)
					return;
				Area = 'D';
				rest = rest.Substring(2);
				Size = rest[0];
				if (Size != 'X' && Size != 'B' && Size != 'W' && Size != 'D')
					return;
				rest = rest.Substring(1);
			}
			else
			{
				Area = tag[0];
				rest = tag.Substring(1);
				if (Area == 'T' || Area == 'C')
				{
					Size = Area;
					IsValid = TryNumber(rest, out ByteOffset);
					return;
				}
				if (Area != 'I' && Area != 'Q' && Area != 'M' && Area != 'V')
					return;
				// A size letter is optional: "M0.1" is a bit, like "MX0.1".
				if (rest[0] == 'X' || rest[0] == 'B' || rest[0] == 'W' || rest[0] == 'D')
				{
					Size = rest[0];
					rest = rest.Substring(1);
				}
				else
					Size = 'X';
			}
			int bitDot = rest.IndexOf('.');
			if (Size == 'X')
			{
				// A bit needs its bit number 0 to 7 after the byte offset.
				if (bitDot < 0 || !TryNumber(rest.Substring(bitDot + 1), out BitOffset) || BitOffset > 7)
					return;
				rest = rest.Substring(0, bitDot);
				isBoolean = true;
			}
			else if (bitDot >= 0)
				return;
			IsValid = TryNumber(rest, out ByteOffset);
		}

		private static bool TryNumber(string text, out int value)
		{
			return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value <= 65535;
		}
	}
}
