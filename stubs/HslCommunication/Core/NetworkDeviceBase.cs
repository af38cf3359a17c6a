// Stands in for the unavailable HslCommunication package: the TCP client base shared by OmronFinsNet and MelsecMcNet.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HslCommunication.Core
{
    /// <summary>
    /// 以太网PLC客户端的基类：连接、请求应答、按字节序换算各种数据类型
    /// </summary>
    public abstract class NetworkDeviceBase
    {
        private Socket mSocket;
        private bool mIsPersistent;
        private readonly object mLock = new object();

        public string IpAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; }
        public int ConnectTimeOut { get; set; } = 10000;
        public int ReceiveTimeOut { get; set; } = 5000;

        /// <summary>
        /// 字内两个字节是否高位在前
        /// </summary>
        protected abstract bool IsBigEndianWord { get; }

        /// <summary>
        /// 连接建立后的握手，失败时抛出异常
        /// </summary>
        protected virtual void InitializationOnConnect()
        {
        }

        /// <summary>
        /// 从连接中读取一个完整的应答报文
        /// </summary>
        protected abstract byte[] ReceiveResponse();

        public abstract OperateResult<byte[]> Read(string address, ushort length);
        public abstract OperateResult Write(string address, byte[] value);
        public abstract OperateResult<bool> ReadBool(string address);
        public abstract OperateResult Write(string address, bool value);

        public void SetPersistentConnection()
        {
            mIsPersistent = true;
        }

        public OperateResult ConnectServer()
        {
            lock (mLock)
            {
                CloseSocket();
                return Connect();
            }
        }

        /// <summary>
        /// 断开长连接；之后的读写每次临时连接，用完即断
        /// </summary>
        public OperateResult ConnectClose()
        {
            lock (mLock)
            {
                mIsPersistent = false;
                CloseSocket();
            }

            return OperateResult.CreateSuccessResult();
        }

        private OperateResult Connect()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                IAsyncResult ar = socket.BeginConnect(IPAddress.Parse(IpAddress), Port, null, null);

                if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeOut))
                {
                    socket.Close();
                    return new OperateResult("连接 " + IpAddress + ":" + Port + " 超时(" + ConnectTimeOut + "ms)");
                }

                socket.EndConnect(ar);
                socket.NoDelay = true;
                socket.ReceiveTimeout = ReceiveTimeOut;
                socket.SendTimeout = ReceiveTimeOut;
                mSocket = socket;
                InitializationOnConnect();

                return OperateResult.CreateSuccessResult();
            }
            catch (Exception exp)
            {
                socket.Close();
                mSocket = null;
                return new OperateResult("连接 " + IpAddress + ":" + Port + " 失败: " + exp.Message);
            }
        }

        private void CloseSocket()
        {
            if (mSocket != null)
            {
                mSocket.Close();
                mSocket = null;
            }
        }

        /// <summary>
        /// 发送请求并读取应答，在已建立的连接上(握手时用)
        /// </summary>
        protected byte[] SendAndReceive(byte[] request)
        {
            mSocket.Send(request);
            return ReceiveResponse();
        }

        /// <summary>
        /// 发送请求并读取应答，没有连接时先连接；通讯错误时断开，下次重连
        /// </summary>
        protected OperateResult<byte[]> Exchange(byte[] request)
        {
            lock (mLock)
            {
                if (mSocket == null)
                {
                    OperateResult conn = Connect();

                    if (!conn.IsSuccess)
                    {
                        return OperateResult.CreateFailedResult<byte[]>(conn.Message);
                    }
                }

                try
                {
                    byte[] response = SendAndReceive(request);

                    if (!mIsPersistent)
                    {
                        CloseSocket();
                    }

                    return OperateResult.CreateSuccessResult(response);
                }
                catch (Exception exp)
                {
                    CloseSocket();
                    return OperateResult.CreateFailedResult<byte[]>("通讯失败: " + exp.Message);
                }
            }
        }

        protected byte[] ReceiveExact(int count)
        {
            byte[] buf = new byte[count];
            int got = 0;

            while (got < count)
            {
                int n = mSocket.Receive(buf, got, count - got, SocketFlags.None);

                if (n <= 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                got += n;
            }

            return buf;
        }

        #region 数据类型换算

        protected byte[] WordToBytes(ushort v)
        {
            return IsBigEndianWord ? new byte[] { (byte)(v >> 8), (byte)v } : new byte[] { (byte)v, (byte)(v >> 8) };
        }

        protected ushort BytesToWord(byte[] buf, int index)
        {
            return IsBigEndianWord ? (ushort)(buf[index] << 8 | buf[index + 1]) : (ushort)(buf[index + 1] << 8 | buf[index]);
        }

        // 32位数据占两个字，低位字在前
        private byte[] Int32ToBytes(int v)
        {
            byte[] buf = new byte[4];
            WordToBytes((ushort)v).CopyTo(buf, 0);
            WordToBytes((ushort)(v >> 16)).CopyTo(buf, 2);
            return buf;
        }

        private int BytesToInt32(byte[] buf)
        {
            return BytesToWord(buf, 0) | BytesToWord(buf, 2) << 16;
        }

        private static OperateResult<T> Convert<T>(OperateResult<byte[]> read, Func<byte[], T> conv)
        {
            return read.IsSuccess ? OperateResult.CreateSuccessResult(conv(read.Content)) : OperateResult.CreateFailedResult<T>(read.Message);
        }

        public OperateResult<short> ReadInt16(string address)
        {
            return Convert(Read(address, 1), b => (short)BytesToWord(b, 0));
        }

        public OperateResult<int> ReadInt32(string address)
        {
            return Convert(Read(address, 2), BytesToInt32);
        }

        public OperateResult<float> ReadFloat(string address)
        {
            return Convert(Read(address, 2), b => BitConverter.ToSingle(BitConverter.GetBytes(BytesToInt32(b)), 0));
        }

        public OperateResult<string> ReadString(string address, ushort length)
        {
            return Convert(Read(address, length), b => Encoding.ASCII.GetString(b).TrimEnd('\0'));
        }

        public OperateResult Write(string address, short value)
        {
            return Write(address, WordToBytes((ushort)value));
        }

        public OperateResult Write(string address, int value)
        {
            return Write(address, Int32ToBytes(value));
        }

        public OperateResult Write(string address, float value)
        {
            return Write(address, Int32ToBytes(BitConverter.ToInt32(BitConverter.GetBytes(value), 0)));
        }

        public OperateResult Write(string address, string value)
        {
            byte[] text = Encoding.ASCII.GetBytes(value ?? "");
            byte[] buf = new byte[(text.Length + 1) / 2 * 2];
            text.CopyTo(buf, 0);
            return Write(address, buf);
        }

        #endregion
    }
}
