// Stands in for the unavailable HslCommunication package: the serial port base of its serial clients.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace HslCommunication.Serial
{
    /// <summary>
    /// 串口设备的基类
    /// </summary>
    public class SerialBase
    {
        protected SerialPort mSerialPort = new SerialPort();
        protected readonly object mLock = new object();

        public int ReceiveTimeout { get; set; } = 1000;

        public void SerialPortInni(string portName)
        {
            SerialPortInni(portName, 9600);
        }

        public void SerialPortInni(string portName, int baudRate)
        {
            mSerialPort.PortName = portName;
            mSerialPort.BaudRate = baudRate;
            mSerialPort.DataBits = 8;
            mSerialPort.Parity = Parity.None;
            mSerialPort.StopBits = StopBits.One;
        }

        /// <summary>
        /// 打开串口，打不开时抛出异常
        /// </summary>
        public void Open()
        {
            if (!mSerialPort.IsOpen)
            {
                mSerialPort.Open();
            }
        }

        public void Close()
        {
            if (mSerialPort.IsOpen)
            {
                mSerialPort.Close();
            }
        }

        public bool IsOpen()
        {
            return mSerialPort.IsOpen;
        }

        /// <summary>
        /// 发送请求，接收应答直到 frameLength(已收到的字节) 给出的长度收齐；超时返回 null
        /// </summary>
        protected byte[] SendAndReceive(byte[] request, Func<List<byte>, int> frameLength)
        {
            if (mSerialPort.BytesToRead > 0)
            {
                mSerialPort.ReadExisting();
            }

            mSerialPort.Write(request, 0, request.Length);

            List<byte> buf = new List<byte>();
            DateTime deadline = DateTime.Now.AddMilliseconds(ReceiveTimeout);

            while (buf.Count == 0 || buf.Count < frameLength(buf))
            {
                int n = mSerialPort.BytesToRead;

                if (n > 0)
                {
                    byte[] chunk = new byte[n];
                    n = mSerialPort.Read(chunk, 0, n);

                    for (int i = 0; i < n; i++)
                    {
                        buf.Add(chunk[i]);
                    }
                }
                else if (DateTime.Now > deadline)
                {
                    return null;
                }
                else
                {
                    Thread.Sleep(5);
                }
            }

            return buf.ToArray();
        }
    }
}
