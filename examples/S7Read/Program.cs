// Reads and writes S7 memory through ASCommIot → Channel → Device → Group → Item, then reads a
// simulated device. Start the S7 stand-in first: dotnet run --project stubs -- s7 1102
using System;
using System.ComponentModel;
using JaltaTec.EvtaVel;
using S7 = JaltaTec.EvtaVel.SI.S7;

using (ASCommIot ascomm = new ASCommIot())
{
	try
	{
		S7.Net.Channel channel = new S7.Net.Channel();
		channel.Label = "Line 1";
		ascomm.Channels.Add(channel);

		// route path "ip[:port],rack,slot"
		S7.Device plc = new S7.Device("127.0.0.1:1102,0,2", S7.Model.S7_300);
		channel.Devices.Add(plc);
		S7.Group group = new S7.Group(false, 500);
		plc.Groups.Add(group);
		S7.Item speed = new S7.Item("Speed", "DB1.DBD0", S7.DataType.Single);
		group.Items.Add(speed);
		group.Items.Add(new S7.Item("Words", "MW10", 4, S7.DataType.Int16));
		group.Items.Add(new S7.Item("Running", "Q0.1"));
		group.Items.Add(new S7.Item("Name", "DB2.DBB0", S7.DataType.String) { StringLength = 20 });

		speed.Write(12.5f);
		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("{0} = {1} ({2})", item.Label, string.Join(", ", item.Values), item.Quality);
		}
	}
	catch (LicenseException ex)
	{
		Console.WriteLine("S7 channel: " + ex.GetType().Name + ": " + ex.Message);
	}
}

// A simulated device needs no channel and no hardware: each item follows its SimType.
using (S7.Device simulated = new S7.Device { Label = "Simulated", Simulate = true })
{
	S7.Group group = new S7.Group(false, 500);
	simulated.Groups.Add(group);
	group.Items.Add(new S7.Item("Ramp", "MW0", S7.DataType.Int16) { SimType = SimulationType.RAMP });
	group.Items.Add(new S7.Item("Sine", "MD4", S7.DataType.Single) { SimType = SimulationType.SINE });
	group.Items.Add(new S7.Item("Random", "DB1.DBX0.0", 2) { SimType = SimulationType.RANDOM });
	S7.Item setpoint = new S7.Item("Setpoint", "DB1.DBD8", S7.DataType.Single) { SimType = SimulationType.USER };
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
