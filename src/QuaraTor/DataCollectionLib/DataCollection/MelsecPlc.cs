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
        public override void _Open()
        {
            mIsConnected = false;
            plc.IpAddress = Ip;
            plc.Port = (int)Port;
            plc.ConnectTimeOut = 500;
            plc.SetPersistentConnection();
            OperateResult connect = plc.ConnectServer();
            if (!connect.IsSuccess)
                throw new Exception("连接失败: " + connect.Message);
            mIsConnected = true;
            Status = "已连接";
        }
        protected override bool _ReadBool(string address)
        {
            return plc.ReadBool(address).Content;
        }
        protected override byte _ReadByte(string address)
        {
            return plc.Read(address, 1).Content[0];
        }
        protected override int _ReadInt32(string address)
        {
            return plc.ReadInt32(address).Content;
        }
        protected override short _ReadShort(string address)
        {
            return plc.ReadInt16(address).Content;
        }
        protected override float _ReadSingle32(string address)
        {
            return plc.ReadFloat(address).Content;
        }
        protected override string _ReadString(string address, ushort length)
        {
            return plc.ReadString(address, length).Content;
        }
        protected override void _WriteBool(string address, bool b)
        {
            plc.Write(address, b);
        }
        protected override void _WriteByte(string address, byte b)
        {
            plc.Write(address, (short)b);
        }
        protected override void _WriteInt32(string address, int b)
        {
            plc.Write(address, b);
        }
        protected override void _WriteShort(string address, short v)
        {
            plc.Write(address, v);
        }
        protected override void _WriteSingle32(string address, float f)
        {
            plc.Write(address, f);
        }
        protected override void _WriteString(string address, string content)
        {
            plc.Write(address, content);
        }
    }
}
