// Stands in for the Modbus RTU weighing scale (ModbusRtuWeightDevice): function 03 (read
// holding registers) on its station; registers 80..83 hold the gross and the net weight as
// 32-bit values, high word first. A frame ends at a pause on the line; a frame with a bad
// CRC or for another station gets no answer, a register outside 80..83 an exception 02.
using System.Collections.Generic;

namespace SerialDevices;

public class ModbusScale : SerialStandIn
{
    public ModbusScale(int gross, int net, byte station = 1)
    {
        Gross = gross;
        Net = net;
        Station = station;
        Start();
    }

    public int Gross { get; set; }
    public int Net { get; set; }
    public byte Station { get; }

    protected override void OnSilence(List<byte> buffer)
    {
        byte[] f = buffer.ToArray();
        buffer.Clear();
        if (f.Length < 4 || f[0] != Station || Crc(f, f.Length - 2) != (f[f.Length - 2] | f[f.Length - 1] << 8))
            return;
        if (f[1] != 3 || f.Length != 8)
        {
            Send(WithCrc(Station, (byte)(f[1] | 0x80), 1)); // illegal function
            return;
        }
        int first = f[2] << 8 | f[3], count = f[4] << 8 | f[5];
        if (count < 1 || first < 80 || first + count > 84)
        {
            Send(WithCrc(Station, 0x83, 2)); // illegal data address
            return;
        }
        int[] registers = { Gross >> 16, Gross & 0xFFFF, Net >> 16, Net & 0xFFFF };
        var reply = new List<byte> { Station, 3, (byte)(count * 2) };
        for (int i = first - 80; i < first - 80 + count; i++)
        {
            reply.Add((byte)(registers[i] >> 8));
            reply.Add((byte)registers[i]);
        }
        Send(WithCrc(reply.ToArray()));
    }

    /// <summary>The frame with its Modbus CRC (low byte first) appended.</summary>
    public static byte[] WithCrc(params byte[] frame)
    {
        int crc = Crc(frame, frame.Length);
        var result = new byte[frame.Length + 2];
        frame.CopyTo(result, 0);
        result[frame.Length] = (byte)crc;
        result[frame.Length + 1] = (byte)(crc >> 8);
        return result;
    }

    static int Crc(byte[] data, int length)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < length; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++)
                crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
        }
        return crc;
    }
}
