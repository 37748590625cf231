// Starts the game as the engine would: host (server and one participant), server, or client (one participant
// joining the server on this machine). Frames run at about 60 a second while commands are read from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Mirror;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "";
        if (mode != "host" && mode != "server" && mode != "client")
        {
            Console.WriteLine("Usage: dotnet run --project example -- host|server|client [database folder]");
            return 1;
        }
        // The engine loop is reset before the scene is built. The database folder defaults to
        // src/Database, relative to the current directory.
        EngineLoop.Reset();
        GameScene scene = GameScene.Build(args.Length > 1 ? args[1] : Path.Combine("src", "Database"));
        if (mode == "host") { scene.network.StartHost(); }
        else if (mode == "server") { scene.network.StartServer(); }
        else
        {
            // Only a socket failure is reported, with the address and exit code 1; other
            // exceptions propagate.
            try { scene.network.StartClient(); }
            catch (SocketException) { Console.WriteLine("Could not connect to the server at {0}.", scene.network.networkAddress); return 1; }
        }

        BlockingCollection<string> commands = new BlockingCollection<string>();
        // The server reads no input, so its loop never returns on its own.
        if (mode != "server")
        {
            // A background reader, so a blocked ReadLine does not keep the process alive. End of
            // input completes the collection, and the loop returns 0 once it is drained.
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;) { commands.Add(line); }
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        Stopwatch clock = Stopwatch.StartNew();
        double nextFrame = 0, waitUntil = 0;
        while (true)
        {
            EngineLoop.RunFrame();
            // Frames are due every 1/60 s from the start; a frame finished at 0.04 s and due at
            // 0.05 s sleeps 0.01 s. Frames that fall behind do not sleep and run back to back
            // until caught up.
            nextFrame += 1.0 / 60;
            double ahead = nextFrame - clock.Elapsed.TotalSeconds;
            if (ahead > 0) { Thread.Sleep(TimeSpan.FromSeconds(ahead)); }
            // A participant's commands wait until the server has spawned their player
            if (mode == "server" || clock.Elapsed.TotalSeconds < waitUntil || (NetworkClient.active && NetworkClient.localPlayer == null)) { continue; }
            if (commands.IsCompleted) { return 0; }
            // At most one command is taken per frame.
            if (!commands.TryTake(out string command)) { continue; }
            string[] words = command.Trim().Split(' ', 2);
            if (words[0] == "quit") { return 0; }
            // wait 2.5 holds later commands for 2.5 seconds while frames keep running. A wait
            // without a valid number goes to Execute, which prints the help.
            if (words[0] == "wait" && words.Length == 2 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
            {
                waitUntil = clock.Elapsed.TotalSeconds + seconds;
            }
            else { Console.Write(scene.Execute(command)); }
        }
    }
}
