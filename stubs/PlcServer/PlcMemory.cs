// Stands in for a PLC's memory (the device the project's PLC clients talk to): word areas D, CIO, W, H, A
// and the bit devices M, X, Y, every bit kept inside a 16-bit word.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PlcServer
{
    /// <summary>
    /// PLC内存：字区 D/CIO/W/H/A，位软元件 M/X/Y(按位编号，每16位一个字)
    /// </summary>
    public class PlcMemory
    {
        /// <summary>
        /// Every area starts at zero each time the process starts. A PLC with this FINS memory map
        /// differs, because it keeps its D and H areas through a power-off.
        /// </summary>
        private readonly Dictionary<string, ushort[]> mAreas = new Dictionary<string, ushort[]>
        {
            { "D", new ushort[32768] },
            { "CIO", new ushort[6144] },
            { "W", new ushort[512] },
            { "H", new ushort[1536] },
            { "A", new ushort[960] },
            { "M", new ushort[2048] },
            { "X", new ushort[512] },
            { "Y", new ushort[512] },
        };

        public object SyncRoot { get; } = new object();

        public int WordCount(string area)
        {
            return mAreas.TryGetValue(area, out ushort[] words) ? words.Length : 0;
        }

        public ushort GetWord(string area, int index)
        {
            lock (SyncRoot)
            {
                return mAreas[area][index];
            }
        }

        /// <summary>
        /// Any word of any area can be written here, including A0 to A447. A PLC with this FINS
        /// memory map keeps those auxiliary-area words read-only.
        /// </summary>
        public void SetWord(string area, int index, ushort value)
        {
            lock (SyncRoot)
            {
                mAreas[area][index] = value;
            }
        }

        public bool GetBit(string area, int bitIndex)
        {
            return (GetWord(area, bitIndex / 16) >> (bitIndex % 16) & 1) != 0;
        }

        public void SetBit(string area, int bitIndex, bool value)
        {
            lock (SyncRoot)
            {
                ushort[] words = mAreas[area];
                int mask = 1 << (bitIndex % 16);
                words[bitIndex / 16] = (ushort)(value ? words[bitIndex / 16] | mask : words[bitIndex / 16] & ~mask);
            }
        }

        #region 按地址字符串访问 (D100, D100.3, CIO5.1, M100, X1A)

        private static void Parse(string address, out string area, out int bitIndex, out int word)
        {
            string a = address.Trim().ToUpperInvariant();
            area = a.StartsWith("CIO") ? "CIO" : a.Substring(0, 1);
            string rest = a.Substring(area.Length);

            if (area == "M" || area == "X" || area == "Y")
            {
                bitIndex = area == "M" ? int.Parse(rest) : int.Parse(rest, NumberStyles.HexNumber);
                word = -1;
                return;
            }

            string[] parts = rest.Split('.');
            word = int.Parse(parts[0]);
            bitIndex = word * 16 + (parts.Length > 1 ? int.Parse(parts[1]) : 0);
        }

        public bool GetBool(string address)
        {
            Parse(address, out string area, out int bitIndex, out _);
            return GetBit(area, bitIndex);
        }

        public void SetBool(string address, bool value)
        {
            Parse(address, out string area, out int bitIndex, out _);
            SetBit(area, bitIndex, value);
        }

        public short GetShort(string address)
        {
            Parse(address, out string area, out _, out int word);
            return (short)GetWord(area, word);
        }

        public void SetShort(string address, short value)
        {
            Parse(address, out string area, out _, out int word);
            SetWord(area, word, (ushort)value);
        }

        #endregion
    }
}
