using System;
using System.Collections.Generic;

namespace JaltaTec.EvtaVel.MB.Client
{
	/// <summary>
	/// Stands for MB/Client/Device.cs until that file compiles (issue 8): the base Channel's
	/// DeviceCollection.Add names this type. Delete this file in the commit that brings
	/// MB/Client/Device.cs into the build.
	/// </summary>
	[Serializable]
	public class Device : EvtaVel.Device
	{
		internal protected override void SimRead(IList<EvtaVel.Item> items, IList<Result> results)
		{
			throw new NotSupportedException("Modbus TCP client devices come with issue 8.");
		}

		internal protected override void SimWrite(IList<EvtaVel.Item> items, object[] values, IList<Result> results)
		{
			throw new NotSupportedException("Modbus TCP client devices come with issue 8.");
		}
	}
}
