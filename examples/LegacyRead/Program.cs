// Reads and writes PLC-5 / SLC 500 / MicroLogix data-table addresses through ASCommIot → Channel →
// Device → Group → Item, reads a simulated device, then opens the unsolicited-message listener.
// Start the PCCC stand-in first: dotnet run --project stubs -- pccc 44818
using System;
using System.ComponentModel;
using JaltaTec.EvtaVel;
using Legacy = JaltaTec.EvtaVel.AB.Legacy;

using (ASCommIot ascomm = new ASCommIot())
{
	try
	{
		Legacy.Net.Channel channel = new Legacy.Net.Channel();
		channel.Driver = Legacy.Net.Driver.EIP;
		ascomm.Channels.Add(channel);

		Legacy.Device plc = new Legacy.Device("127.0.0.1:44818", Legacy.Model.SLC500);
		channel.Devices.Add(plc);
		Legacy.Group group = new Legacy.Group(false, 500);
		plc.Groups.Add(group);
		Legacy.Item counter = new Legacy.Item("N7:0", "N7:0", 4);
		group.Items.Add(counter);
		group.Items.Add(new Legacy.Item("F8:1", "F8:1"));
		group.Items.Add(new Legacy.Item("B3:0/5", "B3:0/5"));
		group.Items.Add(new Legacy.Item("T4:0", "T4:0"));

		counter.Write(new object[] { (short)1, (short)2, (short)3, (short)4 });
		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("{0} = {1} ({2})", item.Label, string.Join(", ", item.Values), item.Quality);
		}
	}
	catch (LicenseException ex)
	{
		Console.WriteLine("Legacy channel: " + ex.GetType().Name + ": " + ex.Message);
	}
}

// A simulated device needs no channel and no hardware: each item follows its SimType.
using (Legacy.Device simulated = new Legacy.Device { Label = "Simulated", Simulate = true })
{
	Legacy.Group group = new Legacy.Group(false, 500);
	simulated.Groups.Add(group);
	group.Items.Add(new Legacy.Item("N7:0", "N7:0") { SimType = SimulationType.RAMP });
	group.Items.Add(new Legacy.Item("F8:0", "F8:0") { SimType = SimulationType.SINE });
	group.Items.Add(new Legacy.Item("C5:0", "C5:0") { SimType = SimulationType.RANDOM });
	Legacy.Item setpoint = new Legacy.Item("N7:10", "N7:10") { SimType = SimulationType.USER };
	group.Items.Add(setpoint);
	setpoint.Write((short)42);

	for (int scan = 1; scan <= 3; scan++)
	{
		group.Refresh();
		foreach (Item item in group.Items)
		{
			Console.WriteLine("scan {0}: {1} = {2} ({3})", scan, item.Label, string.Join(", ", item.Values), item.Quality);
		}
	}
}

// The listener for writes a PLC sends unasked (MSG instructions); the sender stand-in sends three.
try
{
	Legacy.Net.UnsolicitedMessage listener = new Legacy.Net.UnsolicitedMessage(Legacy.Net.UnsolicitedMessage.Protocol.EIP);
	listener.WriteReceived += (s, e) => Console.WriteLine("{0} from {1}: {2} x{3} = {4}", e.MsgType, e.IPSender, e.HwTagName, e.Elements, string.Join(", ", e.GetValues()));
	listener.Error += (s, e) => Console.WriteLine("listener: " + e.Message);
	listener.OpenPort();
	Console.WriteLine("Listening on 44818; run: dotnet run --project stubs -- pcccsender 44818 ; Enter stops");
	Console.ReadLine();
	listener.ClosePort();
}
catch (LicenseException ex)
{
	Console.WriteLine("Unsolicited listener: " + ex.GetType().Name + ": " + ex.Message);
}
