// Stands in for a PLC on the network: starts StandInPlc on loopback, e.g. PlcServer.exe --fins 9600 --mc 5002
using System;
using System.Threading;

namespace PlcServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int fins = -1;
            int mc = -1;

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--fins")
                {
                    fins = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--mc")
                {
                    mc = int.Parse(args[i + 1]);
                }
            }

            if (fins < 0 && mc < 0)
            {
                Console.Error.WriteLine("用法: PlcServer.exe [--fins 端口] [--mc 端口]");
                return 1;
            }

            StandInPlc plc = new StandInPlc(fins, mc).Start();
            Console.WriteLine("替身PLC 127.0.0.1 FINS/TCP:" + plc.FinsPort + " MC 3E:" + plc.McPort + " (Ctrl+C 结束)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
