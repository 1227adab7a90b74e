// Starts the stand-in for the FenbeRex server and its relay: dotnet run -- <listener prefix>
using System;
using System.Threading;

namespace FenbeRexServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FenbeRexServer <listener prefix, such as http://127.0.0.1:8080/>");
                return 2;
            }
            StandInServer l_oServer = new StandInServer();
            l_oServer.Start(args[0]);
            Console.WriteLine("FenbeRex server stand-in listening on {0}; Ctrl+C stops it", args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
