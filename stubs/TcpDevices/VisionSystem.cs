// Stands in for the vision system that TcpClientVision (src/TcpClientVision.cs) connects to:
// to each client that connects it sends the result lines given to it, each ended by "\n",
// and it keeps everything the client writes to it.
using System.Net.Sockets;
using System.Text;

namespace TcpDevices;

public class VisionSystem : LoopbackServer
{
    readonly string[] mLines;
    readonly StringBuilder mReceived = new StringBuilder();

    public VisionSystem(int port, params string[] lines)
    {
        mLines = lines;
        Start(port);
    }

    /// <summary>Everything the clients have written, as text.</summary>
    public string Received
    {
        get { lock (mReceived) return mReceived.ToString(); }
    }

    protected override void Serve(NetworkStream stream)
    {
        foreach (var line in mLines)
            Write(stream, Encoding.ASCII.GetBytes(line + "\n"));

        var buffer = new byte[1024];
        int n;
        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            string text = Encoding.ASCII.GetString(buffer, 0, n);
            lock (mReceived) mReceived.Append(text);
            Log?.Invoke("vision <- " + text);
        }
    }
}
