// Browses a Logix controller with JaltaTec.DalveRa: downloads its tag database and prints the
// controller data, the programs and their tags.
// Usage: dotnet run --project examples/BrowseExample -- [routePath]   (default "127.0.0.1,1,0")
using System.ComponentModel;
using JaltaTec.DalveRa;
using JaltaTec.DalveRa.AB.Logix.Net;

string routePath = args.Length > 0 ? args[0] : "127.0.0.1,1,0";

try
{
    var plc = new LogixDevice(routePath, 2500, 1000);
    await plc.DownloadDatabaseAsync();

    Console.WriteLine($"{plc.Name}: vendor {plc.VendorID}, type {plc.ProductType}, code {plc.ProductCode}, " +
        $"revision {plc.MajorFirmwareRevision}.{plc.MinorFirmwareRevision}, serial {plc.SerialNumber}, key switch {plc.KeySwitchPosition}");

    foreach (LogixProgram program in plc.Programs)
    {
        Console.WriteLine(program.Name);
        program.Error += (sender, e) => Console.WriteLine("  ! " + e.Message);
        foreach (LogixTag tag in program.GetTagsList(hideStructures: false))
            Console.WriteLine($"  {tag.Name} : {tag.LogixType}");
    }

    TreeNode<LogixProgram> tree = plc.GetProgramsTreeNode();
    Console.WriteLine($"{tree.Name}: {tree.Nodes.Count} nodes");
    return 0;
}
catch (LicenseException ex)
{
    Console.WriteLine("Licence check: " + ex.Message);
    return 1;
}
catch (Exception ex)
{
    Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
    return 1;
}
