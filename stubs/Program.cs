// Device stand-ins: plain programs on 127.0.0.1 that answer what the libraries send, from their own memory.
// They are not the devices; each file in this folder says which device it stands in for.
namespace Stubs;

public static class Program
{
    /// <summary>Stand-ins by name: each starts a listener on 127.0.0.1 at the given port and returns it.</summary>
    public static readonly Dictionary<string, Func<int, IDisposable>> StandIns = new();

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !StandIns.TryGetValue(args[0], out var start))
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs -- <" + string.Join("|", StandIns.Keys) + "> [port]");
            return 2;
        }
        using var standIn = start(args.Length > 1 ? int.Parse(args[1]) : 0);
        Console.WriteLine(args[0] + " stand-in on 127.0.0.1; Ctrl+C stops it");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        return 0;
    }
}
