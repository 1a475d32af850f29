// Reads Logix tags through ASCommIot → Channel → Device → Group → Item, then reads a simulated
// device. Start the Logix stand-in first: dotnet run --project stubs -- logix
using System;
using System.ComponentModel;
using JaltaTec.EvtaVel;
using Logix = JaltaTec.EvtaVel.AB.Logix;

using (ASCommIot ascomm = new ASCommIot())
{
	try
	{
		Logix.Net.Channel channel = new Logix.Net.Channel();
		channel.Label = "Line 1";
		ascomm.Channels.Add(channel);

		Logix.Device plc = new Logix.Device("127.0.0.1:44818,1,0");
		channel.Devices.Add(plc);
		Logix.Group group = new Logix.Group(false, 500);
		plc.Groups.Add(group);
		group.Items.Add(new Logix.Item("Counter", "Counter"));
		group.Items.Add(new Logix.Item("Levels", "Levels", 4, Logix.TagType.REAL));

		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("{0} = {1} ({2})", item.Label, string.Join(", ", item.Values), item.Quality);
		}
	}
	catch (LicenseException ex)
	{
		Console.WriteLine("Logix channel: " + ex.GetType().Name + ": " + ex.Message);
	}
}

// A simulated device needs no channel and no hardware: each item follows its SimType.
using (Logix.Device simulated = new Logix.Device { Label = "Simulated", Simulate = true })
{
	Logix.Group group = new Logix.Group(false, 500);
	simulated.Groups.Add(group);
	group.Items.Add(new Logix.Item("Ramp", "Ramp", 1, Logix.TagType.DINT) { SimType = SimulationType.RAMP });
	group.Items.Add(new Logix.Item("Sine", "Sine", 1, Logix.TagType.INT) { SimType = SimulationType.SINE });
	group.Items.Add(new Logix.Item("Random", "Random", 2, Logix.TagType.REAL) { SimType = SimulationType.RANDOM });
	Logix.Item setpoint = new Logix.Item("Setpoint", "Setpoint", 1, Logix.TagType.REAL) { SimType = SimulationType.USER };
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
