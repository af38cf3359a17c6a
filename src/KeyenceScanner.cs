/*
 * Reads barcodes from a scanner over TCP. The constructor makes the connection split incoming data
 * at each carriage return and hand every reply to DataRecevied. GetScannerCode writes "LON", then
 * polls until the handler stores a code or the timeout passes. The handler also writes "LOFF" when
 * mSendLOFF is set, and GetScannerCodeWithoutLOFF clears that flag. mCode and mWaitForCode are
 * shared between the handler and the polling loops. In debug mode no connection is used: Open and
 * Close only set status, and codes are made from the current time and a random number.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace DataCollection
{
    public class KeyenceScanner : Device
    {
        string ip = "192.168.250.164";
        int port = 9004;

        int timeout = 1000;
        public int tUsedTime = 0;

        private string mCode = "";
        private bool mWaitForCode = false;
        /// <summary>
        /// Chosen per request by the two fetch methods, and read by the handler on every reply to
        /// decide whether to send "LOFF".
        /// </summary>
        private bool mSendLOFF = true;
        public KeyenceScanner()
        {
            mConn.DataProcessor = mStreamDP;
            mStreamDP.Pattern = System.Text.Encoding.Default.GetBytes("\r");
            mConn.DataRecevied += new StreamDevice.DataReceviedHandler(this.DataRecevied);
            Status = "未连接";
        }
        public override void Close()
        {
            if (IsDebugMode)
            {
                Status = "断开连接";
                return;
            }
            mConn.Close();
            Status = "断开连接";
        }
        private TerminatorSymbolDataProcessor mStreamDP = new TerminatorSymbolDataProcessor();
        private TcpClient mConn = new TcpClient();

        private void DataRecevied(StreamDevice obj, DataReceviedEventArgs args)
        {
            string rvData = System.Text.Encoding.Default.GetString(args.Data);
            RENNETEC.JPLog.Instance.WriteInfo("DataRecevied => " + rvData);
            // Any reply that contains a comma is never taken as a code. Only one whose first field
            // is "ER" ends the wait early, with an empty code. Other comma replies are ignored,
            // and the caller waits out its timeout.
            string[] fields = rvData.Split(new char[] { ',' });
            if (fields.Length > 1)
            {
                if (fields[0] == "ER")
                {
                    //ERROR
                    mCode = "";
                    mWaitForCode = false;
                    if (mSendLOFF)
                        mConn.Write(System.Text.Encoding.Default.GetBytes("LOFF\r\n"));
                }
                return;
            }
            // A reply without a comma is stored whole as the code.
            mCode = rvData;
            mWaitForCode = false;
            if (mSendLOFF)
                mConn.Write(System.Text.Encoding.Default.GetBytes("LOFF\r\n"));
        }


        /// <summary>
        /// Polls in 50 ms steps. A timeout of 1000 gives at most 20 iterations, and a timeout of 0
        /// or less returns at once.
        /// </summary>
        void WaitForCode(int timeout)
        {
            tUsedTime = 0;
            while (mWaitForCode && tUsedTime < timeout)
            {
                System.Threading.Thread.Sleep(50);
                tUsedTime += 50;
            }
        }
        public async Task<string> GetScannerCode(int timeout)
        {
            if (IsDebugMode)
            {
                await Task.Run(() =>
                {
                    Random ran = new Random();
                    System.Threading.Thread.Sleep(200);
                    // The code is made from the time to the minute, with the hour in 12-hour form,
                    // plus a random number from 0 to 9999.
                    mCode = "TC_" + DateTime.Now.ToString("yyyyMMddhhmm-") + ran.Next(10000).ToString();
                });
                return mCode;
            }
            // The flags are set before "LON" is written, so the reply handler sees this request's
            // settings.
            mSendLOFF = true;
            mWaitForCode = true;
            mCode = "";
            mConn.Write(System.Text.Encoding.Default.GetBytes("LON\r\n"));
            await Task.Run(() => WaitForCode(timeout));
            // Returns an empty string on timeout or on an "ER" reply.
            return mCode;
        }

        /// <summary>
        /// Same loop as WaitForCode.
        /// </summary>
        void WaitForCodeWithoutLOFF(int timeout)
        {
            tUsedTime = 0;
            while (mWaitForCode && tUsedTime < timeout)
            {
                System.Threading.Thread.Sleep(50);
                tUsedTime += 50;
            }
        }
        public async Task<string> GetScannerCodeWithoutLOFF(int timeout)
        {
            if (IsDebugMode)
            {
                await Task.Run(() =>
                {
                    Random ran = new Random();
                    System.Threading.Thread.Sleep(200);
                    mCode = "TC_" + DateTime.Now.ToString("yyyyMMddhhmm-") + ran.Next(10000).ToString();
                });
                return mCode;
            }
            mSendLOFF = false;
            mWaitForCode = true;
            mCode = "";
            mConn.Write(System.Text.Encoding.Default.GetBytes("LON\r\n"));
            await Task.Run(() => WaitForCodeWithoutLOFF(timeout));
            return mCode;
        }
        public override void Open()
        {
            if (IsDebugMode)
            {
                Status = "已连接";
                IsWorking = true;
                return;
            }

            // Status stays not-connected if Open fails. The error then goes to WorkingStep when
            // one is set, instead of being thrown.
            Status = "未连接";
            // The endpoint is copied only here, so changing Ip or Port takes effect on the next
            // Open.
            mConn.ServerIp = ip;
            mConn.ServerPort = port;
            try
            {
                mConn.Open();
                IsWorking = true;
                Status = "已连接";
            }
            catch (Exception x)
            {
                IsWorking = false;
                if (WorkingStep != null)
                    WorkingStep.EmitErrorMsg(x.Message);
            }
        }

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
    }
}
