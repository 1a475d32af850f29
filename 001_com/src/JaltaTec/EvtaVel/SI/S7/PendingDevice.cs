using System;
using System.Collections.Generic;

namespace JaltaTec.EvtaVel.SI.S7
{
	/// <summary>
	/// Stands for SI/S7/Device.cs until that file compiles (issue 9): the base Channel's
	/// DeviceCollection.Add names this type. Delete this file in the commit that brings
	/// SI/S7/Device.cs into the build.
	/// </summary>
	[Serializable]
	public class Device : EvtaVel.Device
	{
		internal protected override void SimRead(IList<EvtaVel.Item> items, IList<Result> results)
		{
			throw new NotSupportedException("Siemens S7 devices come with issue 9.");
		}

		internal protected override void SimWrite(IList<EvtaVel.Item> items, object[] values, IList<Result> results)
		{
			throw new NotSupportedException("Siemens S7 devices come with issue 9.");
		}
	}
}
