// Stands in for the unavailable HslCommunication package: a Modbus RTU master, written from the public
// Modbus specification (function 03 read holding registers, CRC-16).
using System;
using System.Collections.Generic;
using HslCommunication.Serial;

namespace HslCommunication.ModBus
{
    /// <summary>
    /// Modbus RTU 主站。地址为十进制寄存器号，"080" 即寄存器 80
    /// </summary>
    public class ModbusRtu : SerialBase
    {
        public byte Station { get; set; } = 1;

        public OperateResult<short> ReadInt16(string address)
        {
            // Only a bare decimal register number parses. The HslCommunication class also accepts
            // prefixes such as "s=2;100" to pick another station, which this stub reports as a
            // format error.
            if (!ushort.TryParse((address ?? "").Trim(), out ushort register))
            {
                return OperateResult.CreateFailedResult<short>("地址格式错误: " + address);
            }

            byte[] req = AddCrc(new byte[] { Station, 0x03, (byte)(register >> 8), (byte)register, 0x00, 0x01 });

            lock (mLock)
            {
                byte[] resp;

                try
                {
                    if (!mSerialPort.IsOpen)
                    {
                        return OperateResult.CreateFailedResult<short>("串口未打开");
                    }

                    // 正常应答: 站号 03 字节数 数据 CRC；异常应答: 站号 83 异常码 CRC
                    resp = SendAndReceive(req, b => b.Count < 3 ? 3 : (b[1] & 0x80) != 0 ? 5 : 5 + b[2]);
                }
                catch (Exception exp)
                {
                    return OperateResult.CreateFailedResult<short>("串口通讯失败: " + exp.Message);
                }

                if (resp == null)
                {
                    return OperateResult.CreateFailedResult<short>("接收超时");
                }

                ushort crc = Crc16(resp, resp.Length - 2);

                if (resp[resp.Length - 2] != (byte)crc || resp[resp.Length - 1] != (byte)(crc >> 8))
                {
                    return OperateResult.CreateFailedResult<short>("CRC校验失败");
                }

                if (resp[0] != Station || (resp[1] & 0x7F) != 0x03)
                {
                    return OperateResult.CreateFailedResult<short>("应答与请求不符");
                }

                if ((resp[1] & 0x80) != 0)
                {
                    return OperateResult.CreateFailedResult<short>("从站返回异常码 " + resp[2]);
                }

                if (resp[2] != 2)
                {
                    return OperateResult.CreateFailedResult<short>("应答数据长度错误");
                }

                return OperateResult.CreateSuccessResult((short)(resp[3] << 8 | resp[4]));
            }
        }

        private static byte[] AddCrc(byte[] frame)
        {
            byte[] buf = new byte[frame.Length + 2];
            frame.CopyTo(buf, 0);
            ushort crc = Crc16(frame, frame.Length);
            buf[frame.Length] = (byte)crc;
            buf[frame.Length + 1] = (byte)(crc >> 8);
            return buf;
        }

        /// <summary>
        /// CRC-16/MODBUS: 初值 FFFF, 多项式 A001(反序), 低字节在前
        /// </summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;

            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];

                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }
    }
}
