// Stand-in for the game's backend server (not the real server): console entry point.
using ServerStandIn;

int port = 5000;
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--http-port") port = int.Parse(args[i + 1]);
}

using var server = new BackendServer(port, Console.Out);
server.Start();
Console.WriteLine($"Backend stand-in on http://127.0.0.1:{port}/api");

var stop = new ManualResetEvent(false);
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };

// Reads commands until "quit"; at end of input it just returns and the server keeps running until Ctrl+C.
var reader = new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Trim() == "quit") { stop.Set(); return; }
        Console.WriteLine("unknown command");
    }
}) { IsBackground = true };
reader.Start();

stop.WaitOne();
