/*
 * Wraps a serial-port barcode scanner as a Device: Open builds a JPSerialPort from ComPort and
 * Baudrate, hands it the received-data delegate and sets Status, and failures are logged rather
 * than thrown.
 */
namespace DataCollection
{
    using RENNETEC;
    using System;
    using System.IO.Ports;

    public class HoneywellScanner : Device
    {
        private string comPort = "COM1";
        private int baudrate = 9600;
        private JPSerialPort mComm;
        private event SerialDataReceivedEventHandler handler;
        /// <summary>
        /// Assigning adds a subscriber rather than replacing one; subscribe before Open, which
        /// passes on the delegate value current at that moment.
        /// </summary>
        public SerialDataReceivedEventHandler DataRecevied
        {
            get { return handler; }
            set { handler += value; }
        }

        public string ComPort { get => comPort; set => comPort = value; }
        public int Baudrate { get => baudrate; set => baudrate = value; }

        public override void Close()
        {
            if (mComm != null)
            {
                mComm.Close();
                this.Status = "断开连接";
            }
        }

        public override void Open()
        {
            try
            {
                mComm = new JPSerialPort(comPort, baudrate, 1000, Parity.None);

                mComm.DataReceivedEvent(handler);

                if(mComm.Open())
                {
                    Status = "已连接";
                }
            }
            catch (Exception exp)
            {
                Status = "连接失败 ";
                JPLog.Instance.WriteInfo("手握扫码抢连接失败: " + exp.Message);
            }
        }
    }
}
