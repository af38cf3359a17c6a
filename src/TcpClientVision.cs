/*
 * Device wrapper around the TcpClient stream device. The constructor gives the connection a
 * terminator processor that splits on "\n". Open copies Name, Ip and Port into the connection and
 * connects, and WriteMsg sends text in the system default encoding. Received data reaches callers
 * through DataReceived.
 */
using System;

namespace DataCollection
{
    public class TcpClientVision : Device
    {
        #region 构造函数

        public TcpClientVision()
        {
            mConn.DataProcessor = StreamDP;
            // The processor copies the pattern, so it must be set here before any data arrives.
            StreamDP.Pattern = System.Text.Encoding.Default.GetBytes("\n");
        }

        #endregion

        #region 公共函数

        public override void Close()
        {
            IsWorking = false;
            if (mConn != null)
            {
                mConn.Close();
                Status = "断开连接";
            }
        }

        public override void Open()
        {
            Status = "未连接";
            // Marked working before connecting and reset if the connection fails.
            IsWorking = true;

            try
            {
                mConn.Name = Name;
                mConn.ServerIp = ip;
                mConn.ServerPort = port;
                mConn.Open();
                Status = "已连接";
            }
            catch (Exception ex)
            {
                // Failures are not rethrown: the error goes to WorkingStep if one is set, and
                // Status stays "未连接".
                IsWorking = false;
                if (WorkingStep != null) WorkingStep.EmitErrorMsg(Name + "打开过程遇到错误: " + ex.Message);
            }
        }

        public void WriteMsg(string msg)
        {
            // Sent as-is, with no "\n" appended.
            mConn.Write(System.Text.Encoding.Default.GetBytes(msg));
        }

        #endregion

        #region 属性

        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public TerminatorSymbolDataProcessor StreamDP
        {
            get { return streamDP; }
            set { streamDP = value; }
        }

        public StreamDevice.DataReceviedHandler DataReceived
        {
            get { return mConn.DataRecevied; }
            // The setter adds a subscriber instead of replacing, so each assignment adds one more
            // handler.
            set { mConn.DataRecevied += value; }
        }

        #endregion

        #region 数据成员

        private string ip;
        private int port;
        private int timeout = 1000;
        private TerminatorSymbolDataProcessor streamDP = new TerminatorSymbolDataProcessor();
        private TcpClient mConn = new TcpClient();

        #endregion
    }
}
