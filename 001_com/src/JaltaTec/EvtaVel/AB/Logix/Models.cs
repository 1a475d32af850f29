using System.ComponentModel;

namespace JaltaTec.EvtaVel.AB.Logix
{
	/// <summary>
	/// Allen-Bradley Logix device family member
	/// </summary>
	public enum Model
	{
		/// <summary>ControlLogix device.</summary>
		ControlLogix = 0,
		/// <summary>Micro800 device.</summary>
		Micro800 = 1
	}

	/// <summary>
	/// User-supplied hardware tag datatypes for A-B Logix family of Devices
	/// </summary>
	[Description("User-supplied hardware tag datatypes for A-B Logix family of Devices")]
	public enum TagType
	{
		/// <summary>Driver determines tag type based on initial interrogation after connection or reconnection.</summary>
		AUTO = 0,
		BOOL = 1,
		SINT = 2,
		INT = 3,
		DINT = 4,
		REAL = 5,
		STRING = 6,
		/// <summary>
		/// From LINT on, these values differ from LogixTagDataType (LINT is 7 here and 8 there), so
		/// map by name, not by cast.
		/// </summary>
		LINT = 7,
		USINT = 8,
		UINT = 9,
		UDINT = 10,
		ULINT = 11,
		LREAL = 12,
		DWORD = 13
	}
}
