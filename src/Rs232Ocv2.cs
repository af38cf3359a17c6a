/*
 * Drives a resistance-and-voltage meter over a serial link as a Device. Open creates the port from
 * ComPort and sends five setup commands. FetchResult then sends ":read?", splits the
 * comma-separated reply and stores the two parsed values that Resitance and Voltage expose, and
 * Close shuts the port. In debug mode no port is touched: Open and Close only set Status (and Open
 * also sets IsWorking), and FetchResult returns fixed values. The port field is filled only by a
 * non-debug Open, so Close and FetchResult outside debug mode need that Open to have run first.
 */
using RENNETEC;
using System;
using System.Text;


namespace DataCollection
{
    public class Rs232Ocv2:Device
    {
        private JPSerialPort? serialPort;
        private string? comPort;
        /// <summary>
        /// These hold the last values read. A failed fetch returns false without resetting them,
        /// and it can leave the first value updated while the second is not.
        /// </summary>
        private float mResitance;
        private float mVoltage;

        public Rs232Ocv2()
        {
            Status = "未连接";
        }

        public override void Close()
        {
            IsWorking = false;
            if (IsDebugMode)
            {
                Status = "断开连接";
            }
            else
            {
                serialPort!.Close();
                Status = "断开连接";
            }
        }
        /// <summary>
        /// Returns the magnitude of the number: it trims the text and drops a leading minus, so " -
        /// 0.25 " gives 0.25. Null or empty input gives 0. Parsing uses Convert.ToSingle with the
        /// current culture, and a parse failure is logged and rethrown for FetchResult to turn into
        /// false.
        /// </summary>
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
                JPLog.Instance.WriteInfo("OCV错误: " + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 逗点分开的2个数值 第一个是电阻 第二个是电压
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool FetchResult(int timeout)
        {
            if (IsDebugMode)
            {
                // Debug mode reports success with constant values, so a caller can't tell a debug
                // reading from a real one by the return value.
                mResitance =  100;
                mVoltage =  3.3f;
                return true;
            }
            // SendRequest returns the meter's reply as text. A null or empty reply is the only
            // case rejected before parsing.
            string result = serialPort!.SendRequest(":read?\r\n");
            JPLog.Instance.WriteInfo("OCV得到数据: " + result);
            if (result == null || result.Length == 0)
            {
                JPLog.Instance.WriteInfo("OCV错误:数据为空 ");
                return false;
            }
            // Spaces are removed before splitting so that each field reaches ConvertToSingle
            // without padding; for example "0.3115, 3.21" splits into "0.3115" and "3.21".
            result = result.Replace(" ", "");//神奇的空格
            var seperator = new char[] { ',' };
            //,,311.5e-3,,3.21e+0
            string[] strs = result.Split(seperator);//分割数值
            if (strs.Length >= 1)
            {
                try
                {
                    // The first field is taken as resistance and the second as voltage. A
                    // conversion exception from either is logged and turned into a false result.
                    mResitance = ConvertToSingle(strs[0]);
                    mVoltage = ConvertToSingle(strs[1]);
                }
                catch (Exception ex)
                {
                    JPLog.Instance.WriteInfo("OCV错误: " + ex.Message);
                    return false;
                }
            }
            return true;
        }
        //设置读写参数
        public override void Open()
        {
            if (IsDebugMode)
            {
                Status = "已连接";
                IsWorking = true;
            }
            else
            {
                try
                {
                    serialPort = new JPSerialPort(comPort!, 9600, 500);
                    // The setup commands below are sent once, in this order, right after opening.
                    // FetchResult sends only ":read?", so all meter configuration lives here.
                    serialPort.Open();
                    //设置功能模式
                    serialPort.SendBytes(Encoding.Default.GetBytes(":func rv\r\n"));//欧姆表
                    serialPort.SendBytes(Encoding.Default.GetBytes(":res:rang 300e-3\r\n"));//测试量程
                    serialPort.SendBytes(Encoding.Default.GetBytes(":samp:rate slow\r\n"));
                    serialPort.SendBytes(Encoding.Default.GetBytes(":trig:sour imm\r\n"));
                    serialPort.SendBytes(Encoding.Default.GetBytes(":init:cont off\r\n"));
                    IsWorking = true;
                    Status = "已连接";
                }
                catch (Exception ex)
                {
                    // Failures are not rethrown. The partly opened port is closed, Status and
                    // IsWorking show the failure, and the message goes to the owning step's error
                    // event when WorkingStep is set. TcsStep.StartWorking therefore sees a normal
                    // return and still raises its status-changed event for this device.
                    serialPort?.Close();
                    Status = "连接失败";
                    IsWorking = false;
                    if (WorkingStep != null)
                    {
                        WorkingStep.EmitErrorMsg(Name + "遇到错误" + ex.Message);
                    }
                }
            }
        }

        public string? ComPort { get => comPort; set => comPort = value; }
        public float Resitance { get => mResitance; set => mResitance = value; }
        public float Voltage { get => mVoltage; set => mVoltage = value; }
    }
}
