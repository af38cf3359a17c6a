// Stands in for the Keyence barcode reader that KeyenceScanner
// (src/KeyenceScanner.cs) talks to over TCP:
// on "LON\r\n" it sends the next code of its list then "\r", or "ER,LON,00\r" when none is left;
// "LOFF\r\n" ends the read. It keeps every command it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TcpDevices;

public class KeyenceReader : LoopbackServer
{
    readonly Queue<string> mCodes;
    readonly List<string> mCommands = new List<string>();

    public KeyenceReader(int port, params string[] codes)
    {
        mCodes = new Queue<string>(codes);
        Start(port);
    }

    /// <summary>True between a LON and the following LOFF.</summary>
    public bool IsReading { get; private set; }

    public string[] Commands
    {
        get { lock (mCommands) return mCommands.ToArray(); }
    }

    protected override void Serve(NetworkStream stream)
    {
        var reader = new StreamReader(stream, Encoding.ASCII);
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            string cmd = line.Trim('\r');
            lock (mCommands) mCommands.Add(cmd);
            Log?.Invoke("keyence <- " + cmd);
            if (cmd == "LON")
            {
                IsReading = true;
                string reply;
                lock (mCodes) reply = mCodes.Count > 0 ? mCodes.Dequeue() : "ER,LON,00";
                Write(stream, Encoding.ASCII.GetBytes(reply + "\r"));
            }
            else if (cmd == "LOFF")
            {
                IsReading = false;
            }
        }
    }
}
