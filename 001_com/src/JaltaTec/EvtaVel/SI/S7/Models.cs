using System.ComponentModel;

namespace JaltaTec.EvtaVel.SI.S7
{
	/// <summary>
	/// Supported register data types for Siemens S7 family of Devices. Only applies to registers, does not apply to discrete and other types.
	/// Since Siemens S7 tag names do not include type information, AUTO is not supported.
	/// </summary>
	[Description("Supported register data types for Siemens S7 family of Devices. Only applies to registers, does not apply to discrete and other types. Since Siemens S7 tag names do not include type information, AUTO is not supported.")]
	public enum DataType
	{
		/// <summary>
		/// Values are explicit; Byte is 0, so an unset DataType reads as Byte.
		/// </summary>
		Byte = 0,
		SByte = 1,
		BCD8 = 2,
		Int16 = 3,
		UInt16 = 4,
		BCD16 = 5,
		Int32 = 6,
		UInt32 = 7,
		BCD32 = 8,
		Single = 9,
		String = 10,
		Structure = 11,
		WString = 12
	}

	/// <summary>
	/// Siemens S7 connection link type
	/// </summary>
	public enum LinkType
	{
		/// <summary>
		/// PC is 0, the default link type.
		/// </summary>
		PC = 0,
		PG = 1,
		OP = 2
	}

	/// <summary>
	/// Siemens S7 device family member
	/// </summary>
	public enum Model
	{
		/// <summary>
		/// S7_200 is 0, the default model.
		/// </summary>
		S7_200 = 0,
		S7_300 = 1,
		S7_400 = 2,
		S7_1200 = 3,
		S7_1500 = 4
	}
}
