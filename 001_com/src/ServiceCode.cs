namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// EtherNet/IP encapsulation commands (the first word of every encapsulation header).
	/// </summary>
	internal enum ServiceCode : ushort
	{
		Nop = 0x00,
		ListServices = 0x04,
		RegisterSession = 0x65,
		UnregisterSession = 0x66,
		SendRRData = 0x6F,
		SendUnitData = 0x70,
		// Connected requests (Multiple Service Packet, Read Tag Fragmented) travel in SendUnitData.
		ReadTagFragmented = 0x70
	}
}
