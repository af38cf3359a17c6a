// Stands in for the Desoutter tightening controller that TightenGun_DESOUTTEN
// (src/RENNETEC/TightenGun_DESOUTTEN.cs) talks to over JPTcpClient (src/RENNETEC/RENNETEC.cs), in Open Protocol
// ASCII frames: 4-digit length (bytes before the NUL), 4-digit MID, header to 20 bytes, data, NUL.
// 0001 -> 0002 (cell, channel, name); 0060/0038/0130 -> 0005 of that MID; 0030 -> 0031 job list (rev 1);
// 9999 -> 9999; 0062 is counted; other MIDs -> 0004 (error 99). Tighten() sends a 0061 result frame
// to the subscribed client, built from the limits given at start, the job set by 0038 and its own counters.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace TcpDevices;

public class TighteningLimits
{
    public int BatchSize = 1;
    public int TorqueMin, TorqueMax, TorqueTarget;
    public int AngleMin, AngleMax, AngleTarget;
}

public class DesoutterController : LoopbackServer
{
    readonly int mJobCount;
    readonly TighteningLimits mLimits;
    readonly List<string> mMids = new List<string>();
    NetworkStream? mSubscriber;
    DateTime mJobSetTime = DateTime.Now;
    int mBatchCounter, mTighteningId;

    public DesoutterController(int port, int jobCount, TighteningLimits limits)
    {
        mJobCount = jobCount;
        mLimits = limits;
        Start(port);
    }

    public string ControllerName { get; set; } = "DESOUTTER";
    public int Job { get; private set; }
    /// <summary>Set by MID 0130 with '0', cleared with '1'.</summary>
    public bool JobOff { get; private set; }
    public int ResultAcks { get; private set; }

    /// <summary>The MIDs of the frames it was sent, in order.</summary>
    public string[] Mids
    {
        get { lock (mMids) return mMids.ToArray(); }
    }

    static byte[] Frame(string mid, string data)
    {
        // Always writes header revision 001, whatever revision the client asked for, unlike an
        // Open Protocol controller, which answers in the requested revision where it supports it.
        return Encoding.ASCII.GetBytes((20 + data.Length).ToString("D4") + mid + "001" + new string(' ', 9) + data + "\0");
    }

    protected override void Serve(NetworkStream stream)
    {
        byte[]? head;
        while ((head = ReadExact(stream, 4)) != null)
        {
            int length = int.Parse(Encoding.ASCII.GetString(head));
            byte[]? rest = ReadExact(stream, length - 4 + 1);
            if (rest == null) return;
            string text = Encoding.ASCII.GetString(rest, 0, length - 4);
            string mid = text.Substring(0, 4), data = text.Substring(16);
            lock (mMids) mMids.Add(mid);
            Log?.Invoke("desoutter <- " + mid + " " + data);
            switch (mid)
            {
                case "0001":
                    Write(stream, Frame("0002", "010001" + "0201" + "03" + ControllerName.PadRight(25).Substring(0, 25)));
                    break;
                case "0060":
                    mSubscriber = stream;
                    Write(stream, Frame("0005", mid));
                    break;
                case "0038":
                    Job = int.Parse(data.Substring(0, 2));
                    mBatchCounter = 0;
                    mJobSetTime = DateTime.Now;
                    Write(stream, Frame("0005", mid));
                    break;
                case "0130":
                    JobOff = data.StartsWith("0");
                    Write(stream, Frame("0005", mid));
                    break;
                case "0030":
                    var list = new StringBuilder(mJobCount.ToString("D2"));
                    for (int i = 1; i <= mJobCount; i++) list.Append(i.ToString("D2"));
                    Write(stream, Frame("0031", list.ToString()));
                    break;
                case "9999":
                    Write(stream, Frame("9999", ""));
                    break;
                case "0062":
                    ResultAcks++;
                    break;
                default:
                    // MID 0063 (unsubscribe from results) also lands here and gets 0004, unlike a
                    // real controller, which accepts it with 0005.
                    Write(stream, Frame("0004", mid + "99"));
                    break;
            }
        }
    }

    /// <summary>Sends a 0061 result of one tightening to the subscribed client; false when none has subscribed.</summary>
    public bool Tighten(int torque, int angle)
    {
        var s = mSubscriber;
        if (s == null) return false;
        var l = mLimits;
        bool torqueOk = torque >= l.TorqueMin && torque <= l.TorqueMax;
        bool angleOk = angle >= l.AngleMin && angle <= l.AngleMax;
        if (torqueOk && angleOk) mBatchCounter++;
        mTighteningId++;
        char batch = l.BatchSize <= 0 ? '2' : mBatchCounter >= l.BatchSize ? '1' : '0';
        string data = "010001" + "0201" + "03" + ControllerName.PadRight(25).Substring(0, 25) + "04" + new string(' ', 25)
            + "05" + Job.ToString("D2") + "06" + "000" + "07" + l.BatchSize.ToString("D4") + "08" + mBatchCounter.ToString("D4")
            + "09" + Flag(torqueOk && angleOk) + "10" + Flag(torqueOk) + "11" + Flag(angleOk)
            + "12" + l.TorqueMin.ToString("D6") + "13" + l.TorqueMax.ToString("D6") + "14" + l.TorqueTarget.ToString("D6")
            + "15" + torque.ToString("D6") + "16" + l.AngleMin.ToString("D5") + "17" + l.AngleMax.ToString("D5")
            + "18" + l.AngleTarget.ToString("D5") + "19" + angle.ToString("D5")
            + "20" + Stamp(DateTime.Now) + "21" + Stamp(mJobSetTime) + "22" + batch + "23" + mTighteningId.ToString("D10");
        Write(s, Frame("0061", data));
        return true;
    }

    static string Flag(bool ok) => ok ? "1" : "0";

    static string Stamp(DateTime t) => t.ToString("yyyy-MM-dd:HH:mm:ss");
}
