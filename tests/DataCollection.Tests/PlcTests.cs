/*
 * Runs the HslOmronFinsPLC and MelsecPlc drivers against a StandInPlc that each test instance
 * starts on two random ports, one per protocol; the tests read and set its Memory directly. NewPlc
 * points a driver at the matching port. The tests check that values written through the driver
 * land in and read back from that memory, and that bad ports and addresses raise prefixed errors.
 * They also check that the IO event loop fires per trigger type and keeps a heartbeat, and that a
 * step's debug buttons and FormPlcDebug act on the PLC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PlcServer;
using Xunit;
using static DataCollection.Tests.TestSupport;

namespace DataCollection.Tests
{
    public class PlcTests : IDisposable
    {
        /// <summary>
        /// Started in the field initialiser, so each test gets its own. Retry tries new ports until
        /// both are free, because ShortPort is random and a chosen port may be in use.
        /// </summary>
        private readonly StandInPlc mPlc = Retry(() => new StandInPlc(ShortPort(), ShortPort()).Start());

        public void Dispose()
        {
            mPlc.Stop();
        }

        // PLCDevice.Port 是 short：端口取 32767 以下，被占用时换一个
        private static int ShortPort()
        {
            // Seeded from a new Guid so that parallel test instances do not draw the same
            // sequence. Next's upper bound is exclusive, so ports fall between 20000 and 31999.
            return new Random(Guid.NewGuid().GetHashCode()).Next(20000, 32000);
        }

        /// <summary>
        /// Calls start until it succeeds. A SocketException is swallowed for the first 50 attempts;
        /// the 51st failure propagates because the when filter is then false.
        /// </summary>
        private static T Retry<T>(Func<T> start)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return start();
                }
                catch (SocketException) when (i < 50)
                {
                }
            }
        }

        private PLCDevice NewPlc(bool melsec)
        {
            // Both driver types share the PLCDevice surface, so each test body runs unchanged
            // against either protocol.
            PLCDevice plc = melsec ? new MelsecPlc() : new HslOmronFinsPLC();
            plc.Ip = "127.0.0.1";
            plc.Port = (short)(melsec ? mPlc.McPort : mPlc.FinsPort);
            return plc;
        }

        [Theory]
        [InlineData(false, "D100.3")]
        [InlineData(false, "CIO5.1")]
        [InlineData(true, "M100")]
        [InlineData(true, "Y1A")]
        public void WritesAreReadBack(bool melsec, string bitAddress)
        {
            var plc = NewPlc(melsec);
            plc.Open();
            Assert.Equal("已连接", plc.Status);
            Assert.True(plc.IsConnected);

            // The bit is checked in the server's memory as well as read back, so a driver whose
            // read and write agree on a wrong location would still fail.
            plc.WriteBool(bitAddress, true);
            Assert.True(mPlc.Memory.GetBool(bitAddress));
            Assert.True(plc.ReadBool(bitAddress));
            plc.WriteBool(bitAddress, false);
            Assert.False(plc.ReadBool(bitAddress));

            plc.WriteShort("D200", -1234);
            Assert.Equal(-1234, mPlc.Memory.GetShort("D200"));
            Assert.Equal(-1234, plc.ReadShort("D200"));
            plc.WriteInt32("D210", -123456789);
            // A 32-bit value spans two words with the low word at D210: -123456789 is 0xF8A432EB,
            // so D210 holds 0x32EB (13035).
            Assert.Equal(unchecked((short)-123456789), mPlc.Memory.GetShort("D210"));
            Assert.Equal(-123456789, plc.ReadInt32("D210"));
            plc.WriteSingle32("D220", 3.25f);
            Assert.Equal(3.25f, plc.ReadSingle32("D220"));
            plc.WriteByte("D230", 0xA5);
            Assert.Equal(0xA5, plc.ReadByte("D230"));
            plc.WriteString("D240", "AB12C");
            // Three words hold five characters at two per word; the read is expected to return
            // just the five.
            Assert.Equal("AB12C", plc.ReadString("D240", 3));

            plc.Close();
            Assert.False(plc.IsConnected);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OpenToDeadPortThrows(bool melsec)
        {
            // Binding a listener and then stopping it yields a port that was free a moment ago and
            // now has no listener.
            var listener = Retry(() => { var l = new TcpListener(IPAddress.Loopback, ShortPort()); l.Start(); return l; });
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var plc = NewPlc(melsec);
            plc.Port = (short)port;

            // Open throws with the connection-failure prefix and leaves IsConnected false.
            var e = Assert.ThrowsAny<Exception>(() => plc.Open());
            Assert.StartsWith("连接失败: ", e.Message);
            Assert.False(plc.IsConnected);
        }

        [Theory]
        [InlineData(false, "D40000")]
        [InlineData(false, "Q1")]
        [InlineData(true, "D99999")]
        [InlineData(true, "Z1")]
        public void BadAddressFailsAndPlcKeepsWorking(bool melsec, string badAddress)
        {
            var plc = NewPlc(melsec);
            plc.Open();
            // Tries bool and int32 reads and writes; each error message is prefixed with the
            // read/write-failure text and the address.
            foreach (Action access in new Action[] { () => plc.WriteBool(badAddress, true), () => plc.ReadBool(badAddress),
                () => plc.WriteInt32(badAddress, 1), () => plc.ReadInt32(badAddress) })
                Assert.StartsWith("PLC读写失败 " + badAddress + ": ", Assert.ThrowsAny<Exception>(access).Message);
            // The same connection still works afterwards. WriteBool on a word address without a
            // bit sets the whole word to 1.
            plc.WriteBool("D300", true);
            Assert.Equal(1, mPlc.Memory.GetShort("D300"));
            plc.Close();
        }

        [Theory]
        [InlineData(IoTriggerType.TriggerByTrue)]
        [InlineData(IoTriggerType.TriggerByFalse)]
        [InlineData(IoTriggerType.TriggerByEdgeUp)]
        [InlineData(IoTriggerType.TriggerByEdgeDown)]
        public void IoLoopFiresByTriggerTypeAndResets(IoTriggerType type)
        {
            // idle is the input level at which the trigger type must not fire: true for
            // TriggerByFalse and TriggerByEdgeDown, false for the other two.
            bool idle = type == IoTriggerType.TriggerByFalse || type == IoTriggerType.TriggerByEdgeDown;
            var plc = NewPlc(false);
            plc.RefreshTimeDurationMs = 20;
            plc.HeartBeatPlcAddress = "W0.0";
            plc.HeartBeatTimeMs = 50;
            plc.IoEvent.TriggerType = type;
            plc.IoEvent.AddAddress("W1.2", "启动");
            plc.IoEvent.AddOutput("W2.0", "夹紧");
            var fired = new List<string>();
            plc.IoEvent.ValueChanged += (a, r) => { lock (fired) fired.Add(a); };
            int started = 0, stopped = 0;
            plc.WorkStarted = (p, e) => started++;
            plc.WorkStopped = (p, e) => stopped++;
            // The input starts at idle and the output starts true, so InitOutput's clearing of the
            // output can be seen.
            mPlc.Memory.SetBool("W1.2", idle);
            mPlc.Memory.SetBool("W2.0", true);

            plc.Open();
            plc.InitOutput();
            Assert.False(mPlc.Memory.GetBool("W2.0"));
            plc.StartIoEventLoop();
            Assert.Equal("IO检测中", plc.Status);
            // WorkStarted runs once. After 150 ms at the idle level nothing has fired, so edge
            // types did not fire on the first sample either.
            Assert.True(WaitFor(() => started == 1));
            Thread.Sleep(150);
            Assert.Empty(fired);

            // Moving the input off idle fires once. The loop then writes the input back to idle,
            // and 150 ms later there is still only the one event.
            mPlc.Memory.SetBool("W1.2", !idle);
            Assert.True(WaitFor(() => fired.Count > 0));
            Assert.True(WaitFor(() => mPlc.Memory.GetBool("W1.2") == idle));
            Thread.Sleep(150);
            Assert.Equal(new[] { "W1.2" }, fired);

            // The heartbeat bit is sampled until it has changed three times, showing that the loop
            // keeps writing it.
            int toggles = 0;
            bool last = mPlc.Memory.GetBool("W0.0");
            Assert.True(WaitFor(() =>
            {
                bool v = mPlc.Memory.GetBool("W0.0");
                if (v != last) { toggles++; last = v; }
                return toggles >= 3;
            }));

            // Stopping the loop runs WorkStopped once.
            plc.StopIoEventLoop();
            Assert.True(WaitFor(() => stopped == 1));
            plc.Close();
        }

        [Fact]
        public void FailedReadStopsTheIoLoopAndFailedHeartbeatIsReported()
        {
            var step = new PlcStep();
            var fired = new List<string>();
            var msgs = new List<string>();
            step.NewMsgArrived = (o, e) => { lock (msgs) msgs.Add(e.Message); };
            // The heartbeat address Q1 and the input D40000.0 are both addresses the driver
            // rejects, as BadAddressFailsAndPlcKeepsWorking shows for Q1 and D40000.
            step.InitPlc(new HslOmronFinsPLC(), ProcessStrategy.Continous, "127.0.0.1", (short)mPlc.FinsPort, "Q1", 20,
                (a, r) => { lock (fired) fired.Add(a); });
            step.IoEvent.TriggerType = IoTriggerType.TriggerByFalse;
            step.IoEvent.AddAddress("D40000.0", "到位");
            step.PLC.RefreshTimeDurationMs = 20;

            step.StartWorking();
            // The failed input read is reported with the read error as its cause, and the failed
            // heartbeat write is reported the same way.
            Assert.True(WaitFor(() => { lock (msgs) return msgs.Any(m => m.StartsWith("PLC执行过程中遇到错误: PLC读写失败 D40000.0: ")); }));
            Assert.True(WaitFor(() => { lock (msgs) return msgs.Any(m => m.StartsWith("PLC心跳写入失败: PLC读写失败 Q1: ")); }));
            // The 200 ms wait gives any repeated report or event time to appear before the counts
            // are checked.
            Thread.Sleep(200);
            Assert.Empty(fired); //读取失败不当作输入变化
            Assert.Single(msgs, m => m.StartsWith("PLC心跳写入失败")); //心跳停止，不反复报告
            step.StopWorking();
        }

        [Fact]
        public void DebugModeReadsGiveWhatWasWrittenWithoutPlc()
        {
            // Debug mode needs no server: Open succeeds and reads return what earlier writes
            // stored.
            var plc = new HslOmronFinsPLC { IsDebugMode = true };
            plc.Open();
            Assert.True(plc.IsConnected);
            plc.WriteBool("D1.1", true);
            plc.WriteShort("D2", -7);
            // 70000 does not fit in a short, so it uses both D3 and D4, and the single at D5
            // starts after them. A bit that was never written, D1.2, reads false.
            plc.WriteInt32("D3", 70000);
            plc.WriteSingle32("D5", 1.5f);
            plc.WriteByte("D7", 9);
            plc.WriteString("D8", "OK");
            Assert.True(plc.ReadBool("D1.1"));
            Assert.False(plc.ReadBool("D1.2"));
            Assert.Equal(-7, plc.ReadShort("D2"));
            Assert.Equal(70000, plc.ReadInt32("D3"));
            Assert.Equal(1.5f, plc.ReadSingle32("D5"));
            Assert.Equal(9, plc.ReadByte("D7"));
            Assert.Equal("OK", plc.ReadString("D8", 1));
            plc.Close();
            Assert.False(plc.IsConnected);
        }

        private class PlcStep : SinglePlcTcsStep
        {
            public override Type StepProductType => typeof(Product);
            public override string ComponentName => "PLC工位";
        }

        [Fact]
        public void StepRunsPlcAndItsDebugControlsActOnIt()
        {
            var step = new PlcStep();
            var fired = new List<string>();
            var msgs = new List<string>();
            step.NewMsgArrived = (o, e) => { lock (msgs) msgs.Add(e.Message); };
            // Continuous strategy on the FINS port, with W0.0 as the heartbeat address; IO events
            // are collected in fired.
            step.InitPlc(new HslOmronFinsPLC(), ProcessStrategy.Continous, "127.0.0.1", (short)mPlc.FinsPort, "W0.0", 100,
                (a, r) => { lock (fired) fired.Add(a); });
            step.IoEvent.AddAddress("W3.0", "到位");
            step.IoEvent.AddOutput("W4.0", "夹紧");
            step.PLC.RefreshTimeDurationMs = 20;

            step.StartWorking();
            Assert.True(step.PLC.IsConnected);
            mPlc.Memory.SetBool("W3.0", true);
            Assert.True(WaitFor(() => fired.Contains("W3.0")));

            // Buttons from both control sets, looked up by caption. The first debug TextBox holds
            // the address that the read and write buttons act on.
            var buttons = step.GuiDebugControls.Concat(step.GuiControls).OfType<Button>().ToList();
            Button Btn(string text) => buttons.First(b => b.Text == text);
            step.GuiDebugControls.OfType<TextBox>().First().Text = "W4.0";
            Btn("写True").PerformClick();
            Assert.True(mPlc.Memory.GetBool("W4.0"));
            Btn("读PLC").PerformClick();
            // Reading reports the address and its value through NewMsgArrived.
            Assert.Contains("W4.0=True", msgs);
            Btn("写False").PerformClick();
            Assert.False(mPlc.Memory.GetBool("W4.0"));
            mPlc.Memory.SetBool("W4.0", true);
            // W4.0 was registered as an output, so initialising outputs clears it after it was set
            // directly in memory.
            Btn("初始化输出").PerformClick();
            Assert.False(mPlc.Memory.GetBool("W4.0"));

            using (var form = new FormPlcDebug { PLC = step.PLC })
            {
                form.Show();
                var grid = form.Controls.OfType<DataGridView>().Single();
                // Rows are keyed by the address in column 0, with the name in column 1 and the
                // value in column 3.
                var rows = grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => (string)r.Cells[0].Value);
                Assert.Equal("到位", rows["W3.0"].Cells[1].Value);
                Assert.Equal(false, rows["W4.0"].Cells[3].Value);
                int outRow = rows["W4.0"].Index;
                mPlc.Memory.SetBool("W4.0", true);
                // The form's single button refreshes the values, picking up the change made in
                // server memory.
                form.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal(true, grid.Rows[outRow].Cells[3].Value);
                // OnCellDoubleClick is protected, so reflection raises the double-click on the
                // W4.0 row; the output is then expected to be false in memory.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, outRow) });
                Assert.False(mPlc.Memory.GetBool("W4.0"));
                form.Close();
            }

            var conn = Btn("连接PLC");
            conn.PerformClick();
            Assert.Equal("断开PLC", conn.Text);
            conn.PerformClick();
            Assert.Equal("连接PLC", conn.Text);
            Assert.False(step.PLC.IsConnected);
            // The 150 ms pause lets any heartbeat write already under way finish before the value
            // is sampled; the value must then stay unchanged for 300 ms.
            Thread.Sleep(150);
            bool beat = mPlc.Memory.GetBool("W0.0");
            Thread.Sleep(300);
            Assert.Equal(beat, mPlc.Memory.GetBool("W0.0")); //断开PLC后心跳不再写入
            conn.PerformClick();
            Assert.True(step.PLC.IsConnected);

            // StopWorking also disconnects the PLC.
            step.StopWorking();
            Assert.False(step.PLC.IsConnected);
        }
    }
}
