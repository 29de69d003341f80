// Stand-in for the game's servers (not the real servers): console entry point of the backend and the match server.
using ServerStandIn;

int port = 5000;
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--http-port") port = int.Parse(args[i + 1]);
}

using var server = new BackendServer(port, Console.Out);
server.Start();
using var match = new MatchServer(server, Console.Out);
match.Start();
Console.WriteLine($"Backend stand-in on http://127.0.0.1:{port}/api");
Console.WriteLine("Match server stand-in on 127.0.0.1, TCP 7071 and UDP 7070");

var stop = new ManualResetEvent(false);
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };

// Reads commands ("push CLIENT|all NAME {json} [--udp]", "quit") until "quit"; at end of input it just returns and
// the server keeps running until Ctrl+C.
var reader = new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Trim() == "quit") { stop.Set(); return; }
        if (line.Split(' ')[0] == "push") Console.WriteLine(match.Push(line.Substring("push".Length)));
        else Console.WriteLine("unknown command");
    }
}) { IsBackground = true };
reader.Start();

stop.WaitOne();
