// Stands in for a PLC on the network: serves PlcMemory over Omron FINS/TCP and Mitsubishi MC protocol
// (3E frame, binary), both written from the public protocol descriptions. Loopback only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PlcServer
{
    /// <summary>
    /// 替身PLC：在 127.0.0.1 上以 FINS/TCP 和 MC 3E 二进制协议读写 PlcMemory
    /// </summary>
    public class StandInPlc
    {
        private readonly int mFinsPort;
        private readonly int mMcPort;
        private readonly List<TcpListener> mListeners = new List<TcpListener>();
        private readonly List<Socket> mClients = new List<Socket>();

        /// <param name="finsPort">FINS/TCP 端口，0 由系统分配，-1 不提供</param>
        /// <param name="mcPort">MC 3E 端口，0 由系统分配，-1 不提供</param>
        public StandInPlc(int finsPort, int mcPort)
        {
            mFinsPort = finsPort;
            mMcPort = mcPort;
        }

        public PlcMemory Memory { get; } = new PlcMemory();
        public byte FinsNode { get; set; } = 1;
        public int FinsPort { get; private set; }
        public int McPort { get; private set; }

        public StandInPlc Start()
        {
            try
            {
                FinsPort = Listen(mFinsPort, ServeFins);
                McPort = Listen(mMcPort, ServeMc);
                return this;
            }
            catch (Exception)
            {
                Stop();
                throw;
            }
        }

        public void Stop()
        {
            lock (mClients)
            {
                mListeners.ForEach(l => l.Stop());
                mClients.ForEach(c => c.Close());
                mClients.Clear();
            }
        }

        private int Listen(int port, Action<Socket> serve)
        {
            if (port < 0)
            {
                return -1;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            mListeners.Add(listener);

            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Socket client = listener.AcceptSocket();

                        lock (mClients)
                        {
                            mClients.Add(client);
                        }

                        new Thread(() => Serve(client, serve)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // 监听已停止
                }
            }) { IsBackground = true }.Start();

            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Serve(Socket client, Action<Socket> serve)
        {
            try
            {
                serve(client);
            }
            catch (Exception)
            {
                // 客户端断开
            }
            finally
            {
                client.Close();

                lock (mClients)
                {
                    mClients.Remove(client);
                }
            }
        }

        private static byte[] ReceiveExact(Socket s, int count)
        {
            byte[] buf = new byte[count];

            for (int got = 0; got < count;)
            {
                int n = s.Receive(buf, got, count - got, SocketFlags.None);

                if (n <= 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                got += n;
            }

            return buf;
        }

        #region FINS/TCP

        private static int GetInt32(byte[] b, int i)
        {
            return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
        }

        private static void SendFins(Socket s, int command, int error, byte[] data)
        {
            byte[] buf = new byte[16 + data.Length];
            byte[] head = { (byte)'F', (byte)'I', (byte)'N', (byte)'S' };
            head.CopyTo(buf, 0);
            int[] fields = { 8 + data.Length, command, error };

            for (int i = 0; i < 3; i++)
            {
                buf[4 + i * 4] = (byte)(fields[i] >> 24);
                buf[5 + i * 4] = (byte)(fields[i] >> 16);
                buf[6 + i * 4] = (byte)(fields[i] >> 8);
                buf[7 + i * 4] = (byte)fields[i];
            }

            data.CopyTo(buf, 16);
            s.Send(buf);
        }

        private void ServeFins(Socket s)
        {
            while (true)
            {
                byte[] head = ReceiveExact(s, 8);
                int length = GetInt32(head, 4);

                if (head[0] != 'F' || head[1] != 'I' || head[2] != 'N' || head[3] != 'S' || length < 8 || length > 4096)
                {
                    SendFins(s, 0, head[0] != 'F' ? 1 : 2, new byte[0]);
                    return;
                }

                byte[] body = ReceiveExact(s, length);
                int command = GetInt32(body, 0);

                if (command == 0 && body.Length >= 12)
                {
                    // 节点地址握手：客户端节点为0时由本机分配
                    byte clientNode = body[11] != 0 ? body[11] : (byte)(FinsNode + 1);
                    SendFins(s, 1, 0, new byte[] { 0, 0, 0, clientNode, 0, 0, 0, FinsNode });
                }
                else if (command == 2 && body.Length >= 20)
                {
                    byte[] frame = new byte[body.Length - 8];
                    Array.Copy(body, 8, frame, 0, frame.Length);
                    SendFins(s, 2, 0, HandleFinsFrame(frame));
                }
                else
                {
                    SendFins(s, command, 3, new byte[0]);
                    return;
                }
            }
        }

        private byte[] HandleFinsFrame(byte[] f)
        {
            List<byte> data = new List<byte>();
            int endCode = 0;

            if (f[10] != 0x01 || (f[11] != 0x01 && f[11] != 0x02))
            {
                endCode = 0x0401; // 未定义的命令
            }
            else if (f.Length < 18)
            {
                endCode = 0x1002; // 命令太短
            }
            else
            {
                endCode = FinsMemoryArea(f[11] == 0x02, f, data);
            }

            // 应答头：目的与源互换，SID 照原样
            byte[] resp = new byte[14 + data.Count];
            byte[] head = { 0xC0, 0x00, 0x02, f[6], f[7], f[8], f[3], f[4], f[5], f[9], f[10], f[11], (byte)(endCode >> 8), (byte)endCode };
            head.CopyTo(resp, 0);
            data.CopyTo(resp, 14);
            return resp;
        }

        private int FinsMemoryArea(bool write, byte[] f, List<byte> data)
        {
            string area;
            bool isBit = f[12] < 0x80;

            switch (f[12] & 0x7F)
            {
                case 0x02: area = "D"; break;
                case 0x30: area = "CIO"; break;
                case 0x31: area = "W"; break;
                case 0x32: area = "H"; break;
                case 0x33: area = "A"; break;
                // Only these five areas are served. Area codes that a real CS/CJ-series PLC
                // accepts for EM or timer and counter memory get end code 1101 here.
                default: return 0x1101; // 无此区域
            }

            int word = f[13] << 8 | f[14];
            int bit = f[15];
            int count = f[16] << 8 | f[17];
            int given = f.Length - 18;

            if (bit > 15 || (!isBit && bit != 0))
            {
                return 0x1103; // 地址范围错误
            }

            int first = isBit ? word * 16 + bit : word;
            int limit = Memory.WordCount(area) * (isBit ? 16 : 1);

            if (count == 0 || first + count > limit)
            {
                return 0x1103;
            }

            if (write && given != count * (isBit ? 1 : 2))
            {
                return given < count * (isBit ? 1 : 2) ? 0x1002 : 0x1001;
            }

            lock (Memory.SyncRoot)
            {
                for (int i = 0; i < count; i++)
                {
                    if (isBit && write)
                    {
                        Memory.SetBit(area, first + i, f[18 + i] != 0);
                    }
                    else if (isBit)
                    {
                        data.Add((byte)(Memory.GetBit(area, first + i) ? 1 : 0));
                    }
                    else if (write)
                    {
                        Memory.SetWord(area, first + i, (ushort)(f[18 + i * 2] << 8 | f[19 + i * 2]));
                    }
                    else
                    {
                        ushort v = Memory.GetWord(area, first + i);
                        data.Add((byte)(v >> 8));
                        data.Add((byte)v);
                    }
                }
            }

            return 0;
        }

        #endregion

        #region MC 3E 二进制

        private void ServeMc(Socket s)
        {
            while (true)
            {
                byte[] head = ReceiveExact(s, 9);

                if (head[0] != 0x50 || head[1] != 0x00)
                {
                    return;
                }

                byte[] body = ReceiveExact(s, head[7] | head[8] << 8);
                List<byte> data = new List<byte>();
                int endCode = body.Length < 12 ? 0xC05C : HandleMc(body, data);

                if (endCode != 0)
                {
                    data.Clear();
                }

                int len = 2 + data.Count;
                byte[] resp = new byte[11 + data.Count];
                byte[] rhead = { 0xD0, 0x00, head[2], head[3], head[4], head[5], head[6], (byte)len, (byte)(len >> 8), (byte)endCode, (byte)(endCode >> 8) };
                rhead.CopyTo(resp, 0);
                data.CopyTo(resp, 11);
                s.Send(resp);
            }
        }

        private int HandleMc(byte[] b, List<byte> data)
        {
            int command = b[2] | b[3] << 8;
            int sub = b[4] | b[5] << 8;
            int head = b[6] | b[7] << 8 | b[8] << 16;
            int points = b[10] | b[11] << 8;
            int given = b.Length - 12;
            string area;

            switch (b[9])
            {
                case 0xA8: area = "D"; break;
                case 0x90: area = "M"; break;
                case 0x9C: area = "X"; break;
                case 0x9D: area = "Y"; break;
                // Only D, M, X and Y are mapped. A real Mitsubishi PLC also serves devices such as
                // B, W, L and R, which fail here with C05C.
                default: return 0xC05C; // 软元件代码错误
            }

            bool write = command == 0x1401;
            bool bitDevice = area != "D";

            if ((command != 0x0401 && command != 0x1401) || (sub != 0x0000 && sub != 0x0001))
            {
                return 0xC059; // 命令/子命令错误
            }

            if (sub == 0x0001 && !bitDevice)
            {
                return 0xC05C; // 字软元件不能按位批量访问
            }

            int words = Memory.WordCount(area);
            int limit = bitDevice ? words * 16 : words;
            int span = sub == 0x0001 || !bitDevice ? points : points * 16;

            if (points == 0 || head + span > limit)
            {
                return 0xC056; // 超出软元件范围
            }

            if (write && given != (sub == 0x0001 ? (points + 1) / 2 : points * 2))
            {
                return 0xC05C;
            }

            lock (Memory.SyncRoot)
            {
                if (sub == 0x0001)
                {
                    // 位单位：每字节两点，高4位在前
                    for (int i = 0; i < points; i++)
                    {
                        int shift = i % 2 == 0 ? 4 : 0;

                        if (write)
                        {
                            Memory.SetBit(area, head + i, (b[12 + i / 2] >> shift & 1) != 0);
                        }
                        else
                        {
                            if (shift == 4)
                            {
                                data.Add(0);
                            }

                            data[data.Count - 1] |= (byte)((Memory.GetBit(area, head + i) ? 1 : 0) << shift);
                        }
                    }

                    return 0;
                }

                // 字单位：位软元件每字16点，低位为首点
                for (int i = 0; i < points; i++)
                {
                    if (write)
                    {
                        ushort v = (ushort)(b[12 + i * 2] | b[13 + i * 2] << 8);

                        for (int k = 0; k < 16 && bitDevice; k++)
                        {
                            Memory.SetBit(area, head + i * 16 + k, (v >> k & 1) != 0);
                        }

                        if (!bitDevice)
                        {
                            Memory.SetWord(area, head + i, v);
                        }
                    }
                    else
                    {
                        int v = 0;

                        for (int k = 0; k < 16 && bitDevice; k++)
                        {
                            v |= (Memory.GetBit(area, head + i * 16 + k) ? 1 : 0) << k;
                        }

                        if (!bitDevice)
                        {
                            v = Memory.GetWord(area, head + i);
                        }

                        data.Add((byte)v);
                        data.Add((byte)(v >> 8));
                    }
                }
            }

            return 0;
        }

        #endregion
    }
}
