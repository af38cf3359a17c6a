// Stands in for the MES server: starts MesHttpServer on loopback until the process ends.
// Usage: MesServer.exe [port] [path]   (MES_Api's default: 8081 /tomcat/get_step_data/)
using System;
using System.Threading;

namespace MesServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8081;
            string path = args.Length > 1 ? args[1] : MesHttpServer.DefaultPath;
            var server = new MesHttpServer(port, path);
            server.Start();
            Console.WriteLine("MES stand-in listening on http://127.0.0.1:" + port + "/" + path.Trim('/') + "/ (Ctrl+C to stop)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
