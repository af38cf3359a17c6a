/*
 * Wraps a SerialPort for request-reply exchanges with serial devices. A constructor sets the name,
 * baud rate, read timeout and optionally the parity, and then Open must succeed. The send methods
 * write only while the port is open, and they first discard pending input so that the reads that
 * follow see only the new reply. Reads block until the requested bytes or a line arrive, and they
 * throw TimeoutException once ReadTimeout expires.
 */
using System;
using System.IO.Ports;

namespace RENNETEC
{
    public class JPSerialPort
    {
        SerialPort mSerialPort;

        public JPSerialPort(string portName, int baudRate, int timeOut)
        {
            mSerialPort = new SerialPort();
            mSerialPort.PortName = portName;
            mSerialPort.BaudRate = baudRate;
            mSerialPort.ReadTimeout = timeOut;
           
        }

        public JPSerialPort(string portName, int baudRate, int timeOut, Parity mParity)
        {
            mSerialPort = new SerialPort();
            mSerialPort.PortName = portName;
            mSerialPort.BaudRate = baudRate;
            mSerialPort.Parity = mParity;
            mSerialPort.ReadTimeout = timeOut;
            // With even or odd parity the frame is set to 8 data bits and one stop bit; other
            // parities keep the SerialPort defaults.
            if (mParity == Parity.Even || mParity == Parity.Odd)
            {
                mSerialPort.StopBits = StopBits.One;
                mSerialPort.DataBits = 8;
            }

        }

        public static bool CheckPortname(string portname)
        {
            // Only checks that the name contains COM. The test is case-sensitive, so COM3 passes
            // and com3 fails.
            if (!portname.Contains("COM"))
            {
                return false;
            }
            return true;
        }

        public void Close()
        {
            if (mSerialPort.IsOpen)
            {
                mSerialPort.Close();
            }
        }

        public SerialPort SerialPortObj
        {
            get => mSerialPort;
            set => mSerialPort = value;
        }

        public void DataReceivedEvent(SerialDataReceivedEventHandler dataReceivedEvent)
        {
            mSerialPort.DataReceived += dataReceivedEvent;
        }



        /// <summary>
        /// The finalizer closes the port if it is still open.
        /// </summary>
        ~JPSerialPort()
        {
            Close();
        }

        public bool Open()
        {
            try
            {
                mSerialPort.Open();
            }
            catch(Exception e)
            {
                throw new Exception("无法打开串口",e);
            }
            return true;
        }

        public byte[] Read()
        {
            byte[] resultBuf = new byte[1];
            mSerialPort.Read(resultBuf, 0, 1);
            return resultBuf;
        }


        public byte[] Read(int readLen)
        {
            byte[] resultBuf = new byte[readLen];
            //应答可能分几次到达：读满readLen个字节，超时抛出TimeoutException
            for (int count = 0; count < readLen; )
                count += mSerialPort.Read(resultBuf, count, readLen - count);
            return resultBuf;
        }

        public int ReadByte()
        {
            return  mSerialPort.ReadByte();
        }
    
        public int ReadBytes(ref byte[] readBuf, int timeOut)
        {
            int realyReadCount = 0;
            mSerialPort.ReadTimeout = timeOut;
            // Every position gets filled, because ReadByte blocks until a byte arrives or the
            // timeout expires. The returned count leaves out bytes equal to 0xFF, so the reply 01
            // FF 02 counts 2. The timeout set here also stays in force for later reads.
            for (int i = 0; i < readBuf.Length; i++)
            {
                readBuf[i] = (byte)mSerialPort.ReadByte();

                if (readBuf[i] != 0XFF)
                {
                    realyReadCount++;
                }
            }

            return realyReadCount;
        }

        public string ReadLine()
        {
            // ReadLine stops at SerialPort.NewLine; removing CR and LF afterwards also strips a CR
            // left before it.
            return mSerialPort.ReadLine().Replace("\r", "").Replace("\n", "");
        }

        public void Send(string data)
        {
            if (mSerialPort.IsOpen)
            {
                mSerialPort.DiscardInBuffer();
                mSerialPort.Write(data);

            }
        }

        public  void SendBytes(byte[] sendBytes)
        {
            if (mSerialPort.IsOpen)
            {
                mSerialPort.DiscardInBuffer();
                mSerialPort.Write(sendBytes, 0, sendBytes.Length);
            }
        }

        public string SendRequest(string data)
        {
            if (mSerialPort.IsOpen)
            {
                mSerialPort.DiscardInBuffer();
                mSerialPort.Write(data);
                return mSerialPort.ReadLine().Replace("\r", "").Replace("\n", "");

            }
            // With the port closed nothing is sent, and an empty string comes back, the same as
            // for an empty reply line.
            return "";
        }

        public int SendRequest(byte[] data, ref byte[] replyBuf)
        {
            int realyReadCount = 0;
            if (mSerialPort.IsOpen)
            {

                mSerialPort.DiscardInBuffer();
                mSerialPort.Write(data, 0, data.Length);
                // The length of replyBuf sets how many bytes are awaited, and as in ReadBytes the
                // count leaves out 0xFF bytes. A closed port returns 0 and leaves replyBuf
                // unchanged.
                for (int i = 0; i < replyBuf.Length; i++)
                {
                    replyBuf[i] = (byte)mSerialPort.ReadByte();

                    if (replyBuf[i] != 0xff)
                    {
                        realyReadCount++;
                    }
                }

            }
            return realyReadCount;
        }
    }

}
