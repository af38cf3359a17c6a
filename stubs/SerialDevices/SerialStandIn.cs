// Common part of the serial device stand-ins: holds the device end of a PtyLine and
// answers, from a thread of its own, what the project's class sends on the line.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace SerialDevices;

public abstract class SerialStandIn : IDisposable
{
    readonly PtyLine mLine = new PtyLine();
    readonly List<byte> mBuffer = new List<byte>();
    Thread? mThread;
    volatile bool mRunning;

    /// <summary>The port name the project's class opens.</summary>
    public string PortName => mLine.PortName;

    protected void Start()
    {
        mRunning = true;
        mThread = new Thread(Run) { IsBackground = true };
        mThread.Start();
    }

    void Run()
    {
        while (mRunning)
        {
            var data = mLine.Read(20);
            if (data.Length > 0)
            {
                mBuffer.AddRange(data);
                OnReceived(mBuffer);
            }
            else if (mBuffer.Count > 0)
            {
                OnSilence(mBuffer);
            }
        }
    }

    /// <summary>Called after new bytes arrived; takes what it handled out of the buffer.</summary>
    protected virtual void OnReceived(List<byte> buffer) { }

    /// <summary>Called when the line stayed quiet for a while with bytes in the buffer.</summary>
    protected virtual void OnSilence(List<byte> buffer) => buffer.Clear();

    protected void Send(byte[] data) => mLine.Write(data);

    public void Dispose()
    {
        mRunning = false;
        mThread?.Join(1000);
        mLine.Dispose();
    }
}

/// <summary>A device that takes commands ending in CR LF and answers some of them with a line.</summary>
public abstract class LineStandIn : SerialStandIn
{
    protected override void OnReceived(List<byte> buffer)
    {
        int end;
        while ((end = buffer.IndexOf((byte)'\n')) >= 0)
        {
            string command = Encoding.ASCII.GetString(buffer.GetRange(0, end).ToArray()).Trim();
            buffer.RemoveRange(0, end + 1);
            string? answer = Answer(command);
            if (answer != null)
                Send(Encoding.ASCII.GetBytes(answer + "\r\n"));
        }
    }

    /// <summary>The answer to a command, or null when the device answers nothing.</summary>
    protected abstract string? Answer(string command);

    protected static bool Is(string command, string keyword) =>
        string.Equals(command, keyword, StringComparison.OrdinalIgnoreCase);
}
