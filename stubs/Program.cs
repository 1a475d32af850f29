// Device stand-ins: plain programs on 127.0.0.1 that answer what the libraries send, from their own memory.
// They are not the devices; each file in this folder says which device it stands in for.
// A stand-in is a class named <name>StandIn with a constructor taking the port (0: any free port),
// a Port property and Dispose; the command line gives its DefaultPort when no port is named, and the
// tests create them in-process on port 0.
using System.Reflection;

namespace Stubs;

public static class Program
{
    public static int Main(string[] args)
    {
        Type[] standIns = typeof(Program).Assembly.GetTypes().Where(t => t.Name.EndsWith("StandIn") && typeof(IDisposable).IsAssignableFrom(t)).ToArray();
        Type type = args.Length > 0 ? standIns.FirstOrDefault(t => string.Equals(t.Name, args[0] + "StandIn", StringComparison.OrdinalIgnoreCase)) : null;
        if (type == null)
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs -- <" + string.Join("|", standIns.Select(t => t.Name[..^7].ToLowerInvariant())) + "> [port] [more arguments]");
            return 2;
        }
        object[] ctorArgs = args.Skip(1).Select(a => (object)a).ToArray();
        ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == ctorArgs.Length && c.GetParameters().All(p => p.ParameterType == typeof(string)))
            ?? type.GetConstructors().First(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == typeof(int));
        object standIn = ctor.GetParameters().Length == 1 && ctor.GetParameters()[0].ParameterType == typeof(int)
            ? ctor.Invoke(new object[] { args.Length > 1 ? int.Parse(args[1]) : (int)(type.GetField("DefaultPort")?.GetValue(null) ?? 0) })
            : ctor.Invoke(ctorArgs);
        using ((IDisposable)standIn)
        {
            if (type == typeof(PcccSenderStandIn)) return 0; // a sender: its replies are printed, and leaving closes its connection
            Console.WriteLine(type.Name + " on 127.0.0.1:" + type.GetProperty("Port")?.GetValue(standIn) + "; Ctrl+C stops it");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
        return 0;
    }
}
