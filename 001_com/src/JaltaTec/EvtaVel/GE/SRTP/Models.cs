using System;
using System.ComponentModel;

namespace JaltaTec.EvtaVel.GE.SRTP
{
	/// <summary>
	/// GE device family member
	/// </summary>
	public enum Model
	{
		/// <summary>
		/// Series 90, 70, or 30 family. Driver accommodates allocation/assignment of coils on 8-bit, as opposed to 16-bit, boundaries.
		/// </summary>
		SERIES_90,
		/// <summary>
		/// PAC Systems RX3i, RX7i. Driver accommodates allocation/assignment of coils on 16-bit boundaries.
		/// </summary>
		PAC_SYSTEMS
	}

	/// <summary>
	/// Supported register data types for GE family of Devices. Only applies to registers, does not apply to discrete and other types.
	/// Since GE tag names do not include type information, AUTO is not supported.
	/// </summary>
	[Description("Supported register data types for GE family of Devices. Only applies to registers, does not apply to discrete and other types. Since GE tag names do not include type information, AUTO is not supported.")]
	public enum DataType
	{
		/// <summary>/// 16-bit integer number/// </summary>
		Int16,
		/// <summary>/// Unsigned 16-bit integer number/// </summary>
		UInt16,
		/// <summary>/// Packed 16-bit BCD number/// </summary>
		BCD16,
		/// <summary>/// 32-bit signed integer number/// </summary>
		Int32,
		/// <summary>/// Unsigned 32-bit integer number/// </summary>
		UInt32,
		/// <summary>/// Packed 32-bit BCD number/// </summary>
		BCD32,
		/// <summary>/// 32-bit floating point number/// </summary>
		Single,
		/// <summary>/// 2 bytes-per-word big endian ASCII string. Number of words detmined by appending the bit count surrounded by brackets/// </summary>
		String
	}
}
