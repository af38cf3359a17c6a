// Stands in for the UW laser welder (UwWeldDevice, 19200 baud, even parity; a pty has no
// baud or parity). Frames are STX, station (2 chars), command (4 chars), ETX and the XOR of
// the bytes after STX up to ETX. RRPC (take control) gets 3 bytes: ACK and the station;
// RFNI (read parameters) gets a 73-byte frame with the power at offset 9 (5 characters).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SerialDevices;

public class UwWelder : SerialStandIn
{
    const byte STX = 0x02, ETX = 0x03, ACK = 0x06;

    public UwWelder(decimal power) { Power = power; Start(); }

    public decimal Power { get; set; }

    protected override void OnReceived(List<byte> buffer)
    {
        int start = buffer.IndexOf(STX);
        if (start < 0) { buffer.Clear(); return; }
        buffer.RemoveRange(0, start);
        int etx = buffer.IndexOf(ETX);
        if (etx < 0 || buffer.Count < etx + 2)
            return;
        byte[] frame = buffer.GetRange(0, etx + 2).ToArray();
        buffer.RemoveRange(0, etx + 2);
        if (frame.Length != 9 || Xor(frame, 1, 7) != frame[8])
            return; // not a command of this device or bad check: no answer
        string station = Encoding.ASCII.GetString(frame, 1, 2);
        string command = Encoding.ASCII.GetString(frame, 3, 4);
        if (command == "RRPC")
            Send(new[] { ACK }.Concat(Encoding.ASCII.GetBytes(station)).ToArray());
        else if (command == "RFNI")
            Send(ParameterFrame(station));
    }

    byte[] ParameterFrame(string station)
    {
        string text = station + "RFNI" + "00" + Power.ToString("00.00", CultureInfo.InvariantCulture);
        var frame = new byte[73];
        frame[0] = STX;
        for (int i = 1; i < 71; i++)
            frame[i] = i <= text.Length ? (byte)text[i - 1] : (byte)'0';
        frame[71] = ETX;
        frame[72] = Xor(frame, 1, 71);
        return frame;
    }

    static byte Xor(byte[] data, int from, int count)
    {
        byte x = 0;
        for (int i = from; i < from + count; i++)
            x ^= data[i];
        return x;
    }
}
