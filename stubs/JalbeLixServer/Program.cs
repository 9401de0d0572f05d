// Stand-in for the JalbeLix Download Center: the console start of JalbeLixServer.
using System;
using System.Threading;

namespace JalbeLixServer
{
    public static class Program
    {
        /// <summary>
        /// JalbeLixServer &lt;folder&gt; [port]: serves the folder until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: JalbeLixServer <folder> [port]");
                return 2;
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (var server = new JalbeLixServer(args[0], port))
            {
                server.Start();
                Console.WriteLine("JalbeLix list served at " + server.ListUrl);
                Console.WriteLine("Set it as setting url.2 of section jalbelix in application.settings. Ctrl+C stops.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
