/*
 * Reads one measured value from a serial-connected sensor. Open builds a SerialPort1 with 8 data
 * bits, no parity and one stop bit, splits incoming bytes at each carriage return, and routes
 * every complete reply to dataRecevied. FetchResultStr sends "M1" plus a carriage return, then
 * polls on a background task until dataRecevied clears mWaitForResult or timeoutMs runs out, and
 * returns the reply without its first three characters. FetchResult turns that text into a signed
 * float. Open must run before fetching, or FetchResultStr returns "Null".
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Ports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;

namespace DataCollection
{
    public class KeyenceLKG3000 : Device
    {
        private string portName = "COM5";
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        private short baudRate = 9600;
        public short BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        private int timeoutMs= 2000;
        public int TimeoutMs
        {
            get { return timeoutMs; }
            set { timeoutMs = value; }
        }

        private SerialPort1 mCom;
        public int tUsedTime = 0;
        public KeyenceLKG3000()
        {
        }
        public override void Close()
        {
            if(mCom != null)
            {
                mCom.Close();
            }
            mCom = null;
            Status = "断开连接";
        }

        private bool mWaitForResult = true;
        /// <summary>
        /// Polls in 50 ms steps. With the default 2000 ms the loop runs at most 40 times, and
        /// tUsedTime holds roughly how long the wait took.
        /// </summary>
        void WaitForResult()
        {
            tUsedTime = 0;
            while (mWaitForResult && tUsedTime < timeoutMs)
            {
                System.Threading.Thread.Sleep(50);
                tUsedTime += 50;
            }
        }

        public async Task<string> FetchResultStr()
        {
            try
            {
                if (mCom == null)
                    return "Null";
                // The flag and buffer are reset before the command is written, so a fast reply to
                // this request cannot be wiped out afterwards.
                mWaitForResult = true;
                mResultStr = "";
                mCom.Write(System.Text.Encoding.Default.GetBytes("M1" + '\r'));
                await Task.Run(new Action(WaitForResult));
                // Replies of three characters or fewer are returned whole. On timeout mResultStr
                // is still empty, so "" is returned.
                if (mResultStr.Length > 3)
                    mResultStr = mResultStr.Substring(3);
                return mResultStr;
            }
            catch (Exception x)
            {
                // Exceptions are not thrown to the caller. Their message is returned in place of
                // the reading.
                return x.Message;
            }
        }

        private string mResultStr = "";
        private void dataRecevied(StreamDevice obj, DataReceviedEventArgs args)
        {
            mResultStr = System.Text.Encoding.Default.GetString(args.Data) ;
            mWaitForResult = false;
        }

        public async Task<float> FetchResult()
        {
            string s = await FetchResultStr();
            if(s.Length>0)
            {
                float sign = 1F;
                if (s[0] == '-')
                    sign = -1F;
                //设备未打开或通讯出错时得到的是提示文字，不是数值
                float value;
                // The first character is always dropped before parsing. For example, "-12.5"
                // becomes "12.5", which gives -12.5 after the sign is applied.
                if (float.TryParse(s.Substring(1), out value))
                    return value * sign;
            }
            // Empty, timed-out or unparsable replies all give 0, so they look the same as a real
            // zero reading.
            return 0;
        }
        public override void Open()
        {
            try
            {
                if (mCom != null)
                {
                    mCom.Close();
                }
                // Any earlier port is closed and replaced, and the handler is attached to the new
                // instance only.
                mCom = new SerialPort1();
                mCom.PortName = portName;
                mCom.BaudRate = baudRate;
                // The same timeoutMs bounds both the port read timeout and the reply wait.
                mCom.ReadTimeOut = timeoutMs;
                mCom.Parity = Parity.None;
                mCom.StopBits = StopBits.One;
                mCom.DataBits = 8;
                TerminatorSymbolDataProcessor mdp = new TerminatorSymbolDataProcessor();
                mCom.DataProcessor = mdp;
                mdp.Pattern = System.Text.Encoding.Default.GetBytes("\r");
                mCom.DataRecevied += new StreamDevice.DataReceviedHandler(this.dataRecevied);
                mCom.Open();
                Status = "已连接";
            }
            catch (Exception x)
            {
                Status = "连接失败: " + x.Message;
            }
        }
    }
}
