// The start: plays the Unity player's part. Settings: --api URL (the backend), --data DIR
// (Application.persistentDataPath). Typed commands are read from standard input, one per line.
using System;
using System.Collections.Concurrent;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        string api = APIs.Base_Url_Product, data = "data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--api") api = args[++i];
            else if (args[i] == "--data") data = args[++i];
        }

        var host = new GameHost(api, data);
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
        }) { IsBackground = true }.Start();

        while (!host.Quit)
        {
            if (commands.TryTake(out var command))
                Console.Write(host.Execute(command));
            else
                host.RunFor(1.0 / GameHost.FramesPerSecond);
        }
    }
}
