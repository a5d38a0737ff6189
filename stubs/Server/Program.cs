// Stand-in Prime Deploy server: starts the stand-in web API on 127.0.0.1 (port 5080, or --urls) with the state in seed.json.
using System;
using System.IO;
using System.Linq;

namespace PrimeDeployServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int at = Array.IndexOf(args, "--urls");
            string url = at >= 0 && at + 1 < args.Length ? args[at + 1] : "http://127.0.0.1:5080";
            using (StandInServer server = StandInServer.Start(url, Path.Combine(AppContext.BaseDirectory, "seed.json")))
            {
                Console.WriteLine($"Prime Deploy stand-in server listening on {server.Url}");
                server.WaitForShutdown();
            }
        }
    }
}
