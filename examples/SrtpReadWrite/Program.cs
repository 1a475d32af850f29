// Writes and reads GE PLC memory through ASCommIot → Channel → Device → Group → Item, asks the PLC for its
// controller information, CPU status and clock, then reads a simulated device.
// Start the SRTP stand-in first: dotnet run --project stubs -- srtp
using System;
using System.ComponentModel;
using JaltaTec.EvtaVel;
using GE = JaltaTec.EvtaVel.GE.SRTP;

using (ASCommIot ascomm = new ASCommIot())
{
	try
	{
		GE.Net.Channel channel = new GE.Net.Channel();
		channel.Label = "Line 1";
		ascomm.Channels.Add(channel);

		GE.Device plc = new GE.Device("127.0.0.1:18245,1,0", GE.Model.PAC_SYSTEMS);
		channel.Devices.Add(plc);
		GE.Group group = new GE.Group(false, 500);
		plc.Groups.Add(group);
		GE.Item speed = new GE.Item("Speed", "%R1", GE.DataType.Int16);
		GE.Item levels = new GE.Item("Levels", "%R10", 2, GE.DataType.Single);
		GE.Item name = new GE.Item("Recipe", "%R20[12]", GE.DataType.String);
		GE.Item coils = new GE.Item("Coils", "%Q1", 4);
		group.Items.Add(speed);
		group.Items.Add(levels);
		group.Items.Add(name);
		group.Items.Add(coils);

		speed.Write((short)1200);
		levels.Write(new object[] { 1.5f, 2.25f });
		name.Write("BATCH-7");
		coils.Write(new object[] { true, false, true, true });

		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("{0} = {1} ({2})", item.Label, string.Join(", ", item.Values), item.Quality);
		}
		Console.WriteLine("Controller: " + plc.srtpGetControllerInformation());
		Console.WriteLine("CPU status: " + plc.srtpGetCpuStatus());
		Console.WriteLine("Clock:      " + plc.srtpGetTimeOfDay());
	}
	catch (LicenseException ex)
	{
		Console.WriteLine("GE SRTP channel: " + ex.GetType().Name + ": " + ex.Message);
	}
}

// A simulated device needs no channel and no hardware: each item follows its SimType.
using (GE.Device simulated = new GE.Device { Label = "Simulated", Simulate = true })
{
	GE.Group group = new GE.Group(false, 500);
	simulated.Groups.Add(group);
	group.Items.Add(new GE.Item("Ramp", "%R1", 1, GE.DataType.Int32) { SimType = SimulationType.RAMP });
	group.Items.Add(new GE.Item("Sine", "%R3", 1, GE.DataType.Int16) { SimType = SimulationType.SINE });
	group.Items.Add(new GE.Item("Random", "%M1", 2) { SimType = SimulationType.RANDOM });
	GE.Item setpoint = new GE.Item("Setpoint", "%R10", 1, GE.DataType.Single) { SimType = SimulationType.USER };
	group.Items.Add(setpoint);
	setpoint.Write(42.5f);

	for (int scan = 1; scan <= 3; scan++)
	{
		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("scan {0}: {1} = {2} ({3})", scan, item.Label, string.Join(", ", item.Values), item.Quality);
		}
	}
}
