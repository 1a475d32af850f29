using System;

namespace JaltaTec.EvtaVel.AB.Logix.Data
{
	/// <summary>
	/// Base class of a user structure mapped onto a structured (UDT) Logix tag through
	/// Item.GetStructuredValues; dtCode is the controller's structure handle the item must carry.
	/// Only public fields are mapped, so the code is a property.
	/// </summary>
	[Serializable]
	public abstract class PDT
	{
		protected PDT(ushort dtCode)
		{
			this.dtCode = dtCode;
		}

		public ushort dtCode { get; }
	}
}
