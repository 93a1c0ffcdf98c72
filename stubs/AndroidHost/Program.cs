// Stands in for the phone around the app: the launcher starts MainActivity (under the Android stand-in),
// the main thread runs, and the screen and touch are text: the screen is printed after each command,
// commands come on stdin (see Phone.Help). Stops when stdin ends (or on "quit").
// Usage: AndroidHost [--data DIR] [--extra key=value]... [--log]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using AHost = Android.Host;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dataDir = null; var extras = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataDir = System.IO.Path.GetFullPath(args[++i]);
                else if (args[i] == "--extra" && i + 1 < args.Length) { var kv = args[++i].Split('=', 2); extras[kv[0]] = kv.Length > 1 ? kv[1] : ""; }
                else if (args[i] == "--log") AHost.EchoLog = true;
                else { Console.Error.WriteLine("usage: AndroidHost [--data DIR] [--extra key=value]... [--log]"); return 2; }
            }
            AHost.BecomeMainThread();
            var phone = Phone.Start(extras, dataDir);
            Console.WriteLine(phone.ScreenText);

            // stdin is read on its own thread, so the main thread keeps running (timers, replies) between commands.
            var input = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) input.Add(l); input.CompleteAdding(); }) { IsBackground = true }.Start();
            while (!input.IsCompleted)
            {
                if (!input.TryTake(out var line)) { AHost.RunFor(TimeSpan.FromMilliseconds(100)); continue; }
                if (line.Trim() == "quit") break;
                Console.WriteLine("> " + line);
                try { var said = phone.Execute(line); if (said != null) Console.WriteLine(said); }
                catch (Exception e) { Console.WriteLine("?? " + e.Message); }
                Console.WriteLine(phone.ScreenText);
            }
            return 0;
        }
    }
}
