using System;

namespace JaltaTec.EvtaVel.MB.Client
{
	/// <summary>
	/// Modbus device family member
	/// </summary>
	public enum Model
	{
		/// <summary>
		/// Generic Modbus device.
		/// </summary>
		Modbus
	}

	/// <summary>
	/// User-supplied hardware tag type for Modbus Client family of Devices
	/// </summary>
	public enum TagType
	{
		/// <summary>
		/// Discrete Points. Writable.
		/// </summary>
		COIL = 0,
		/// <summary>
		/// Discrete Points. Read-only.
		/// </summary>
		DISCRETE_INPUT,
		/// <summary>
		/// Analog 16-bit integer. Writable.
		/// </summary>
		HOLDING_REGISTER,
		/// <summary>
		/// Analog 16-bit integer. Read-only.
		/// </summary>
		INPUT_REGISTER,
		/// <summary>
		/// Modbus FC7: General Reference. Returns a single byte of statys.
		/// </summary>
		EXCEPTION_STATUS,
		/// <summary>
		/// Modbus FC11: General Reference. Returns event counter (2 bytes) and status (2 bytes).
		/// </summary>
		COMM_EVENT_COUNTER,
		/// <summary>
		/// Modbus FC12: General Reference. Returns event log bytes of variable length.
		/// </summary>
		COMM_EVENT_LOG,
		/// <summary>
		/// Modbus FC17: General Reference. Sets Device ID string.
		/// </summary>
		SLAVE_ID,
		/// <summary>
		/// Modbus FC24: General Reference. Read from a FIFO.
		/// This function is currently not thread safe. Re-request tag values if tag is no longer Quality.GOOD.
		/// </summary>
		FIFO_QUEUE,
		/// <summary>
		/// Modbus FC20/21: General Reference or File Record. Read/Write to a record.
		/// </summary>
		FILE_RECORD
	}

	/// <summary>
	/// Calculated Modbus address type
	/// </summary>
	public enum AddressType
	{
		/// <summary>
		/// Legacy 5-digit addressing where first digit represents the type of element being addressed, and must match the tag type, as:
		/// <para><c>0xxxx</c> Single Bit Write, Coils</para>
		/// <para><c>1xxxx</c> Single Bit Read, Discrete Inputs</para>
		/// <para><c>3xxxx</c> 16-Bit Read, Input Registers</para>
		/// <para><c>4xxxx</c> 16-Bit Write, Holding Registers</para>
		/// </summary>
		MODICON_5_DIGIT = 0,
		/// <summary>
		/// Legacy 6-digit addressing where first 2 digits represent the type of element being addressed, and must match the tag type, as:
		/// <para><c>00xxxx</c> Single Bit Write, Coils</para>
		/// <para><c>10xxxx</c> Single Bit Read, Discrete Inputs</para>
		/// <para><c>30xxxx</c> 16-Bit Read, Input Registers</para>
		/// <para><c>40xxxx</c> 16-Bit Write, Holding Registers</para>
		/// <para><c>4000xxxx</c> 16-bit address, 16-bit value string in MSB order</para>
		/// <para><c>4001xxxx</c> 32-bit address, 16-bit value string in MSB order</para>
		/// <para><c>4010xxxx</c> 16-bit pointer/address, 16-bit value string in MSB order</para>
		/// <para><c>4011xxxx</c> 32-bit pointer/address, 16-bit value string in MSB order</para>
		/// <para><c>4100xxxx</c> 16-bit starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4101xxxx</c> 32-bit starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4110xxxx</c> 16-bit pointer/starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4111xxxx</c> 32-bit pointer/starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4200xxxx</c> 16-bit starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4201xxxx</c> 32-bit starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4210xxxx</c> 16-bit pointer/starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// <para><c>4211xxxx</c> 32-bit pointer/starting bit, 16-bit quantity, single-bit value list, single bits stored as 0x0001 or 0x0000.</para>
		/// </summary>
		MODICON_6_DIGIT,
		/// <summary>
		/// ZERO_BASED addressing (addresses = register number - 1), where first 2 digits of optional 6-digit address represent the type of element
		/// being addressed (same as MODICON_6_DIGIT), and must match the tag type.
		/// <para>examples:</para>
		/// <para><c>30001</c> is input reg 1.</para>
		/// <para><c>40005</c> is holding reg 5.</para>
		/// </summary>
		ZERO_BASED,
		/// <summary>
		/// ONE_BASED addressing (addresses = register number + 6-digit prefix converted to payload offset), where first 2 digits of optional 6-digit
		/// address represent the type of element being addressed (same as MODICON_6_DIGIT), and must match the tag type.
		/// <para>examples:</para>
		/// <para><c>030001</c> is input reg 1.</para>
		/// <para><c>3</c> is input reg 300001 (out of range, regardless of device support).</para>
		/// <para><c>40005</c> is holding reg 5.</para>
		/// </summary>
		ONE_BASED
	}

	/// <summary>
	/// Supported register data types for Modbus Client family of Devices. Only applies to registers, does not apply to discrete and other types.
	/// </summary>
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
		/// <summary>ASCII encoded null terminated string/// </summary>
		String
	}

	/// <summary>
	/// Modbus FC5 output coil handling mode (write).
	/// </summary>
	public enum WriteCoilFunction
	{
		/// <summary>
		/// Write single coil.
		/// </summary>
		FC5,
		/// <summary>
		/// Write multiple coils. 
		/// This function is currently not thread safe. Re-request tag values if tag is no longer Quality.GOOD.
		/// </summary>
		FC15
	};

	/// <summary>
	/// Modbus FC6 input register handling mode (write).
	/// </summary>
	public enum WriteRegisterFunction
	{
		/// <summary>
		/// Write single register.
		/// </summary>
		FC6,
		/// <summary>
		/// Write multiple registers.
		/// This function is currently not thread safe. Re-request tag values if tag is no longer Quality.GOOD.
		/// </summary>
		FC16
	};


}
