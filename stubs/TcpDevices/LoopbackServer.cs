// Common part of the TCP device stand-ins: a listener on 127.0.0.1 (port 0 = one the OS picks)
// that serves each client connection on a thread of its own until the client or Dispose closes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TcpDevices;

public abstract class LoopbackServer : IDisposable
{
    readonly List<TcpClient> mClients = new List<TcpClient>();
    TcpListener? mListener;
    volatile bool mStopped;

    public int Port { get; private set; }

    /// <summary>Where the stand-in reports what it is sent (Main sets Console.WriteLine).</summary>
    public Action<string>? Log { get; set; }

    protected void Start(int port)
    {
        mListener = new TcpListener(IPAddress.Loopback, port);
        mListener.Start();
        Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
        new Thread(AcceptLoop) { IsBackground = true }.Start();
    }

    void AcceptLoop()
    {
        while (!mStopped)
        {
            TcpClient client;
            try { client = mListener!.AcceptTcpClient(); }
            catch (Exception) { return; }
            client.NoDelay = true;
            lock (mClients) mClients.Add(client);
            new Thread(() => Run(client)) { IsBackground = true }.Start();
        }
    }

    void Run(TcpClient client)
    {
        try { Serve(client.GetStream()); }
        catch (Exception x) { if (!mStopped) Log?.Invoke(x.Message); }
        finally
        {
            lock (mClients) mClients.Remove(client);
            client.Close();
        }
    }

    /// <summary>Answers one client until it closes the connection.</summary>
    protected abstract void Serve(NetworkStream stream);

    protected void Write(NetworkStream stream, byte[] data)
    {
        lock (stream) stream.Write(data, 0, data.Length);
    }

    /// <summary>Reads exactly count bytes; null when the client has closed.</summary>
    protected static byte[]? ReadExact(Stream stream, int count)
    {
        var buffer = new byte[count];
        for (int got = 0; got < count;)
        {
            int n = stream.Read(buffer, got, count - got);
            if (n <= 0) return null;
            got += n;
        }
        return buffer;
    }

    public void Dispose()
    {
        mStopped = true;
        mListener?.Stop();
        lock (mClients)
        {
            foreach (var c in mClients) c.Close();
            mClients.Clear();
        }
    }
}
