using System.ComponentModel;

namespace JaltaTec.EvtaVel.AB.Legacy
{

	/// <summary>
	/// Allen-Bradley device family member
	/// </summary>
	public enum Model
	{
		/// <summary>
		/// Round Connector PLC-5 supported device via CSP or ENI.
		/// </summary>
		PLC5,
		/// <summary>
		/// SLC500 supported device via CSP or ENI.
		/// </summary>
		SLC500,
		/// <summary>
		/// MicroLogix supported device via CSP or ENI.
		/// </summary>
		MicroLogix,
		/// <summary>
		/// ControlLogix (10-byte Timer elements).
		/// </summary>
		ControlLogix,
		/// <summary>
		/// Implicit values make PLC5 0, SLC500 1, MicroLogix 2 and ControlLogix 3; these aliases
		/// add no new values.
		/// </summary>
		SLC_500 = SLC500,
		/// <summary>
		/// EnetPLCModel is PLC5, the default.
		/// </summary>
		EnetPLCModel = PLC5
	}
	/// <summary>
	/// User-supplied hardware tag datatypes for A-B Logix family of Devices
	/// </summary>
	[Description("User-supplied hardware tag datatypes for A-B Logix family of Devices")]
	public enum TagType
	{
		/// <summary>Driver determines tag type based on initial interrogation after connection or reconnection.</summary>
		AUTO,
	}


}
