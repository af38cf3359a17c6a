// Stands in for the unavailable HslCommunication package: a Mitsubishi PLC client over the MC protocol,
// 3E frame, binary code, written from the public MC protocol description (batch read 04 01, batch write 14 01).
using System;
using HslCommunication.Core;

namespace HslCommunication.Profinet.Melsec
{
    /// <summary>
    /// 三菱PLC MC协议(3E帧, 二进制)客户端。地址: D100 (字), M100, X1A, Y1F (位, X/Y为十六进制)
    /// </summary>
    public class MelsecMcNet : NetworkDeviceBase
    {
        public byte NetworkNumber { get; set; } = 0x00;
        public byte NetworkStationNumber { get; set; } = 0x00;

        protected override bool IsBigEndianWord => false;

        protected override byte[] ReceiveResponse()
        {
            byte[] head = ReceiveExact(9);

            if (head[0] != 0xD0 || head[1] != 0x00)
            {
                throw new Exception("应答不是MC 3E帧");
            }

            int length = head[7] | head[8] << 8;

            if (length < 2)
            {
                throw new Exception("MC应答长度错误: " + length);
            }

            return ReceiveExact(length);
        }

        private class McAddress
        {
            public byte Code;
            public bool IsBit;
            public int Head;
            public int Bit = -1;
        }

        private static OperateResult<McAddress> ParseAddress(string address)
        {
            string a = (address ?? "").Trim().ToUpperInvariant();
            McAddress ma = new McAddress();
            bool ok;

            if (a.Length < 2)
            {
                return OperateResult.CreateFailedResult<McAddress>("地址格式错误: " + address);
            }

            string rest = a.Substring(1);

            switch (a[0])
            {
                case 'D':
                    ma.Code = 0xA8;
                    string[] parts = rest.Split('.');
                    ok = parts.Length <= 2 && int.TryParse(parts[0], out ma.Head);
                    if (ok && parts.Length == 2)
                    {
                        ok = int.TryParse(parts[1], out ma.Bit) && ma.Bit >= 0 && ma.Bit <= 15;
                    }
                    break;
                case 'M':
                    ma.Code = 0x90;
                    ma.IsBit = true;
                    ok = int.TryParse(rest, out ma.Head);
                    break;
                case 'X':
                case 'Y':
                    ma.Code = (byte)(a[0] == 'X' ? 0x9C : 0x9D);
                    ma.IsBit = true;
                    ok = int.TryParse(rest, System.Globalization.NumberStyles.HexNumber, null, out ma.Head);
                    break;
                // Only D, M, X and Y parse; other device letters fail here. The HslCommunication
                // client also addresses devices such as B, W, L, R and ZR.
                default:
                    return OperateResult.CreateFailedResult<McAddress>("不支持的地址: " + address);
            }

            if (!ok || ma.Head < 0 || ma.Head > 0xFFFFFF)
            {
                return OperateResult.CreateFailedResult<McAddress>("地址格式错误: " + address);
            }

            return OperateResult.CreateSuccessResult(ma);
        }

        /// <summary>
        /// 发送一个批量读写命令，返回应答中的数据
        /// </summary>
        private OperateResult<byte[]> BatchCommand(ushort command, ushort sub, McAddress a, ushort points, byte[] data)
        {
            byte[] req = new byte[21 + data.Length];
            int len = 12 + data.Length;
            req[0] = 0x50;                  // 副帧头
            req[1] = 0x00;
            req[2] = NetworkNumber;
            req[3] = 0xFF;                  // PC号
            req[4] = 0xFF;                  // 请求目标模块I/O号 03FF
            req[5] = 0x03;
            req[6] = NetworkStationNumber;
            req[7] = (byte)len;
            req[8] = (byte)(len >> 8);
            req[9] = 0x10;                  // 监视定时器 16 x 250ms
            req[10] = 0x00;
            req[11] = (byte)command;
            req[12] = (byte)(command >> 8);
            req[13] = (byte)sub;
            req[14] = (byte)(sub >> 8);
            req[15] = (byte)a.Head;
            req[16] = (byte)(a.Head >> 8);
            req[17] = (byte)(a.Head >> 16);
            req[18] = a.Code;
            req[19] = (byte)points;
            req[20] = (byte)(points >> 8);
            data.CopyTo(req, 21);

            OperateResult<byte[]> ex = Exchange(req);

            if (!ex.IsSuccess)
            {
                return ex;
            }

            int endCode = ex.Content[0] | ex.Content[1] << 8;

            if (endCode != 0)
            {
                return OperateResult.CreateFailedResult<byte[]>("PLC返回错误 结束代码 " + endCode.ToString("X4"));
            }

            byte[] content = new byte[ex.Content.Length - 2];
            Array.Copy(ex.Content, 2, content, 0, content.Length);
            return OperateResult.CreateSuccessResult(content);
        }

        public override OperateResult<byte[]> Read(string address, ushort length)
        {
            OperateResult<McAddress> a = ParseAddress(address);

            if (!a.IsSuccess || a.Content.Bit >= 0)
            {
                return OperateResult.CreateFailedResult<byte[]>(a.IsSuccess ? "按字读取不能用位地址: " + address : a.Message);
            }

            OperateResult<byte[]> r = BatchCommand(0x0401, 0x0000, a.Content, length, new byte[0]);

            if (r.IsSuccess && r.Content.Length != length * 2)
            {
                return OperateResult.CreateFailedResult<byte[]>("读取的数据长度不符");
            }

            return r;
        }

        public override OperateResult Write(string address, byte[] value)
        {
            OperateResult<McAddress> a = ParseAddress(address);

            if (!a.IsSuccess || a.Content.Bit >= 0)
            {
                return new OperateResult(a.IsSuccess ? "按字写入不能用位地址: " + address : a.Message);
            }

            byte[] data = new byte[(value.Length + 1) / 2 * 2];
            value.CopyTo(data, 0);
            return BatchCommand(0x1401, 0x0000, a.Content, (ushort)(data.Length / 2), data);
        }

        public override OperateResult<bool> ReadBool(string address)
        {
            OperateResult<McAddress> a = ParseAddress(address);

            if (!a.IsSuccess)
            {
                return OperateResult.CreateFailedResult<bool>(a.Message);
            }

            if (!a.Content.IsBit)
            {
                // 字软元件的位: 读出整个字取其中一位
                OperateResult<byte[]> w = BatchCommand(0x0401, 0x0000, a.Content, 1, new byte[0]);

                if (!w.IsSuccess || w.Content.Length != 2)
                {
                    return OperateResult.CreateFailedResult<bool>(w.IsSuccess ? "读取的数据长度不符" : w.Message);
                }

                return OperateResult.CreateSuccessResult((BytesToWord(w.Content, 0) >> Math.Max(a.Content.Bit, 0) & 1) != 0);
            }

            // 位单位: 每字节两点，高4位为第一点
            OperateResult<byte[]> r = BatchCommand(0x0401, 0x0001, a.Content, 1, new byte[0]);

            if (!r.IsSuccess || r.Content.Length != 1)
            {
                return OperateResult.CreateFailedResult<bool>(r.IsSuccess ? "读取的数据长度不符" : r.Message);
            }

            return OperateResult.CreateSuccessResult((r.Content[0] & 0x10) != 0);
        }

        public override OperateResult Write(string address, bool value)
        {
            OperateResult<McAddress> a = ParseAddress(address);

            if (!a.IsSuccess)
            {
                return a;
            }

            if (a.Content.IsBit)
            {
                return BatchCommand(0x1401, 0x0001, a.Content, 1, new byte[] { (byte)(value ? 0x10 : 0x00) });
            }

            // 字软元件的位: 读出整个字，改一位再写回
            OperateResult<byte[]> w = BatchCommand(0x0401, 0x0000, a.Content, 1, new byte[0]);

            if (!w.IsSuccess || w.Content.Length != 2)
            {
                return new OperateResult(w.IsSuccess ? "读取的数据长度不符" : w.Message);
            }

            int mask = 1 << Math.Max(a.Content.Bit, 0);
            int word = value ? BytesToWord(w.Content, 0) | mask : BytesToWord(w.Content, 0) & ~mask;
            return BatchCommand(0x1401, 0x0000, a.Content, 1, WordToBytes((ushort)word));
        }
    }
}
