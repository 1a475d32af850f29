using System;

namespace JaltaTec.EvtaVel.AB.Logix.Data
{
	/// <summary>
	/// The 200 bytes of the system tag "@@@CPU_INFO@@@" (structure 2): the controller's identity
	/// attributes as it returns them. The field layout follows Item.MeasureFields (a system tag has
	/// no padding of its own; a byte array starts on 4 bytes), so the serial number is two 16-bit
	/// halves and the product name is its first character (byte 15) followed by ProductName (from 16).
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
		public byte ProductNameFirstChar;
		public byte[] ProductName = new byte[184];
	}
}
