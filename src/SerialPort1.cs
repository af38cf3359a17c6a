/*
 * Adapts System.IO.Ports.SerialPort to the StreamDevice contract. The port settings are forwarded
 * properties, to be set before Open. Incoming bytes arrive through the SerialPort DataReceived
 * event, which the constructor hooks, and are handed to StreamDevice.AddReadData for framing. When
 * the port is closed, Write does nothing and ReadLine returns an empty string.
 */
using System.IO.Ports;
using System.Text;

namespace DataCollection;

public class SerialPort1 : StreamDevice
{
    SerialPort mSerialPort;
    public SerialPort1(){
        mSerialPort = new SerialPort();
        mSerialPort.DataReceived += new SerialDataReceivedEventHandler(dataReceviedHandler);

    }
    public override void Close()
    {
        if (mSerialPort.IsOpen)
        {
            mSerialPort.Close();
        }
    }

    /// <summary>
    /// Runs on the thread SerialPort uses for its events, not the UI thread. It reads every byte
    /// buffered at that moment, and AddReadData throws there if no DataProcessor has been assigned.
    /// </summary>
    private void dataReceviedHandler(object sender, SerialDataReceivedEventArgs e)
    {
        int cnt = mSerialPort.BytesToRead;
        byte[] buf = new byte[cnt];
        mSerialPort.Read(buf, 0, cnt);
        string text=FromBytesToHexString(buf, 0, cnt);
        AddReadData(buf);
    }
    
    
    /// <summary>
    /// Formats each byte as two lowercase hex digits followed by a space: {0x0A, 0xFF} gives "0a ff
    /// ".
    /// </summary>
    private string FromBytesToHexString(byte[] buf, int offset, int length)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            string temp = System.Convert.ToString(buf[i + offset], 16);
            if (temp.Length == 1)
            {
                temp = "0" + temp;
            }
            sb.Append(temp + " ");
        }
        return sb.ToString();
    }

    public override void Open()
    {
        mSerialPort.Open();
    }

    /// <summary>
    /// Blocks until SerialPort.NewLine arrives or ReadTimeOut elapses, then throws TimeoutException
    /// on timeout. It reads from the same input buffer that the DataReceived handler drains.
    /// </summary>
    public string ReadLine()
    {
        string recvString = "";
        if (mSerialPort.IsOpen)
        {
            recvString = mSerialPort.ReadLine();
        }
        return recvString;
    }

    /// <summary>
    /// Bytes written while the port is closed are dropped without error.
    /// </summary>
    public override void Write(byte[] msg)
    {
        if (mSerialPort.IsOpen)
        {
            mSerialPort.Write(msg, 0, msg.Length);
        }
    }

    public override string Type
    {
        get
        {
            return "SerialPort";
        }
    }
    #region serialportProperties
    public string PortName
    {
        get
        {
            return mSerialPort.PortName;
        }
        set
        {
            mSerialPort.PortName = value;
        }
    }
    public int BaudRate
    {
        get
        {
            return mSerialPort.BaudRate;
        }
        set
        {
            mSerialPort.BaudRate = value;
        }
    }
    public int ReadTimeOut
    {
        get
        {
            return mSerialPort.ReadTimeout;
        }
        set
        {
            mSerialPort.ReadTimeout = value;
        }
    }
    public Parity Parity
    {
        get
        {
            return mSerialPort.Parity;
        }
        set
        {
            mSerialPort.Parity = value;
        }
    }
    public StopBits StopBits
    {
        get
        {
            return mSerialPort.StopBits;
        }
        set
        {
            mSerialPort.StopBits = value;
        }
    }
    public int DataBits
    {
        get
        {
            return mSerialPort.DataBits;
        }
        set
        {
            mSerialPort.DataBits = value;
        }
    }
    #endregion
}
