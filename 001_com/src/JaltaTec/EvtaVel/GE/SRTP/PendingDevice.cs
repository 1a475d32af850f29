using System;
using System.Collections.Generic;

namespace JaltaTec.EvtaVel.GE.SRTP
{
	/// <summary>
	/// Stands for GE/SRTP/Device.cs until that file compiles (issue 7): the base Channel's
	/// DeviceCollection.Add names this type. Delete this file in the commit that brings
	/// GE/SRTP/Device.cs into the build.
	/// </summary>
	[Serializable]
	public class Device : EvtaVel.Device
	{
		internal protected override void SimRead(IList<EvtaVel.Item> items, IList<Result> results)
		{
			throw new NotSupportedException("GE SRTP devices come with issue 7.");
		}

		internal protected override void SimWrite(IList<EvtaVel.Item> items, object[] values, IList<Result> results)
		{
			throw new NotSupportedException("GE SRTP devices come with issue 7.");
		}
	}
}
