using System.ComponentModel;

namespace JaltaTec.EvtaVel
{

	/// <summary>
	/// Valid values for Item class SimType property
	/// </summary>
	[Description("Valid values for Item class SimType property")]
	public enum SimulationType
	{
		/// <summary>Item value will not be set by this component. It must be set externally</summary>
		USER = 0,
		/// <summary>Item value changes according to a Sine Function</summary>
		SINE,
		/// <summary>Item value changes according to a Ramp Function</summary>
		RAMP,
		/// <summary>Item value is assigned randomly</summary>
		RANDOM,
		/// <summary>Same as USER: the value comes from writes, as the simulators test it</summary>
		HARDWARE = USER,
		/// <summary>Same as USER</summary>
		NONE = USER
	}

	/// <summary>
	/// Valid return values for Item class Quality property
	/// </summary>
	[Description("Valid return values for Item class Quality property")]
	public enum Quality
	{

		/// <summary>Values is good</summary>
		GOOD = 0,
		/// <summary>Last values read is still valid. Tag is not currently being processed and will be read on next scan.</summary>
		INACTIVE,
		/// <summary>Communications is established with the device, but and error occured when attempting to read or write the tag</summary>
		UNCERTAIN,
		/// <summary>Unable to establish communication. Tags cannot be read or written.</summary>
		BAD
	}
}
