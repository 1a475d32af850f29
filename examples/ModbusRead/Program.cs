// Reads Modbus coils and registers through ASCommIot → Channel → Device → Group → Item, then reads a
// simulated device. Start the Modbus stand-in first: dotnet run --project stubs -- modbus 502
using System;
using System.ComponentModel;
using JaltaTec.EvtaVel;
using Modbus = JaltaTec.EvtaVel.MB.Client;

string routePath = args.Length > 0 ? args[0] : "127.0.0.1:502,1";
using (ASCommIot ascomm = new ASCommIot())
{
	try
	{
		Modbus.Net.Channel channel = new Modbus.Net.Channel();
		channel.Label = "Line 1";
		ascomm.Channels.Add(channel);

		Modbus.Device plc = new Modbus.Device(routePath) { AddressType = Modbus.AddressType.MODICON_5_DIGIT };
		channel.Devices.Add(plc);
		Modbus.Group group = new Modbus.Group(false, 500);
		plc.Groups.Add(group);
		group.Items.Add(new Modbus.Item("Coils", "00001", 8, Modbus.TagType.COIL, Modbus.DataType.Int16));
		group.Items.Add(new Modbus.Item("Levels", "40001", 2, Modbus.TagType.HOLDING_REGISTER, Modbus.DataType.Single));

		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("{0} = {1} ({2})", item.Label, string.Join(", ", item.Values), item.Quality);
		}
	}
	catch (LicenseException ex)
	{
		Console.WriteLine("Modbus channel: " + ex.GetType().Name + ": " + ex.Message);
	}
}

// A simulated device needs no channel and no hardware: each item follows its SimType.
using (Modbus.Device simulated = new Modbus.Device { Label = "Simulated", Simulate = true })
{
	Modbus.Group group = new Modbus.Group(false, 500);
	simulated.Groups.Add(group);
	group.Items.Add(new Modbus.Item("Ramp", "40001", 1, Modbus.TagType.HOLDING_REGISTER, Modbus.DataType.Int32) { SimType = SimulationType.RAMP });
	group.Items.Add(new Modbus.Item("Sine", "40003", 1, Modbus.TagType.HOLDING_REGISTER, Modbus.DataType.Int16) { SimType = SimulationType.SINE });
	group.Items.Add(new Modbus.Item("Random", "00001", 2, Modbus.TagType.COIL, Modbus.DataType.Int16) { SimType = SimulationType.RANDOM });
	Modbus.Item setpoint = new Modbus.Item("Setpoint", "40010", 1, Modbus.TagType.HOLDING_REGISTER, Modbus.DataType.Single) { SimType = SimulationType.USER };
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
