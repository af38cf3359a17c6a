/*
 * Base class for a PLC whose public Read and Write calls go either to the device through abstract
 * _Read and _Write methods or, in debug mode, to an in-memory dictionary keyed by address.
 * StartIoEventLoop seeds the JPIoEvent with current input values, starts a timer that toggles a
 * heartbeat bit, and runs DoWork on a worker task; each pass polls every watched address, lets
 * JPIoEvent decide whether it triggered and can write the opposite value back. StopIoEventLoop and
 * Close end the loop by clearing IsWorking. HslOmronFinsPLC implements the device access with
 * HslCommunication's OmronFinsNet client, turning failed results into exceptions.
 */
namespace DataCollection
{
    using HslCommunication;
    using HslCommunication.Profinet.Omron;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class PLCDevice : Device
    {
        private String ip;
        private short port;
        protected bool mIsConnected;
        /// <summary>
        /// In debug mode every read and write uses this dictionary instead of the device; each
        /// value is stored boxed with the type of the write that stored it.
        /// </summary>
        ConcurrentDictionary<string, object> mDebugModeData = new ConcurrentDictionary<string, object>();
        private JPIoEvent ioEvent = new JPIoEvent();
        private string mHeartBeatPlcAddress = "";
        /// <summary>
        /// Pause between polling passes in DoWork.
        /// </summary>
        private int mRefreshTimeoutDurationMs = 100;
        private int mHeartBeatTimeMs = 1000;
        private Timer mHeartBeatTimer;
        /// <summary>
        /// The next value the heartbeat writes; starting at true, the bit alternates true, false,
        /// true on successive ticks.
        /// </summary>
        private bool mHeartBeatPrevValue = true;
        private bool mAutoReset = true;
        private ProcessStrategy mStrategy = ProcessStrategy.Continous;
        private bool mNeedInitOut = false;
        private event PLCDeviceEventHandler mWorkStartedHandler;
        /// <summary>
        /// Assigning adds a handler rather than replacing it; both events are raised on the worker
        /// task, before and after DoWork.
        /// </summary>
        public PLCDeviceEventHandler WorkStarted { get => mWorkStartedHandler; set => mWorkStartedHandler += value; }
        private event PLCDeviceEventHandler mWorkStoppedHandler;
        public PLCDeviceEventHandler WorkStopped { get => mWorkStoppedHandler; set => mWorkStoppedHandler += value; }

        public PLCDevice()
        {
            // A due time of Infinite keeps the heartbeat idle until StartIoEventLoop sets the real
            // period.
            mHeartBeatTimer = new Timer(HeartBeatTimeoutHandler, null, Timeout.Infinite, 2000);
        }

        /// <summary>
        /// Stops the heartbeat first; in debug mode there is no connection, so only the flags are
        /// reset. Clearing IsWorking ends DoWork after its current pass.
        /// </summary>
        public override void Close()
        {
            mHeartBeatTimer.Change(Timeout.Infinite, 1000);
            if (IsDebugMode)
            {
                mIsConnected = false;
                IsWorking = false;
            }
            else
            {
                _Close();
            }

            this.IsWorking = false;
        }

        /// <summary>
        /// Runs until IsWorking is cleared, checked once per pass, so a stop takes effect after the
        /// current pass and its sleep. Any read or write exception leaves the loop and is handled
        /// by the task in StartIoEventLoop.
        /// </summary>
        public void DoWork()
        {
            while (IsWorking)
            {
                // The keys are copied first because UpdateValue writes into the same dictionary
                // during the pass.
                ArrayList addrs = new ArrayList(ioEvent.PrevValues.Keys);

                for (int i = 0; i < addrs.Count; i++)
                {
                    string a = (string)addrs[i];

                    var val = ReadBool(a);

                    if (ioEvent.UpdateValue(a, val))
                    {
                        // Auto-reset writes back the opposite of what was read, e.g. a true that
                        // fired under TriggerByTrue is written back as false.
                        if (mAutoReset)
                        {
                            WriteBool(a, !val);
                        }
                    }
                }

                Thread.Sleep(mRefreshTimeoutDurationMs);
            }
        }

        /// <summary>
        /// Timer callback: writes the current heartbeat value to HeartBeatPlcAddress, then flips it
        /// for the next tick.
        /// </summary>
        void HeartBeatTimeoutHandler(object state)
        {
            try
            {
                WriteBool(HeartBeatPlcAddress, mHeartBeatPrevValue);

                mHeartBeatPrevValue = !mHeartBeatPrevValue;
            }
            catch (Exception exp)
            {
                //心跳写入失败：停止心跳并报告，StartIoEventLoop时重新开始
                mHeartBeatTimer.Change(Timeout.Infinite, 1000);
                this.Status = "心跳写入失败";

                if (WorkingStep != null)
                {
                    WorkingStep.EmitErrorMsg("PLC心跳写入失败: " + exp.Message);
                    WorkingStep.EmitDeviceStatusChanged(this);
                }
            }
        }

        protected abstract bool _ReadBool(string address);
        protected abstract short _ReadShort(string address);
        protected abstract int _ReadInt32(string address);
        protected abstract float _ReadSingle32(string address);
        protected abstract byte _ReadByte(string address);
        protected abstract string _ReadString(string address, ushort length);

        protected abstract void _WriteBool(string address, bool b);
        protected abstract void _WriteShort(string address, Int16 v);
        protected abstract void _WriteInt32(string address, Int32 v);
        protected abstract void _WriteSingle32(string address, float f);
        protected abstract void _WriteByte(string address, Byte b);
        protected abstract void _WriteString(string address, string content);

        /// <summary>
        /// Implementations must set mIsConnected, which Open copies into IsWorking and
        /// StartIoEventLoop checks.
        /// </summary>
        public abstract void _Close();
        public abstract void _Open();

        /// <summary>
        /// PLC读写失败时抛出异常，成功时返回读到的内容
        /// </summary>
        protected static T CheckResult<T>(string address, OperateResult<T> result)
        {
            // Casting to the non-generic base reuses one success check, then the typed Content is
            // returned.
            CheckResult(address, (OperateResult)result);
            return result.Content;
        }

        /// <summary>
        /// Throws with the address and the library's message when the operation did not succeed, so
        /// callers never see a failed result object.
        /// </summary>
        protected static void CheckResult(string address, OperateResult result)
        {
            if (result.IsSuccess == false)
                throw new Exception("PLC读写失败 " + address + ": " + result.Message);
        }

        /// <summary>
        /// Writes false to every registered output address; StartIoEventLoop calls this when
        /// NeedInitOut is set.
        /// </summary>
        public void InitOutput()
        {
            foreach(string a in ioEvent.OutputAddress)
            {
                WriteBool(a, false);
            }
        }

        /// <summary>
        /// In debug mode the device counts as connected and working without any I/O. Otherwise
        /// IsWorking mirrors whatever mIsConnected _Open left, and if _Open throws neither is set
        /// here.
        /// </summary>
        public override void Open()
        {
            if (IsDebugMode)
            {
                mIsConnected = true;

                IsWorking = true;
            }
            else
            {
                _Open();

                IsWorking = mIsConnected;
            }
        }

        /// <summary>
        /// Debug-mode reads return the stored value, or the type's default for an unknown address.
        /// The cast unboxes, so the stored type must match exactly: a value stored by WriteShort
        /// and read with ReadInt32 throws InvalidCastException.
        /// </summary>
        public bool ReadBool(string address)
        {
            if (IsDebugMode)
            {
                if (mDebugModeData.ContainsKey(address))
                {
                    return (bool)mDebugModeData[address];
                }

                return false;
            }
            else
            {
                return _ReadBool(address);
            }
        }

        public byte ReadByte(string address)
        {
            if (IsDebugMode)
            {
                if (mDebugModeData.ContainsKey(address))
                {
                    return (byte)mDebugModeData[address];
                }

                return 0;
            }
            else
            {
                return _ReadByte(address);
            }
        }

        public int ReadInt32(string address)
        {
            if (IsDebugMode)
            {
                if (mDebugModeData.ContainsKey(address))
                {
                    return (int)mDebugModeData[address];
                }

                return 0;
            }
            else
            {
                return _ReadInt32(address);
            }
        }

        public Int16 ReadShort(string address)
        {
            if (IsDebugMode)
            {
                if (mDebugModeData.ContainsKey(address))
                {
                    return (Int16)mDebugModeData[address];
                }

                return 0;
            }
            else
            {
                return _ReadShort(address);
            }
        }

        public float ReadSingle32(string address)
        {
            if (IsDebugMode)
            {
                if (mDebugModeData.ContainsKey(address))
                {
                    return (float)mDebugModeData[address];
                }

                return 0f;
            }
            else
            {
                return _ReadSingle32(address);
            }
        }

        public string ReadString(string address, ushort length)
        {
            if (IsDebugMode)
            {
                if (mDebugModeData.ContainsKey(address))
                {
                    return (string)mDebugModeData[address];
                }

                return "";
            }
            else
            {
                return _ReadString(address, length);
            }
        }

        /// <summary>
        /// When not connected only Status is set and no loop starts.
        /// </summary>
        public void StartIoEventLoop()
        {
            if (IsConnected)
            {
                // Seeds each watched address with its current value, so edge triggers compare
                // against the real state rather than the default false; this task is not awaited.
                Task.Run(() =>
                {
                    ArrayList addrs = new ArrayList(ioEvent.PrevValues.Keys);

                    for (int i = 0; i < addrs.Count; i++)
                    {
                        string a = (string)addrs[i];

                        var val = ReadBool(a);

                        ioEvent.PrevValues[a] = val;
                    }

                    if (mNeedInitOut)
                    {
                        InitOutput();
                    }
                });

                // A due time of 0 sends the first heartbeat immediately, then one every
                // HeartBeatTimeMs.
                mHeartBeatTimer.Change(0, HeartBeatTimeMs);

                // Set before the worker starts, since DoWork exits at once while IsWorking is
                // false.
                IsWorking = true;
                this.Status = "IO检测中";

                Task.Run(() =>
                {
                    try
                    {
                        if (mWorkStartedHandler != null)
                        {
                            mWorkStartedHandler(this, new EventArgs());
                        }

                        DoWork();

                        if(mWorkStoppedHandler != null)
                        {
                            mWorkStoppedHandler(this, new EventArgs());
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failure stops the loop, skips WorkStopped and is reported through
                        // WorkingStep when one is set.
                        IsWorking = false;
                        this.Status = "遇到错误";

                        if (WorkingStep != null)
                        {
                            WorkingStep.EmitErrorMsg("PLC执行过程中遇到错误: " + exp.Message + " " + exp.Source);
                            WorkingStep.EmitDeviceStatusChanged(this);
                        }
                    }
                });
            }
            else
            {
                this.Status = "PLC未连接，无法进行IO检测";
            }
        }

        /// <summary>
        /// DoWork notices the cleared flag after its current pass, after which WorkStopped fires on
        /// the worker task.
        /// </summary>
        public void StopIoEventLoop()
        {
            mHeartBeatTimer.Change(Timeout.Infinite, 1000);

            IsWorking = false;
        }

        /// <summary>
        /// In debug mode the value is only stored under its address for the matching Read call to
        /// return.
        /// </summary>
        public void WriteBool(string address, bool b)
        {
            if (IsDebugMode)
            {
                mDebugModeData[address] = b;
                return;
            }

            _WriteBool(address, b);
        }

        public void WriteByte(string address, byte b)
        {
            if (IsDebugMode)
            {
                mDebugModeData[address] = b;
                return;
            }

            _WriteByte(address, b);
        }

        public void WriteInt32(string address, int v)
        {
            if (IsDebugMode)
            {
                mDebugModeData[address] = v;
                return;
            }

            _WriteInt32(address, v);
        }

        public void WriteShort(string address, short v)
        {
            if (IsDebugMode)
            {
                mDebugModeData[address] = v;
                return;
            }

            _WriteShort(address, v);
        }

        public void WriteSingle32(string address, float f)
        {
            if (IsDebugMode)
            {
                mDebugModeData[address] = f;
                return;
            }

            _WriteSingle32(address, f);
        }

        public void WriteString(string address, string content)
        {
            if (IsDebugMode)
            {
                mDebugModeData[address] = content;
                return;
            }

            _WriteString(address, content);
        }

        public string Ip { get => ip; set => ip = value; }
        public short Port { get => port; set => port = value; }
        public bool IsConnected { get => mIsConnected; }
        public JPIoEvent IoEvent { get => ioEvent; set => ioEvent = value; }
        public string HeartBeatPlcAddress { get => mHeartBeatPlcAddress; set => mHeartBeatPlcAddress = value; }
        public int RefreshTimeDurationMs { get => mRefreshTimeoutDurationMs; set => mRefreshTimeoutDurationMs = value; }
        public int HeartBeatTimeMs { get => mHeartBeatTimeMs; set => mHeartBeatTimeMs = value; }
        public bool NeedInitOut { get => mNeedInitOut; set => mNeedInitOut = value; }
        public bool AutoReset { get => mAutoReset; set => mAutoReset = value; }
        public ProcessStrategy Strategy { get => mStrategy; set => mStrategy = value; }
    }

    /// <summary>
    /// Implements the PLCDevice primitives with HslCommunication's OmronFinsNet client over a
    /// persistent connection.
    /// </summary>
    public class HslOmronFinsPLC : PLCDevice
    {
        OmronFinsNet omronFinsNet = new OmronFinsNet();

        /// <summary>
        /// Marking the device disconnected lets IsConnected and StartIoEventLoop see the closed
        /// state.
        /// </summary>
        public override void _Close()
        {
            omronFinsNet.ConnectClose();

            Status = "未连接";
            mIsConnected = false;
        }

        /// <summary>
        /// Node numbers come from the last IPv4 parts: DA1 is the PLC's and SA1 is this machine's
        /// on the same network, e.g. a PLC at a.b.c.10 and a local a.b.c.25 give DA1 10 and SA1 25.
        /// Convert.ToByte throws if the PLC's last part is not a number from 0 to 255. A failed
        /// connect throws, leaving mIsConnected false.
        /// </summary>
        public override void _Open()
        {
            omronFinsNet.IpAddress = Ip;
            omronFinsNet.Port = Port;
            omronFinsNet.ConnectTimeOut = 500;

            int index = Ip.LastIndexOf('.');

            omronFinsNet.SA1 = FindPCCode();
            omronFinsNet.DA1 = Convert.ToByte(Ip.Substring(index + 1));
            omronFinsNet.DA2 = 0x00;
            omronFinsNet.SetPersistentConnection();

            var result = omronFinsNet.ConnectServer();

            if (result.IsSuccess == false)
            {
                throw new Exception("连接失败: " + result.Message + " SA1=" + omronFinsNet.SA1 + " DA1=" + omronFinsNet.DA1);
            }

            mIsConnected = true;
            Status = "已连接";
        }

        /// <summary>
        /// Returns the last part of the first local IPv4 address whose text up to its last dot
        /// equals the PLC's, with the dot at the same position; 0 when none matches.
        /// </summary>
        private byte FindPCCode()
        {
            IPAddress[] iparr = Dns.GetHostAddresses(Dns.GetHostName());

            for (int i = 0; i < iparr.Length; i++)
            {
                IPAddress ip = iparr[i];
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    String ipv4 = ip.ToString();

                    int firstIndex = Ip.LastIndexOf('.');
                    int secondIndex = ipv4.LastIndexOf('.');

                    if (firstIndex == secondIndex && ipv4.Substring(0, firstIndex) == Ip.Substring(0, firstIndex))
                    {
                        return Convert.ToByte(ipv4.Substring(secondIndex + 1));
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Each primitive throws through CheckResult when the library reports failure, which ends
        /// DoWork or stops the heartbeat when called from them.
        /// </summary>
        protected override bool _ReadBool(string address)
        {
            
            return CheckResult(address, omronFinsNet.ReadBool(address));
        }

        protected override short _ReadShort(string address)
        {
            return CheckResult(address, omronFinsNet.ReadInt16(address));
        }

        protected override int _ReadInt32(string address)
        {
            return CheckResult(address, omronFinsNet.ReadInt32(address));
        }

        protected override float _ReadSingle32(string address)
        {
            return CheckResult(address, omronFinsNet.ReadFloat(address));
           
        }

        protected override byte _ReadByte(string address)
        {
            var arr = CheckResult(address, omronFinsNet.Read(address, 1));

            return arr[1];
        }

        protected override string _ReadString(string address, ushort length)
        {
            return CheckResult(address, omronFinsNet.ReadString(address, length));
        }

        protected override void _WriteBool(string address, bool b)
        {
            CheckResult(address, omronFinsNet.Write(address, b));
        }

        protected override void _WriteShort(string address, short v)
        {
            CheckResult(address, omronFinsNet.Write(address, v));
        }

        protected override void _WriteInt32(string address, int v)
        {
            CheckResult(address, omronFinsNet.Write(address, v));
        }

        protected override void _WriteSingle32(string address, float f)
        {
            CheckResult(address, omronFinsNet.Write(address, f));
        }

        protected override void _WriteByte(string address, byte b)
        {
            // The byte is widened to short, so a whole 16-bit word is written at the address.
            CheckResult(address, omronFinsNet.Write(address, (short)b));
        }

        protected void _WriteBytes(string address, byte[] buf)
        {
            CheckResult(address, omronFinsNet.Write(address, buf));
        }

        protected override void _WriteString(string address, string content)
        {
            CheckResult(address, omronFinsNet.Write(address, content));
        }
    }
}
