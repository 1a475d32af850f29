namespace JaltaTec.EvtaVel.SI.S7
{
	/// <summary>
	/// How an item is read and batched, by the size of one value in its address: a bit, a byte,
	/// a word or a double word. Device.SimRead/SimWrite and Item.IsBatchable both key on it.
	/// </summary>
	internal enum ReadGroup
	{
		Bit,
		Byte,
		Word,
		DWord
	}

	/// <summary>
	/// Which memory areas each Model has, and the read group an address's size letter gives.
	/// </summary>
	internal static class TagLookup
	{
		internal class TagInfo
		{
			internal ReadGroup ReadGroup;
		}

		/// <summary>
		/// False when the address did not parse or the model lacks its area: V only on the
		/// S7-200, which has no data blocks; no S7 timers or counters on the S7-1200.
		/// </summary>
		internal static bool TryGetTagInfo(Model model, TagAddress address, out TagInfo info)
		{
			info = null;
			if (address == null || !address.IsValid)
				return false;
			switch (address.Area)
			{
				case 'V':
					if (model != Model.S7_200)
						return false;
					break;
				case 'D':
					if (model == Model.S7_200)
						return false;
					break;
				case 'T':
				case 'C':
					if (model == Model.S7_1200)
						return false;
					break;
			}
			info = new TagInfo();
			switch (address.Size)
			{
				case 'X':
					info.ReadGroup = ReadGroup.Bit;
					break;
				case 'B':
					info.ReadGroup = ReadGroup.Byte;
					break;
				case 'D':
					info.ReadGroup = ReadGroup.DWord;
					break;
				default:
					// 'W', and the 16-bit words of timers and counters
					info.ReadGroup = ReadGroup.Word;
					break;
			}
			return true;
		}
	}
}
