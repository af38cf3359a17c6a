/*
 * Wraps a JPTcpClient to drive a tightening tool with fixed command byte arrays, and turns its
 * ASCII-digit replies into integers or a TighteningResult. Connect_TightenTool must run before any
 * other command, because it opens the socket and sends the start command. Each command method
 * writes a whole array and then reads a reply of fixed length. Send_TighteningCMD instead reads a
 * four-byte length prefix first. A System.Threading.Timer repeatedly raises tTimerEvent with the
 * client as its state, and Disconnect_TightenTool stops that timer before closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace RENNETEC
{
    /// <summary>
    /// 拧紧枪通信协议
    /// </summary>
    public class TightenGun_DESOUTTEN
    {
        /// <summary>
        /// Created in the constructor and shared by every command method and the heartbeat timer,
        /// so all traffic goes over one connection.
        /// </summary>
        private JPTcpClient mTightenClient;

        //初始化开始拧紧工具
        private byte[] CommunicationStart = new byte[] { 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x30, 0x31, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00 };

        //停止扭矩
        private byte[] CommunicationStop = new byte[] { 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x30, 0x33, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00 };
        /// <summary>
        /// The command arrays are sent as they stand; only SetTightenJobNum is changed at run time,
        /// in its last two bytes.
        /// </summary>
        private byte[] LastResultSubscribe = new byte[] { 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x36, 0x30, 0x30, 0x30, 0x31, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00 }; //订阅上传拧紧数据
        /// <summary>
        /// ResultAck and HeartBeat are public and nothing in this class sends them, so code holding
        /// the client (such as the heartbeat handler, which gets it as its state) can send them.
        /// </summary>
        public byte[] ResultAck = new byte[] { 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x36, 0x32, 0x30, 0x30, 0x31, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00 }; //拧紧结果确认消息
        /// <summary>
        /// Bytes 20 and 21 are overwritten by both job-number setters before sending, so the array
        /// keeps whatever job was last set.
        /// </summary>
        private byte[] SetTightenJobNum = new byte[] { 0x30, 0x30, 0x32, 0x32, 0x30, 0x30, 0x33, 0x38, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00, 0x00, 0x00 };
        private byte[] GetJobList = new byte[] { 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x33, 0x30, 0x30, 0x30, 0x31, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00 }; //获取JOB MODE
        /// <summary>
        /// Differs from SetJobOffReset only at index 20.
        /// </summary>
        private byte[] SetJobOff = new byte[] { 0x30, 0x30, 0x32, 0x31, 0x30, 0x31, 0x33, 0x30, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x30, 0x00 };
        private byte[] SetJobOffReset = new byte[] { 0x30, 0x30, 0x32, 0x31, 0x30, 0x31, 0x33, 0x30, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x31, 0x00 };
        public byte[] HeartBeat = new byte[] { 0x30, 0x30, 0x32, 0x30, 0x39, 0x39, 0x39, 0x39, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00 };//心跳
        /// <summary>
        /// Set to true by Connect_TightenTool only after the start command is sent, and set back to
        /// false if opening, sending or reading fails.
        /// </summary>
        public bool ConnectStatus = false;

        /// <summary>
        /// 心跳定时器
        /// </summary>
        private System.Threading.Timer mHeartBeatTimer;
        /// <summary>
        /// Only reset to 0 in HeartBeatInit; nothing in this class increments it.
        /// </summary>
        public int heartBeatCounter;

        /// <summary>
        /// 心跳超时报警事件
        /// </summary>
        public TimerEvent tTimerEvent;
        /// <summary>
        /// Only builds the client; no connection is made until Connect_TightenTool.
        /// </summary>
        public TightenGun_DESOUTTEN(string ipAddress, int port)
        {
            mTightenClient = new JPTcpClient(ipAddress, port);
        }

        /// <summary>
        /// 解析拧紧结果
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TighteningResult AnalysicTightenValue(byte[] data)
        {
            try
            {
                // Any reply whose first four bytes differ from this header yields null instead of
                // a result. Data shorter than 215 bytes throws IndexOutOfRangeException at the
                // byte checks, and a non-digit field throws from ChangeStrHexToInt; both reach the
                // caller.
                if (data[0] == 0x30 && data[1] == 0x30 && data[2] == 0x36 && data[3] == 0x31)
                {
                    // Every field is read from a fixed offset, so a reply laid out differently
                    // gives wrong values rather than an error. Torque and angle values are parsed
                    // as whole numbers and stored in float fields with no scaling. BatchStatus is
                    // true for any byte at 214 other than the one checked.
                    return new TighteningResult()
                    {
                        Job = ChangeStrHexToInt(data.Skip(82).Take(2).ToArray()),
                        BatchSize = ChangeStrHexToInt(data.Skip(91).Take(4).ToArray()),
                        BatchCounter = ChangeStrHexToInt(data.Skip(97).Take(4).ToArray()),
                        TighteningStatus = data[103] == '1',
                        TorqueStatus = data[106] == '1',
                        AngleStatus = data[109] == '1',
                        T_min = ChangeStrHexToInt(data.Skip(112).Take(6).ToArray()),
                        T_max = ChangeStrHexToInt(data.Skip(120).Take(6).ToArray()),
                        T_target = ChangeStrHexToInt(data.Skip(128).Take(6).ToArray()),
                        Torque = ChangeStrHexToInt(data.Skip(136).Take(6).ToArray()),
                        A_min = ChangeStrHexToInt(data.Skip(144).Take(5).ToArray()),
                        A_max = ChangeStrHexToInt(data.Skip(151).Take(5).ToArray()),
                        A_target = ChangeStrHexToInt(data.Skip(158).Take(5).ToArray()),
                        Angle = ChangeStrHexToInt(data.Skip(165).Take(5).ToArray()),
                        BatchStatus = data[214] != 0x32,
                        TighteningID = ChangeStrHexToInt(data.Skip(217).Take(10).ToArray())
                    };
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 将ASCII数字字符串转换成整数
        /// </summary>
        /// <param name="strHex"></param>
        /// <returns></returns>
        public Int32 ChangeStrHexToInt(byte[] strHex)
        {
            // Encoding.Default turns each digit byte into text, and Convert.ToInt32 parses that
            // text as decimal. For example, bytes "0042" give 42. An empty array gives "" and
            // throws FormatException.
            string a = Encoding.Default.GetString(strHex);   //将二进制转换成字符串
            return Convert.ToInt32(a);
        }

        /// <summary>
        /// 停止心跳业务
        /// </summary>
        public void CloseHeartBeatTimer()
        {
            // Stops future callbacks without disposing the timer. It does nothing if HeartBeatInit
            // was never called.
            mHeartBeatTimer?.Change(Timeout.Infinite, 100);
        }
        /// <summary>
        /// 心跳定时器的回调函数
        /// </summary>
        /// <param name="state"></param>
        private void TimeoutHandler(object state)
        {
            // Invokes the delegate directly, so tTimerEvent must be assigned before HeartBeatInit
            // starts the timer.
            tTimerEvent(state);
        }
        public delegate void TimerEvent(object state);

        /// <summary>
        /// 初始化心跳检查
        /// </summary>
        /// <param name="timePeriod"></param>
        public void HeartBeatInit(int timePeriod)
        {
            heartBeatCounter = 0;
            // Created disabled and then started with due time 0, so the first callback fires at
            // once and then every timePeriod ms, on a thread-pool thread.
            mHeartBeatTimer = new System.Threading.Timer(TimeoutHandler, mTightenClient, Timeout.Infinite, timePeriod);
            mHeartBeatTimer.Change(0, timePeriod);
        }

        /// <summary>
        /// 发送命令并读取响应内容
        /// </summary>
        /// <param name="CMD"></param>
        /// <returns></returns>
        private byte[] Send_TighteningCMD(byte[] CMD)
        {
            mTightenClient.SendByte(CMD);
            // The first four bytes are read as an ASCII decimal length. The body read is that
            // value minus 3, so a prefix of "0057" reads 54 more bytes. The returned array starts
            // after the prefix.
            byte[] lengthBytes = mTightenClient.ReadByte(4);
            int length = ChangeStrHexToInt(lengthBytes);
            return mTightenClient.ReadByte(length - 3);
        }

        /// <summary>
        /// 连接拧紧枪
        /// </summary>
        public byte[] Connect_TightenTool()
        {
            try
            {
                mTightenClient.Open();
                mTightenClient.SendByte(CommunicationStart);
                ConnectStatus = true;
                // Reads a fixed 0x3a-byte reply to the start command and returns it unparsed.
                return mTightenClient.ReadByte(0x3a);
            }
            catch (Exception ex)
            {
                ConnectStatus = false;
                // Closes the socket on any failure so a retry starts from a fresh Open, and
                // rethrows with the original message appended.
                mTightenClient.Close();
                throw new Exception("连接扭矩枪失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 断开拧紧枪
        /// </summary>
        public void Disconnect_TightenTool()
        {
            try
            {
                // The timer is stopped before closing so no further heartbeat callbacks are
                // scheduled against the closed client. ConnectStatus is left unchanged here.
                CloseHeartBeatTimer();
                mTightenClient.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("关闭扭矩枪异常" + ex.Message);
            }

        }

        /// <summary>
        /// 订阅拧紧数据主动上传
        /// </summary>
        /// <returns></returns>
        public byte[] Set_TightenAutoUpload()
        {
            try
            {
                mTightenClient.SendByte(LastResultSubscribe);
                return mTightenClient.ReadByte(25);
            }
            catch (Exception ex)
            {
                throw new Exception("订阅拧紧数据主动上传异常" + ex.Message);
            }

        }

        /// <summary>
        /// 设置工具拧紧JOB号
        /// </summary>
        /// <returns></returns>
        public byte[] Set_TightenJobNum(Byte jobNum_Tens, Byte jobNum_Units)
        {
            try
            {
                SetTightenJobNum[20] = jobNum_Tens;
                SetTightenJobNum[21] = jobNum_Units;
                mTightenClient.SendByte(SetTightenJobNum);
                return mTightenClient.ReadByte(25);
            }
            catch (Exception ex)
            {
                throw new Exception("设置拧紧JOB号异常" + ex.Message);
            }

        }

        /// <summary>
        /// 设置工具拧紧JOB号，无响应
        /// </summary>
        /// <returns></returns>
        public void Set_TightenJobNumNoRespone(Byte jobNum_Tens, Byte jobNum_Units)
        {
            try
            {
                SetTightenJobNum[20] = jobNum_Tens;
                SetTightenJobNum[21] = jobNum_Units;
                // Unlike Set_TightenJobNum, no reply is read here.
                mTightenClient.SendByte(SetTightenJobNum);
            }
            catch (Exception ex)
            {
                throw new Exception("设置拧紧JOB号异常" + ex.Message);
            }

        }

        /// <summary>
        /// 获得工具当前Job List号
        /// </summary>
        /// <returns></returns>
        public List<int> Get_TightenJobList()
        {
            try
            {
                var result = Send_TighteningCMD(GetJobList);
                // The first four bytes of the reply must match this header, or the method throws
                // before parsing.
                if (result[0] != 0x30 || result[1] != 0x30 || result[2] != 0x33 || result[3] != 0x31)
                {
                    throw new Exception("返回JOB号命令不正确");
                }
                // The three digits at offsets 4–6 give a width; jobCount is then parsed from
                // width+1 bytes starting at offset 16. For example, a width of 1 with "05" at
                // offsets 16–17 yields the list [1, 2, 3, 4, 5]. A count of 0 or less yields an
                // empty list.
                int numCount = ChangeStrHexToInt(result.Skip(4).Take(3).ToArray());
                int jobCount = ChangeStrHexToInt(result.Skip(16).Take(numCount + 1).ToArray());
                List<int> jobList = new List<int>();
                for (int i = 1; i <= jobCount; i++)
                {
                    jobList.Add(i);
                }
                return jobList;
            }
            catch (Exception ex)
            {
                // Any failure, including a wrong header or non-digit text, is rethrown wrapped
                // with this prefix.
                throw new Exception("查询当前JOB号数量异常" + ex.Message);
            }

        }

        /// <summary>
        /// 设置JOB OFF
        /// </summary>
        /// <returns></returns>
        public byte[] Set_TightenJobOff()
        {
            try
            {
                mTightenClient.SendByte(SetJobOff);
                return mTightenClient.ReadByte(25);
            }
            catch (Exception ex)
            {
                throw new Exception("设置JOB OFF异常" + ex.Message);
            }
        }

        /// <summary>
        /// 设置JOB OFF复位
        /// </summary>
        /// <returns></returns>
        public byte[] Set_TightenJobOffReset()
        {
            try
            {
                mTightenClient.SendByte(SetJobOffReset);
                return mTightenClient.ReadByte(25);
            }
            catch (Exception ex)
            {
                throw new Exception("设置JOB OFF RESET异常" + ex.Message);
            }
        }

        /// <summary>
        /// Plain holder filled only by AnalysicTightenValue; it has no validation or behaviour of
        /// its own.
        /// </summary>
        public class TighteningResult
        {
            public int Job;
            public int BatchSize;
            public int BatchCounter;
            public bool TighteningStatus;
            public bool TorqueStatus;
            public bool AngleStatus;
            public float T_min;
            public float T_max;
            public float T_target;
            public float Torque;
            public float A_min;
            public float A_max;
            public float A_target;
            public float Angle;
            public bool BatchStatus;
            public int TighteningID;
        }

    }
}
