// Stand-in for the video sites' web servers (they can't be reached from here): the console host of
// WebStandInServer. The program reaches it through its proxy setting, GlobalInfo.m_proxy = "http://127.0.0.1:<port>".
// Usage: mono WebStandIn.exe <folder> <port>; runs until Enter or until killed.
using System;
using System.Threading;

namespace WebStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WebStandIn.exe <folder> <port>");
                return 2;
            }

            var server = new WebStandInServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("WebStandIn: serving " + args[0] + " on 127.0.0.1:" + server.Port + " (Enter stops)");
            // Without a console (stdin closed) it runs until killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
