using System;

namespace JaltaTec.EvtaVel.AB.Logix.Data
{
	/// <summary>
	/// The 200 bytes of the system tag "@@@CPU_INFO@@@" (structure 2): the controller's identity
	/// attributes as it returns them. The field layout follows Item.MeasureFields (a system tag has
	/// no padding of its own), so the serial number is two 16-bit halves and the product name, whose
	/// first character sits at byte 15, starts in ProductName at byte 16.
	/// </summary>
	[Serializable]
	public class CPU_INFO : PDT
	{
		public CPU_INFO() : base(2) { }

		public ushort VendorId;
		public ushort DeviceType;
		public ushort ProductCode;
		public byte MajorFirmwareVersion;
		public byte MinorFirmwareVersion;
		public ushort Status;
		public ushort SerialNumberLow;
		public ushort SerialNumberHigh;
		public byte ProductNameLength;
		public byte[] ProductName = new byte[184];
	}
}
