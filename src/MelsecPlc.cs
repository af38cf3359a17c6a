/*
 * Gives PLCDevice access to a Mitsubishi PLC through HslCommunication's MelsecMcNet client. _Open
 * connects with a persistent connection and a 500 ms connect timeout, and throws on failure.
 * _Close disconnects. Each typed read or write override calls the matching library method and
 * passes the OperateResult, together with the address, to CheckResult.
 */
using HslCommunication.Profinet.Melsec;
using HslCommunication;
using System;

namespace DataCollection
{
    public class MelsecPlc : PLCDevice
    {
        private MelsecMcNet plc = new MelsecMcNet();
        public override void _Close()
        {
            plc.ConnectClose();
            Status = "断开连接";
            mIsConnected = false;
        }
        /// <summary>
        /// mIsConnected is cleared first, so a failed connection leaves it false while the
        /// exception propagates.
        /// </summary>
        public override void _Open()
        {
            mIsConnected = false;
            plc.IpAddress = Ip;
            plc.Port = Port;
            // This 500 ms connect timeout is fixed and does not come from any setting.
            plc.ConnectTimeOut = 500;
            // Keeps one socket open for later reads and writes instead of connecting for each
            // call.
            plc.SetPersistentConnection();
            OperateResult connect = plc.ConnectServer();
            if (!connect.IsSuccess)
                throw new Exception("连接失败: " + connect.Message);
            mIsConnected = true;
            Status = "已连接";
        }
        protected override bool _ReadBool(string address)
        {
            return CheckResult(address, plc.ReadBool(address));
        }
        protected override byte _ReadByte(string address)
        {
            // Reads one unit at the address and returns the first byte of the result.
            return CheckResult(address, plc.Read(address, 1))[0];
        }
        protected override int _ReadInt32(string address)
        {
            return CheckResult(address, plc.ReadInt32(address));
        }
        protected override short _ReadShort(string address)
        {
            return CheckResult(address, plc.ReadInt16(address));
        }
        protected override float _ReadSingle32(string address)
        {
            return CheckResult(address, plc.ReadFloat(address));
        }
        protected override string _ReadString(string address, ushort length)
        {
            // length is passed to the library unchanged.
            return CheckResult(address, plc.ReadString(address, length));
        }
        protected override void _WriteBool(string address, bool b)
        {
            CheckResult(address, plc.Write(address, b));
        }
        protected override void _WriteByte(string address, byte b)
        {
            // The byte is widened to a short, so a whole word is written. For example, 200 is
            // stored as 200 in a 16-bit register.
            CheckResult(address, plc.Write(address, (short)b));
        }
        protected override void _WriteInt32(string address, int b)
        {
            CheckResult(address, plc.Write(address, b));
        }
        protected override void _WriteShort(string address, short v)
        {
            CheckResult(address, plc.Write(address, v));
        }
        protected override void _WriteSingle32(string address, float f)
        {
            CheckResult(address, plc.Write(address, f));
        }
        protected override void _WriteString(string address, string content)
        {
            CheckResult(address, plc.Write(address, content));
        }
    }
}
