// Starts one of the TCP device stand-ins of this folder on 127.0.0.1 from the command line:
//   TcpDevices keyence <port> <code>...        Keyence barcode reader (KeyenceScanner)
//   TcpDevices vision <port> <line>...         vision system (TcpClientVision)
//   TcpDevices desoutter <port> <jobCount> <batchSize> <tMin> <tMax> <tTarget> <aMin> <aMax> <aTarget>
//                                              Desoutter controller (TightenGun_DESOUTTEN); each input line
//                                              "<torque> <angle>" sends a 0061 result to the subscribed client.
// Port 0 lets the OS pick one; the port in use is printed. An empty input line stops it; without input it runs until killed.
using System;
using System.Linq;

namespace TcpDevices;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: TcpDevices keyence|vision|desoutter <port> ...");
            return 2;
        }
        int port = int.Parse(args[1]);
        var rest = args.Skip(2).ToArray();
        DesoutterController? controller = null;
        LoopbackServer server;
        switch (args[0])
        {
            case "keyence": server = new KeyenceReader(port, rest); break;
            case "vision": server = new VisionSystem(port, rest); break;
            case "desoutter":
                var n = rest.Select(int.Parse).ToArray();
                server = controller = new DesoutterController(port, n[0], new TighteningLimits
                {
                    BatchSize = n[1], TorqueMin = n[2], TorqueMax = n[3], TorqueTarget = n[4],
                    AngleMin = n[5], AngleMax = n[6], AngleTarget = n[7]
                });
                break;
            default:
                Console.Error.WriteLine("unknown device: " + args[0]);
                return 2;
        }
        using (server)
        {
            server.Log = Console.WriteLine;
            Console.WriteLine(args[0] + " listening on 127.0.0.1:" + server.Port);
            string? line;
            while ((line = Console.ReadLine()) != "")
            {
                if (line == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                var v = line!.Split(' ');
                if (controller != null && v.Length == 2)
                    Console.WriteLine(controller.Tighten(int.Parse(v[0]), int.Parse(v[1])) ? "0061 sent" : "no subscriber");
            }
        }
        return 0;
    }
}
