// Stands in for the unavailable HslCommunication package: an Omron PLC client over FINS/TCP,
// written from the public FINS command description (node address handshake, memory area read 01 01 / write 01 02).
using System;
using HslCommunication.Core;

namespace HslCommunication.Profinet.Omron
{
    /// <summary>
    /// 欧姆龙PLC FINS/TCP 客户端。地址: D100, D100.3, W/H/A/C(CIO)；字地址按位读写时为第0位
    /// </summary>
    public class OmronFinsNet : NetworkDeviceBase
    {
        private byte mSid;

        public byte SA1 { get; set; }
        public byte DA1 { get; set; }
        public byte DA2 { get; set; }

        protected override bool IsBigEndianWord => true;

        #region FINS/TCP 报文

        private static byte[] TcpFrame(int command, byte[] data)
        {
            byte[] buf = new byte[16 + data.Length];
            buf[0] = (byte)'F';
            buf[1] = (byte)'I';
            buf[2] = (byte)'N';
            buf[3] = (byte)'S';
            PutInt32(buf, 4, 8 + data.Length);
            PutInt32(buf, 8, command);
            data.CopyTo(buf, 16);
            return buf;
        }

        private static void PutInt32(byte[] buf, int index, int v)
        {
            buf[index] = (byte)(v >> 24);
            buf[index + 1] = (byte)(v >> 16);
            buf[index + 2] = (byte)(v >> 8);
            buf[index + 3] = (byte)v;
        }

        private static int GetInt32(byte[] buf, int index)
        {
            return buf[index] << 24 | buf[index + 1] << 16 | buf[index + 2] << 8 | buf[index + 3];
        }

        protected override byte[] ReceiveResponse()
        {
            byte[] head = ReceiveExact(8);

            if (head[0] != 'F' || head[1] != 'I' || head[2] != 'N' || head[3] != 'S')
            {
                throw new Exception("应答不是FINS/TCP报文");
            }

            int length = GetInt32(head, 4);

            if (length < 8 || length > 4096)
            {
                throw new Exception("FINS/TCP报文长度错误: " + length);
            }

            byte[] buf = new byte[8 + length];
            head.CopyTo(buf, 0);
            ReceiveExact(length).CopyTo(buf, 8);
            return buf;
        }

        protected override void InitializationOnConnect()
        {
            byte[] resp = SendAndReceive(TcpFrame(0, new byte[] { 0, 0, 0, SA1 }));

            if (GetInt32(resp, 12) != 0)
            {
                throw new Exception("FINS握手被拒绝，错误码 " + GetInt32(resp, 12));
            }

            if (GetInt32(resp, 8) != 1 || resp.Length < 24)
            {
                throw new Exception("FINS握手应答错误");
            }
        }

        #endregion

        #region 地址

        private class FinsAddress
        {
            public byte WordCode;
            public byte BitCode;
            public ushort Word;
            public int Bit = -1;
        }

        private static OperateResult<FinsAddress> ParseAddress(string address)
        {
            string a = (address ?? "").Trim().ToUpperInvariant();
            FinsAddress fa = new FinsAddress();
            string rest;

            if (a.StartsWith("CIO")) { fa.WordCode = 0xB0; fa.BitCode = 0x30; rest = a.Substring(3); }
            else if (a.StartsWith("C")) { fa.WordCode = 0xB0; fa.BitCode = 0x30; rest = a.Substring(1); }
            else if (a.StartsWith("D")) { fa.WordCode = 0x82; fa.BitCode = 0x02; rest = a.Substring(1); }
            else if (a.StartsWith("W")) { fa.WordCode = 0xB1; fa.BitCode = 0x31; rest = a.Substring(1); }
            else if (a.StartsWith("H")) { fa.WordCode = 0xB2; fa.BitCode = 0x32; rest = a.Substring(1); }
            else if (a.StartsWith("A")) { fa.WordCode = 0xB3; fa.BitCode = 0x33; rest = a.Substring(1); }
            else
            {
                // Only CIO/C, D, W, H and A are recognised. The HslCommunication client also reads
                // and writes the EM area, which this stub rejects as unsupported.
                return OperateResult.CreateFailedResult<FinsAddress>("不支持的地址: " + address);
            }

            string[] parts = rest.Split('.');

            if (parts.Length > 2 || !ushort.TryParse(parts[0], out fa.Word))
            {
                return OperateResult.CreateFailedResult<FinsAddress>("地址格式错误: " + address);
            }

            if (parts.Length == 2)
            {
                if (!int.TryParse(parts[1], out fa.Bit) || fa.Bit < 0 || fa.Bit > 15)
                {
                    return OperateResult.CreateFailedResult<FinsAddress>("位地址错误: " + address);
                }
            }

            return OperateResult.CreateSuccessResult(fa);
        }

        #endregion

        /// <summary>
        /// 发送一个FINS命令(主码 01, 子码 01 读 / 02 写)，返回应答中的数据
        /// </summary>
        private OperateResult<byte[]> MemoryAreaCommand(byte sub, byte area, ushort word, int bit, ushort count, byte[] data)
        {
            byte sid = ++mSid;
            byte[] fins = new byte[18 + data.Length];
            fins[0] = 0x80;       // ICF: 命令, 需要应答
            fins[1] = 0x00;       // RSV
            fins[2] = 0x02;       // GCT
            fins[3] = 0x00;       // DNA
            fins[4] = DA1;
            fins[5] = DA2;
            fins[6] = 0x00;       // SNA
            fins[7] = SA1;
            fins[8] = 0x00;       // SA2
            fins[9] = sid;
            fins[10] = 0x01;
            fins[11] = sub;
            fins[12] = area;
            fins[13] = (byte)(word >> 8);
            fins[14] = (byte)word;
            fins[15] = (byte)bit;
            fins[16] = (byte)(count >> 8);
            fins[17] = (byte)count;
            data.CopyTo(fins, 18);

            OperateResult<byte[]> ex = Exchange(TcpFrame(2, fins));

            if (!ex.IsSuccess)
            {
                return ex;
            }

            byte[] resp = ex.Content;

            if (GetInt32(resp, 12) != 0)
            {
                return OperateResult.CreateFailedResult<byte[]>("FINS/TCP 错误码 " + GetInt32(resp, 12));
            }

            if (GetInt32(resp, 8) != 2 || resp.Length < 30 || resp[25] != sid || resp[26] != 0x01 || resp[27] != sub)
            {
                return OperateResult.CreateFailedResult<byte[]>("FINS应答与命令不符");
            }

            int endCode = (resp[28] & 0x7F) << 8 | (resp[29] & 0x3F);

            if (endCode != 0)
            {
                return OperateResult.CreateFailedResult<byte[]>("PLC返回错误 结束码 " + endCode.ToString("X4"));
            }

            byte[] content = new byte[resp.Length - 30];
            Array.Copy(resp, 30, content, 0, content.Length);
            return OperateResult.CreateSuccessResult(content);
        }

        public override OperateResult<byte[]> Read(string address, ushort length)
        {
            OperateResult<FinsAddress> a = ParseAddress(address);

            if (!a.IsSuccess)
            {
                return OperateResult.CreateFailedResult<byte[]>(a.Message);
            }

            if (a.Content.Bit >= 0)
            {
                return OperateResult.CreateFailedResult<byte[]>("按字读取不能用位地址: " + address);
            }

            OperateResult<byte[]> r = MemoryAreaCommand(0x01, a.Content.WordCode, a.Content.Word, 0, length, new byte[0]);

            if (r.IsSuccess && r.Content.Length != length * 2)
            {
                return OperateResult.CreateFailedResult<byte[]>("读取的数据长度不符");
            }

            return r;
        }

        public override OperateResult Write(string address, byte[] value)
        {
            OperateResult<FinsAddress> a = ParseAddress(address);

            if (!a.IsSuccess || a.Content.Bit >= 0)
            {
                return new OperateResult(a.IsSuccess ? "按字写入不能用位地址: " + address : a.Message);
            }

            byte[] data = new byte[(value.Length + 1) / 2 * 2];
            value.CopyTo(data, 0);
            return MemoryAreaCommand(0x02, a.Content.WordCode, a.Content.Word, 0, (ushort)(data.Length / 2), data);
        }

        public override OperateResult<bool> ReadBool(string address)
        {
            OperateResult<FinsAddress> a = ParseAddress(address);

            if (!a.IsSuccess)
            {
                return OperateResult.CreateFailedResult<bool>(a.Message);
            }

            OperateResult<byte[]> r = MemoryAreaCommand(0x01, a.Content.BitCode, a.Content.Word, Math.Max(a.Content.Bit, 0), 1, new byte[0]);

            if (!r.IsSuccess || r.Content.Length != 1)
            {
                return OperateResult.CreateFailedResult<bool>(r.IsSuccess ? "读取的数据长度不符" : r.Message);
            }

            return OperateResult.CreateSuccessResult(r.Content[0] != 0);
        }

        public override OperateResult Write(string address, bool value)
        {
            OperateResult<FinsAddress> a = ParseAddress(address);

            if (!a.IsSuccess)
            {
                return a;
            }

            return MemoryAreaCommand(0x02, a.Content.BitCode, a.Content.Word, Math.Max(a.Content.Bit, 0), 1, new byte[] { (byte)(value ? 1 : 0) });
        }
    }
}
