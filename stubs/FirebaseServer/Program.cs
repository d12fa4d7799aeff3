// Stand-in for the Firebase servers: runs the Realtime Database and Storage stand-in until the process is killed.
using System;
using System.Threading;

namespace FirebaseServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: FirebaseServer <port>");
                return 2;
            }

            using (Server.Start(port))
            {
                Console.WriteLine($"FirebaseServer listening on http://127.0.0.1:{port}/");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
