/*
 * Runs the example window. The arguments give an optional PLC port (default 5002, read with
 * short.Parse, which throws on bad input) and an optional MES root.
 */
using System;
using System.Windows.Forms;

namespace StationExample
{
    static class Program
    {
        //参数: [PLC端口] [MES地址]，PLC在127.0.0.1
        [STAThread]
        static void Main(string[] args)
        {
            short plcPort = args.Length > 0 ? short.Parse(args[0]) : (short)5002;
            string? mesRoot = args.Length > 1 ? args[1] : null;
            Application.Run(new FormMain(new ExampleStep(plcPort, mesRoot)));
        }
    }
}
