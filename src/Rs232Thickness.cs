/*
 * Reads a thickness gauge over a serial port as a Device. Open creates the port from ComPort and
 * sends five setup commands. FetchResult sends "M0" and keeps the reply, with spaces removed, as
 * the Thickness string without parsing it, and Close shuts the port. There is no debug-mode
 * branch, so every call here uses the real port.
 */
using RENNETEC;
using System;
using System.Linq;
using System.Text;

namespace DataCollection;

public class Rs232Thickness : Device
{
    private JPSerialPort? serialPort;
    private string? comPort;
    private string? mThickness;

    public Rs232Thickness()
    {
        Status = "未连接";
    }

    /// <summary>
    /// Requires an earlier Open, since the port field is only filled there.
    /// </summary>
    public override void Close()
    {
        serialPort!.Close();
        Status = "断开连接";
    }
    private float ConvertToSingle(string str)
    {
        if (str == null || str.Length == 0)
        {
            return 0;
        }
        str = str.Trim();
        if (str[0] == '-')
        {
            str = str.Substring(1);
            str = str.Trim();
        }
        try
        {
            return Convert.ToSingle(str);
        }
        catch (Exception ex)
        {
            JPLog.Instance.WriteInfo("厚度检测错误: " + ex.Message);
            return 0;
        }
    }
    public bool FetchResult(int timeout)
    {
        // The reply is stored as text, so a caller must parse Thickness itself. A null or empty
        // reply returns false and leaves the previous value in place.
        string result = serialPort!.SendRequest("M0\r\n");
        JPLog.Instance.WriteInfo("得到厚度数据: " + result);
        if (result == null || result.Length == 0)
        {
            JPLog.Instance.WriteInfo("厚度检测错误:数据为空 ");
            return false;
        }
        result = result.Replace(" ", "");//神奇的空格
        mThickness = result;

        return true;
    }
    //设置读写参数
    public override void Open()
    {
        try
        {
            serialPort = new JPSerialPort(comPort!, 9600, 500);
            serialPort.Open();
            serialPort.SendBytes(Encoding.Default.GetBytes(":func fv\r\n"));
            serialPort.SendBytes(Encoding.Default.GetBytes(":res:rang 300e-3\r\n"));
            serialPort.SendBytes(Encoding.Default.GetBytes(":samp:rate fast\r\n"));
            serialPort.SendBytes(Encoding.Default.GetBytes(":trig:sour imm\r\n"));
            serialPort.SendBytes(Encoding.Default.GetBytes(":init:cont off\r\n"));
            
            Status = "已连接";
        }
        catch (Exception)
        {
            // Errors are swallowed: only Status changes, IsWorking is not touched, and no message
            // reaches the owning step.
            serialPort?.Close();
            Status = "连接失败"; 
        }
    }

    public string? ComPort { get => comPort; set => comPort = value; }
    public string? Thickness { get => mThickness; set => mThickness = value; }
}
