/*
 * Reads gross and net weight from a scale over Modbus RTU on a serial port. ComPort must be set
 * first, because its setter configures the port. Open and Close then update Status, and
 * FetchResult polls four 16-bit registers and combines them into two 32-bit weights stored in
 * GrossWeight and NetWeight.
 */
using RENNETEC;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.ModBus;
using HslCommunication.Serial;
using System;

namespace DataCollection
{
    public class ModbusRtuWeightDevice : Device
    {
        private string comPort;
        private ModbusRtu mDevice = new ModbusRtu();
        private int mGrossWeight;
        private int mNetWeight;

        public ModbusRtuWeightDevice()
        {
            Status = "未连接";
        }

        public override void Close()
        {
            mDevice.Close();
            Status = "断开连接";
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable input, logging the parse error. A leading minus
        /// is stripped, so "-12.5" yields 12.5.
        /// </summary>
        private float ConvertToSingle(string str)
        {
            if (str == null || str.Length == 0)
                return 0;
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
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("数据检测错误: " + exception.Message);
            }
            return 0;
        }

        /// <summary>
        /// Net registers are read only after both gross reads succeed. On any failure it logs the
        /// messages, returns false and leaves the previous weights unchanged.
        /// </summary>
        public bool FetchResult(int timeout)
        {
            OperateResult<short> grossHigh = mDevice.ReadInt16("080");
            OperateResult<short> grossLow = mDevice.ReadInt16("081");
            if (grossHigh.IsSuccess && grossLow.IsSuccess)
            {
                OperateResult<short> netHigh = mDevice.ReadInt16("082");
                OperateResult<short> netLow = mDevice.ReadInt16("083");
                if (netHigh.IsSuccess && netLow.IsSuccess)
                {
                    // The high word is shifted up 16 bits and the low word is masked to stop sign
                    // extension. For example, high 1 and low -1 (0xFFFF) give 65536 + 65535 =
                    // 131071; without the mask the result would be -1.
                    GrossWeight = (grossHigh.Content << 16) | (grossLow.Content & 0xFFFF);
                    NetWeight = (netHigh.Content << 16) | (netLow.Content & 0xFFFF);
                    return true;
                }
                JPLog.Instance.WriteInfo("重量数据检测错误: " + netHigh.Message + "," + netLow.Message);
            }
            else
            {
                JPLog.Instance.WriteInfo("重量数据检测错误: " + grossHigh.Message + "," + grossLow.Message);
            }
            return false;
        }

        public override void Open()
        {
            try
            {
                mDevice.Open();
                Status = "已连接";
            }
            catch (Exception exception)
            {
                JPLog.Instance.WriteInfo("称重仪-连接失败：" + exception.Message);
                // The exception is not rethrown, so callers learn of a failed open only through
                // Status.
                Status = "连接失败";
            }
        }

        public int GrossWeight { get => mGrossWeight; set => mGrossWeight = value; }
        public int NetWeight { get => mNetWeight; set => mNetWeight = value; }
        public string ComPort
        {
            get => comPort;
            set
            {
                comPort = value;
                // The port is configured whenever the value is set, so a later Open uses it.
                mDevice.SerialPortInni(ComPort);
            }
        }
    }


}
