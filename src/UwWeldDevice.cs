/*
 * Drives a welding unit over a serial port at 19200 baud, even parity. GetControl sends one fixed
 * command frame and reads a 3-byte reply. FetchResult sends another frame, waits for a 73-byte
 * reply and keeps five characters of it as Power. Both log the exchange with JPLog and report
 * failure by returning false, while Open throws if the port cannot be opened. ComPort must be set
 * before Open.
 */
using RENNETEC;
using System;
using System.IO.Ports;

namespace DataCollection
{
    /// <summary>
    /// 联赢激光日焊接设备
    /// </summary>
    public class UwWeldDevice : Device
    {
        #region 构造函数

        public UwWeldDevice()
        {
            mSerialPort.BaudRate = 19200;
            mSerialPort.Parity = Parity.Even;
            // This timeout holds until FetchResult replaces it with its own argument, which then
            // stays in force for later calls, GetControl included.
            mSerialPort.ReadTimeout = 1000; //设备不回复时GetControl不会一直等待

            Status = "未连接";
        }

        #endregion

        #region 公共函数

        public override void Close()
        {
            if (mSerialPort != null)
            {
                mSerialPort.Close();
                Status = "断开连接";
            }
        }

        /// <summary>
        /// Returns true once a full reply has arrived and been parsed; a timeout or any other
        /// exception is logged and gives false, leaving Power unchanged.
        /// </summary>
        public bool FetchResult(int timeout)
        {
            try
            {
                //接收一路结果
                JPLog.Instance.WriteInfo("激光焊接设备 => 01 ");
                mSerialPort.Write(WELD_POWER_CMD, 0, WELD_POWER_CMD.Length);

                mSerialPort.ReadTimeout = timeout;
                JPLog.Instance.WriteInfo("激光焊接设备 => 03 , timeout=" + timeout);
                // The reply length is fixed; ReadReply blocks until all 73 bytes arrive or a read
                // times out and throws.
                var buffer = new byte[73];

                int readLen = ReadReply(buffer);
                string replyStr = System.Text.Encoding.Default.GetString(buffer);

                JPLog.Instance.WriteInfo("RFNI => " + System.Text.Encoding.Default.GetString(WELD_POWER_CMD));
                JPLog.Instance.WriteInfo("RFNI <= readLen=" + readLen);
                JPLog.Instance.WriteInfo("RFNI <= " + replyStr);
                // Characters 9 to 13 of the decoded reply, stored without validation.
                mPower = replyStr.Substring(9, 5);
                
                JPLog.Instance.WriteInfo("激光焊接设备 => 05 ");
                // Drops any extra bytes so they are not read as the start of the next reply.
                mSerialPort.DiscardInBuffer();

                return true;
            }
            catch (Exception ex)
            {
                JPLog.Instance.WriteInfo("回复异常: " + ex.Message);
            }

            return false;
        }


        public bool GetControl()
        {
            try
            {
                //获取控制权
                mSerialPort.Write(RRPC_CMD, 0, RRPC_CMD.Length);
                var buffer = new byte[3];
                // The reply is only logged; its content is not checked, so any three bytes count
                // as success.
                ReadReply(buffer);
                JPLog.Instance.WriteInfo("RRPC => " + System.Text.Encoding.Default.GetString(RRPC_CMD));
                JPLog.Instance.WriteInfo("RRPC <= " + System.Text.Encoding.Default.GetString(buffer));

                return true;
            }
            catch (Exception ex)
            {
                JPLog.Instance.WriteInfo("激光焊接设备 => 获取控制权失败：" + ex.Message);
            }


            return false;
        }

        //应答可能分几次到达：读满buffer，超时抛出异常
        private int ReadReply(byte[] buffer)
        {
            // SerialPort.Read may return fewer bytes than asked, so it is called until the buffer
            // is full. Each call waits at most ReadTimeout and throws a TimeoutException if
            // nothing arrives. Example: a 73-byte reply arriving as 40 then 33 bytes takes two
            // calls.
            int readLen = 0;
            while (readLen < buffer.Length)
                readLen += mSerialPort.Read(buffer, readLen, buffer.Length - readLen);
            return readLen;
        }
        #endregion

        #region 属性

        public override void Open()
        {
            try
            {
                mSerialPort.Open();
                if (mSerialPort.IsOpen)
                {
                    Status = "已连接";
                }
                else
                {
                    Status = "未连接";
                }
            }
            catch (Exception ex)
            {
                Status = "连接失败";
                JPLog.Instance.WriteInfo("连接失败: " + ex.Message);
                // Rethrown with the port name added so the caller can see which port failed.
                throw new Exception("打开联赢激光器失败，" + ComPort + "是否被占用" + ex.Message);
            }
        }

        public string ComPort
        {
            get { return comPort; }
            set
            {
                comPort = value;
                // SerialPort rejects a name change while the port is open, so set this before
                // Open.
                mSerialPort.PortName = value;
            }
        }

        public string Power
        {
            get { return mPower; }
            set { mPower = value; }
        }

        public string PeakValue
        {
            get { return mPeakValue; }
            set { mPeakValue = value; }
        }

        public string Pulse
        {
            get { return mPulse; }
            set { mPulse = value; }
        }

        public string Frequency
        {
            get { return mFrequency; }
            set { mFrequency = value; }
        }

        #endregion

        #region 数据成员
        private string mPower;
        private string mPeakValue;
        private string mFrequency;
        private string mPulse;

        private byte[] RRPC_CMD = new byte[] { 0x02, 0x30, 0x31, 0x52, 0x52, 0x50, 0x43, 0x03, 0x11 };//获取权限XOR校验码17
        private byte[] WELD_POWER_CMD = new byte[] { 0x02, 0x30, 0x31, 0x52, 0x46, 0x4E, 0x49, 0x03, 0x11 };//获取参数 XOR校验码 17

        string comPort;
        SerialPort mSerialPort = new SerialPort();

        #endregion
    }
}
