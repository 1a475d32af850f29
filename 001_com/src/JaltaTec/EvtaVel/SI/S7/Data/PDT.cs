using System;

namespace JaltaTec.EvtaVel.SI.S7.Data
{
	/// <summary>
	/// Predefined S7 data types (counters and timers). Item.GetStructuredValues decodes them with
	/// fixed layouts and checks GetStructureLength against the item's StructureLength.
	/// </summary>
	public abstract class PDT
	{
		/// <summary>Bytes one value takes in the PLC.</summary>
		public abstract int GetStructureLength();
	}

	/// <summary>
	/// Base of a user-defined structure (a UDT in the PLC). Derive from it and declare public
	/// fields in the PLC's order; Item.GetStructuredValues lays them out word aligned, with bools
	/// packed, and decodes them big-endian.
	/// </summary>
	public abstract class UDT
	{
	}

	/// <summary>Counter: its status bit and count (3 bytes).</summary>
	public class COUNTER : PDT
	{
		public bool Status;
		public Int16 Value;

		public override int GetStructureLength() { return 3; }
	}

	/// <summary>Timer: its status bit and value (5 bytes).</summary>
	public class TIMER : PDT
	{
		public bool Status;
		public Int32 Value;

		public override int GetStructureLength() { return 5; }
	}

	/// <summary>IEC timer (TP, TON, TOF, TONR): start, preset and elapsed time in ms, then its bits (16 bytes).</summary>
	public class IEC_TIMER : PDT
	{
		public UInt32 ST;
		public UInt32 PT;
		public UInt32 ET;
		public bool RU;
		public bool IN;
		public bool Q;

		public override int GetStructureLength() { return 16; }
	}

	/// <summary>IEC counter with SINT values (3 bytes).</summary>
	public class IEC_SCOUNTER : PDT
	{
		public bool CU;
		public bool CD;
		public bool R;
		public bool LD;
		public bool QU;
		public bool QD;
		public SByte PV;
		public SByte CV;

		public override int GetStructureLength() { return 3; }
	}

	/// <summary>IEC counter with USINT values (3 bytes).</summary>
	public class IEC_USCOUNTER : PDT
	{
		public bool CU;
		public bool CD;
		public bool R;
		public bool LD;
		public bool QU;
		public bool QD;
		public Byte PV;
		public Byte CV;

		public override int GetStructureLength() { return 3; }
	}

	/// <summary>IEC counter with INT values (6 bytes).</summary>
	public class IEC_COUNTER : PDT
	{
		public bool CU;
		public bool CD;
		public bool R;
		public bool LD;
		public bool QU;
		public bool QD;
		public Int16 PV;
		public Int16 CV;

		public override int GetStructureLength() { return 6; }
	}

	/// <summary>IEC counter with UINT values (6 bytes).</summary>
	public class IEC_UCOUNTER : PDT
	{
		public bool CU;
		public bool CD;
		public bool R;
		public bool LD;
		public bool QU;
		public bool QD;
		public UInt16 PV;
		public UInt16 CV;

		public override int GetStructureLength() { return 6; }
	}

	/// <summary>IEC counter with DINT values (12 bytes).</summary>
	public class IEC_DCOUNTER : PDT
	{
		public bool CU;
		public bool CD;
		public bool R;
		public bool LD;
		public bool QU;
		public bool QD;
		public Int32 PV;
		public Int32 CV;

		public override int GetStructureLength() { return 12; }
	}

	/// <summary>IEC counter with UDINT values (12 bytes).</summary>
	public class IEC_UDCOUNTER : PDT
	{
		public bool CU;
		public bool CD;
		public bool R;
		public bool LD;
		public bool QU;
		public bool QD;
		public UInt32 PV;
		public UInt32 CV;

		public override int GetStructureLength() { return 12; }
	}
}
