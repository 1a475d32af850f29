namespace JaltaTec.EvtaVel.MB.Client.Net
{
	/// <summary>
	/// Modbus Client network driver
	/// </summary>
	public enum Driver
	{
		/// <summary>
		/// Modbus over TCP.
		/// </summary>
		TCP = 0
	}
}
