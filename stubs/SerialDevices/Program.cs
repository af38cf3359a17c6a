// Starts one serial device stand-in from the command line and prints the port name to open:
//   SerialDevices.exe rm3545 <ohms> | ocv <resistance> <voltage> | thickness <mm>
//                   | uwweld <power> | scale <gross> <net> | line
// Run it (and the program that opens the port) with LD_PRELOAD=<path of ptyshim.so>.
using System;
using System.Globalization;
using System.Threading;

namespace SerialDevices;

static class Program
{
    static int Main(string[] args)
    {
        decimal D(int i) => decimal.Parse(args[i], CultureInfo.InvariantCulture);
        IDisposable device;
        string port;
        try
        {
            switch (args[0])
            {
                case "rm3545": var m = new Rm3545Meter(D(1)); device = m; port = m.PortName; break;
                case "ocv": var o = new OcvMeter((float)D(1), (float)D(2)); device = o; port = o.PortName; break;
                case "thickness": var t = new ThicknessGauge(D(1)); device = t; port = t.PortName; break;
                case "uwweld": var u = new UwWelder(D(1)); device = u; port = u.PortName; break;
                case "scale": var s = new ModbusScale((int)D(1), (int)D(2)); device = s; port = s.PortName; break;
                case "line": var l = new PtyLine(); device = l; port = l.PortName; break;
                default: throw new ArgumentException(args[0]);
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.Error.WriteLine("usage: SerialDevices rm3545 <ohms> | ocv <resistance> <voltage> | thickness <mm> | uwweld <power> | scale <gross> <net> | line");
            return 2;
        }
        Console.WriteLine(port);
        using (device)
            Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
