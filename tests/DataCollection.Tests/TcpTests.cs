/*
 * Runs the TCP device classes and the stream packet splitters against loopback listeners and
 * device simulators. The network tests open the device under test, drive it with requests or raw
 * socket writes, and poll shared lists or counters with WaitFor, because data arrives on other
 * threads. Most receive handlers lock their list before adding to it. Simulators are disposed by
 * using blocks, and raw listeners are stopped at the end of their test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RENNETEC;
using TcpDevices;
using Xunit;
using static DataCollection.Tests.TestSupport;

namespace DataCollection.Tests
{
    // TCP设备对着 stubs/TcpDevices 的设备替身运行(127.0.0.1，端口由系统分配)。
    // 不与其它测试并行：整套并行时Mono线程池排队很久，BeginConnect完成晚于TcpClient.Open的500ms等待
    [CollectionDefinition("TcpTests", DisableParallelization = true)]
    public class TcpCollection { }

    [Collection("TcpTests")]
    public class TcpTests
    {
        /// <summary>
        /// Minimal step that gives a device somewhere to report. Every message raised through
        /// NewMsgArrived is added to Errors under a lock, so the test can count the failures the
        /// scanner reports.
        /// </summary>
        private class ScanStep : TcsStep
        {
            public readonly List<string> Errors = new List<string>();
            public ScanStep()
            {
                NewMsgArrived = (o, e) => { lock (Errors) Errors.Add(e.Message); };
            }
            public override Type StepProductType => typeof(Product);
            public override string ComponentName => "扫码工位";
        }

        private static string Ascii(byte[] data) => Encoding.ASCII.GetString(data);

        /// <summary>
        /// Drains every complete packet the processor holds. Each pass sizes a buffer from
        /// BytesToRead and reads one packet. The loop stops when only a partial packet or nothing
        /// remains, so an incomplete tail stays buffered for the next Add.
        /// </summary>
        private static List<string> ReadAll(StreamDataProcessor p)
        {
            var packets = new List<string>();
            while (p.HasFoundCompleteData())
            {
                var buffer = new byte[p.BytesToRead()];
                p.Read(buffer);
                packets.Add(Ascii(buffer));
            }
            return packets;
        }

        [Fact]
        public async Task KeyenceScannerReadsCodesInTurnAndEmptyOnError()
        {
            // The reader holds three codes, so the fourth request finds none left and is answered
            // with an error.
            using (var reader = new KeyenceReader(0, "A001", "B002", "C003"))
            {
                var scanner = new KeyenceScanner { Ip = "127.0.0.1", Port = reader.Port, Timeout = 3000 };
                scanner.Open();
                Assert.True(scanner.IsWorking);
                Assert.Equal("A001", await scanner.GetScannerCode(3000));
                Assert.Equal("B002", await scanner.GetScannerCode(3000));
                Assert.Equal("C003", await scanner.GetScannerCodeWithoutLOFF(3000));
                Assert.Equal("", await scanner.GetScannerCode(3000));
                Assert.True(scanner.tUsedTime < scanner.Timeout); //ER回复，而非超时
                // Seven commands are expected: two LON/LOFF pairs, a lone LON from the read
                // without LOFF, then LON/LOFF for the failed read. They are polled so that a
                // command still in flight is counted.
                Assert.True(WaitFor(() => reader.Commands.Length == 7));
                Assert.Equal(new[] { "LON", "LOFF", "LON", "LOFF", "LON", "LON", "LOFF" }, reader.Commands);
                scanner.Close();
            }
        }

        [Fact]
        public async Task KeyenceScannerWithoutReader()
        {
            // With no Ip or Port set, debug mode still reports working. Both reads return a
            // generated code: TC_, twelve digits, a dash, then digits.
            var debug = new KeyenceScanner { IsDebugMode = true };
            debug.Open();
            Assert.True(debug.IsWorking);
            Assert.Matches(@"^TC_\d{12}-\d+$", await debug.GetScannerCode(1000));
            Assert.Matches(@"^TC_\d{12}-\d+$", await debug.GetScannerCodeWithoutLOFF(1000));

            var step = new ScanStep();
            // FreePort leaves nothing listening, so Open fails, IsWorking stays false and exactly
            // one error reaches the step.
            var scanner = new KeyenceScanner { Ip = "127.0.0.1", Port = FreePort(), WorkingStep = step };
            scanner.Open();
            Assert.False(scanner.IsWorking);
            Assert.Single(step.Errors);

            //读码器不回复：按调用时给的超时等待，而不是Timeout属性
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // The connection completes through the listener backlog even though Accept is never
            // called, so Open succeeds but no reply ever comes.
            silent.Start();
            scanner.Port = ((IPEndPoint)silent.LocalEndpoint).Port;
            scanner.Open();
            Assert.Equal("", await scanner.GetScannerCode(200));
            // tUsedTime records the whole wait and equals the timeout argument.
            Assert.Equal(200, scanner.tUsedTime);
            Assert.Equal("", await scanner.GetScannerCodeWithoutLOFF(300));
            Assert.Equal(300, scanner.tUsedTime);
            scanner.Close();
            silent.Stop();
        }

        [Fact]
        public void TcpClientStopsReceivingWhenServerClosesOrResets()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // The first round closes the peer with FIN. The second sets zero linger so that Close
            // sends RST. Both must leave the client idle.
            foreach (bool reset in new[] { false, true })
            {
                var lines = new List<string>();
                var cam = new TcpClientVision { Ip = "127.0.0.1", Port = ((IPEndPoint)server.LocalEndpoint).Port };
                cam.DataReceived = (d, e) => { lock (lines) lines.Add(Ascii(e.Data)); };
                cam.Open();
                // Blocks until the client's connection arrives, which gives a peer socket to send
                // from and to close.
                var peer = server.AcceptSocket();
                peer.Send(Encoding.ASCII.GetBytes("OK\n"));
                // One received line proves the receive loop is running before the peer goes away.
                Assert.True(WaitFor(() => lines.Count == 1));
                if (reset)
                    peer.LingerState = new LingerOption(true, 0); //关闭时发RST
                peer.Close();
                //对方正常关闭后不再反复接收0字节而空转
                var cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(500);
                // Process CPU time over the 500 ms sleep must stay under 250 ms. A loop that kept
                // retrying after end of stream would use far more.
                Assert.True((System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds < 250);
                cam.Close();
            }
            server.Stop();
        }

        [Fact]
        public void TcpServerTakesTheNextClientAfterOneLeaves()
        {
            var received = new List<string>();
            // The port comes from FreePort. Packets end at a newline, and the newline is not part
            // of the delivered data.
            var server = new TcpServer { ListenPort = FreePort(), DataProcessor = new TerminatorSymbolDataProcessor { Pattern = Encoding.ASCII.GetBytes("\n") } };
            server.DataRecevied = (d, e) => { lock (received) received.Add(Ascii(e.Data)); };
            server.Open();
            // Three clients connect one after another, so the server must accept a new client
            // after the previous one leaves.
            foreach (var text in new[] { "A", "B", "C" })
            {
                var client = new System.Net.Sockets.TcpClient("127.0.0.1", server.ListenPort);
                // Writes two bytes: the letter and its newline terminator.
                client.GetStream().Write(Encoding.ASCII.GetBytes(text + "\n"), 0, 2);
                Assert.True(WaitFor(() => received.Contains(text)));
                // The server writes to the client it is currently serving. That client reads the
                // lower-case letter back as its first byte.
                server.Write(Encoding.ASCII.GetBytes(text.ToLower()));
                Assert.Equal(text.ToLower()[0], client.GetStream().ReadByte());
                // Client B leaves by reset while A and C close normally, so accepting C is checked
                // after a reset.
                if (text == "B")
                    client.Client.LingerState = new LingerOption(true, 0); //断开时发RST
                client.Close();
            }
            server.Close();
        }

        [Fact]
        public void TcpClientVisionReceivesEachLineAndWrites()
        {
            // Once connected, the simulator sends three lines. Each one reaches DataReceived with
            // its terminator removed.
            using (var vision = new VisionSystem(0, "OK,1.25", "NG,0.80", "OK,1.31"))
            {
                var lines = new List<string>();
                var cam = new TcpClientVision { Name = "视觉", Ip = "127.0.0.1", Port = vision.Port };
                cam.DataReceived = (d, e) => { lock (lines) lines.Add(Ascii(e.Data)); };
                cam.Open();
                Assert.True(cam.IsWorking);
                Assert.True(WaitFor(() => lines.Count >= 3));
                Assert.Equal(new[] { "OK,1.25", "NG,0.80", "OK,1.31" }, lines);
                // The string is sent exactly as given, so the simulator sees the CR LF it
                // contains.
                cam.WriteMsg("T1\r\n");
                Assert.True(WaitFor(() => vision.Received == "T1\r\n"));
                cam.Close();
            }
        }

        [Fact]
        public void TightenGunSetsJobsReadsResultAndBeatsUntilDisconnect()
        {
            var limits = new TighteningLimits { BatchSize = 2, TorqueMin = 400, TorqueMax = 600, TorqueTarget = 500, AngleMin = 20, AngleMax = 90, AngleTarget = 60 };
            // The second argument, 3, matches the job list 1, 2, 3 that is read back below.
            using (var ctrl = new DesoutterController(0, 3, limits))
            {
                var gun = new TightenGun_DESOUTTEN("127.0.0.1", ctrl.Port);
                // The connect reply is 58 bytes long and carries 0002 at offsets 4 to 7.
                var reply = gun.Connect_TightenTool();
                Assert.Equal(58, reply.Length);
                Assert.Equal("0002", Ascii(reply).Substring(4, 4));
                Assert.Equal("00240005001         0060\0", Ascii(gun.Set_TightenAutoUpload()));
                // The job number is passed as two ASCII digit bytes. '0','7' makes the controller
                // report job 7.
                Assert.EndsWith("0038\0", Ascii(gun.Set_TightenJobNum((byte)'0', (byte)'7')));
                Assert.Equal(7, ctrl.Job);
                Assert.Equal(new List<int> { 1, 2, 3 }, gun.Get_TightenJobList());
                // Job off and its reset get replies with the same ending, and they set and then
                // clear the controller flag.
                Assert.EndsWith("0130\0", Ascii(gun.Set_TightenJobOff()));
                Assert.True(ctrl.JobOff);
                Assert.EndsWith("0130\0", Ascii(gun.Set_TightenJobOffReset()));
                Assert.False(ctrl.JobOff);

                //调用方的心跳处理：读出控制器发来的帧，确认拧紧结果，再发心跳
                int ticks = 0, beats = 0;
                object? state = null;
                TightenGun_DESOUTTEN.TighteningResult? result = null;
                var busy = new object();
                // The timer passes the gun's JPTcpClient as the state object, and this handler
                // reads from it and writes to it.
                gun.tTimerEvent = s =>
                {
                    state = s;
                    Interlocked.Increment(ref ticks);
                    // A tick that arrives while the previous one is still reading is skipped. Two
                    // ticks reading the stream together could split a frame between them.
                    if (!Monitor.TryEnter(busy)) return;
                    try
                    {
                        var c = (JPTcpClient)s;
                        while (c.CanReadLength() >= 4)
                        {
                            // After the 4-byte length field, length-3 more bytes are read, so each
                            // frame takes the length value plus one byte in total.
                            int length = gun.ChangeStrHexToInt(c.ReadByte(4));
                            var body = c.ReadByte(length - 3);
                            var r = gun.AnalysicTightenValue(body);
                            // AnalysicTightenValue returns null for frames that are not results.
                            // Results are acknowledged at once, and bodies starting with 9999 are
                            // counted as heartbeat replies.
                            if (r != null)
                            {
                                result = r;
                                c.SendByte(gun.ResultAck);
                            }
                            else if (Ascii(body).StartsWith("9999"))
                                beats++;
                        }
                        // A heartbeat goes out on every tick, after the pending frames are
                        // drained.
                        c.SendByte(gun.HeartBeat);
                    }
                    catch (Exception) { }
                    finally { Monitor.Exit(busy); }
                };
                // Starts the ticks with a 30 ms period.
                gun.HeartBeatInit(30);
                Assert.True(WaitFor(() => beats >= 2));
                // Torque 512 lies inside 400 to 600, so TorqueStatus is true. Angle 95 is above
                // 90, so AngleStatus and the overall status are false.
                Assert.True(ctrl.Tighten(512, 95));
                Assert.True(WaitFor(() => result != null && ctrl.ResultAcks == 1));
                gun.Disconnect_TightenTool();
                // The 100 ms wait lets a tick already running finish. Ticks must then stay flat
                // for 150 ms, which spans five periods.
                Thread.Sleep(100);
                int stopped = ticks;
                Thread.Sleep(150);
                Assert.Equal(stopped, ticks);
                Assert.IsType<JPTcpClient>(state);

                var t = result!;
                // Job 7 was set earlier and BatchSize 2 comes from the limits. Counter 0 and ID 1
                // mark the first tightening.
                Assert.Equal(new[] { 7, 2, 0, 1 }, new[] { t.Job, t.BatchSize, t.BatchCounter, t.TighteningID });
                Assert.Equal(new[] { false, true, false }, new[] { t.TighteningStatus, t.TorqueStatus, t.AngleStatus });
                Assert.Equal(new float[] { 400, 600, 500, 512, 20, 90, 60, 95 }, new[] { t.T_min, t.T_max, t.T_target, t.Torque, t.A_min, t.A_max, t.A_target, t.Angle });
            }
        }

        [Fact]
        public void JPTcpClientExchangesFramesWithController()
        {
            using (var ctrl = new DesoutterController(0, 2, new TighteningLimits()))
            {
                var c = new JPTcpClient("127.0.0.1", ctrl.Port);
                Assert.True(c.Open());
                c.ReadTimeout = 3000;
                // A raw frame is sent and the fixed 58-byte reply is read back.
                c.SendByte(Encoding.ASCII.GetBytes("00200001            \0"));
                Assert.Equal("0002", Ascii(c.ReadByte(58)).Substring(4, 4));
                // SendRequest returns the reply as a string with the padding spaces and the
                // trailing NUL removed. Compare the raw form 00240005001, nine spaces, 0060, NUL.
                Assert.Equal("002400050010060", c.SendRequest("00200060001         \0"));
                // SendRequest2 returns exactly the requested 25 raw bytes.
                Assert.Equal("00240005001         0038\0", Ascii(c.SendRequest2(Encoding.ASCII.GetBytes("00220038            05\0"), 25)));
                Assert.Equal(5, ctrl.Job);
                // Send does not wait for an answer. The controller's 21-byte answer is polled for
                // through CanReadLength.
                c.Send("00209999            \0");
                Assert.True(WaitFor(() => c.CanReadLength() == 21));
                Assert.Equal("9999", Ascii(c.ReadByte(21)).Substring(4, 4));
                c.Send("00200062001         \0");
                Assert.True(WaitFor(() => ctrl.ResultAcks == 1));
                c.Close();
            }
            // Open throws when nothing listens on the port.
            Assert.ThrowsAny<Exception>(() => new JPTcpClient("127.0.0.1", FreePort()).Open());
        }

        [Fact]
        public void JPTcpClientReadsReplyArrivingInPiecesWholeAndGunFailsOnCutReply()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var reply = Encoding.ASCII.GetBytes("00240005001         0038\0");
            var c = new JPTcpClient("127.0.0.1", port);
            c.Open();
            // Accepts the connection that the client's Open already made.
            using (var peer = listener.AcceptTcpClient())
            {
                //对端把应答分两段发出，如同分几个TCP段到达
                Func<Task> answerInPieces = () => Task.Run(() => { peer.GetStream().Write(reply, 0, 10); Thread.Sleep(100); peer.GetStream().Write(reply, 10, 15); });
                var device = answerInPieces();
                // ReadByte must wait across the 100 ms gap and return all 25 bytes as one array.
                Assert.Equal(reply, c.ReadByte(25));
                device.Wait();
                device = answerInPieces();
                Assert.Equal(reply, c.SendRequest2(Encoding.ASCII.GetBytes("00220038            05\0"), 25));
                device.Wait();
                c.Close();
            }

            //连接应答只到一半对端就停止发送：连接失败，扭矩枪关闭连接
            var gunPeer = Task.Run(() =>
            {
                using (var peer = listener.AcceptTcpClient())
                {
                    var s = peer.GetStream();
                    s.Read(new byte[21], 0, 21);
                    s.Write(reply, 0, 10);
                    peer.Client.Shutdown(SocketShutdown.Send);
                    s.ReadTimeout = 3000;
                    return s.Read(new byte[1], 0, 1);
                }
            });
            // The listener from the first part is still running, so this connection is taken by
            // the task above.
            var gun = new TightenGun_DESOUTTEN("127.0.0.1", port);
            Assert.StartsWith("连接扭矩枪失败", Assert.Throws<Exception>(() => gun.Connect_TightenTool()).Message);
            Assert.False(gun.ConnectStatus);
            Assert.Equal(0, gunPeer.Result);
            gun.Disconnect_TightenTool(); //未启动心跳时也能断开
            listener.Stop();
        }

        [Fact]
        public void TerminatorSymbolDataProcessorJoinsAndSplitsPackets()
        {
            // The terminator is two bytes long, so "AB\r" alone is no packet. The next Add
            // completes AB, CD and EF and leaves G buffered until "H\r\n" arrives.
            var p = new TerminatorSymbolDataProcessor { Pattern = Encoding.ASCII.GetBytes("\r\n") };
            p.Add(Encoding.ASCII.GetBytes("AB\r"));
            Assert.False(p.HasFoundCompleteData());
            p.Add(Encoding.ASCII.GetBytes("\nCD\r\nEF\r\nG"));
            Assert.Equal(new[] { "AB", "CD", "EF" }, ReadAll(p));
            p.Add(Encoding.ASCII.GetBytes("H\r\n"));
            Assert.Equal(new[] { "GH" }, ReadAll(p));
        }

        [Theory]
        [InlineData(true, 3)]
        [InlineData(false, 1)]
        [InlineData(false, 2)]
        [InlineData(false, 4)]
        public void VariedLengthDataProcessorReadsSizePrefixedPackets(bool ascii, int prefix)
        {
            // The ASCII case uses a 3-digit decimal length. The binary cases use 1, 2 or 4 length
            // bytes, most significant byte first.
            var p = new VariedLengthDataProcessor { IsAscii = ascii, PacketSizeBytesCount = prefix };
            p.Add(Encoding.ASCII.GetBytes("99"));
            p.Clear(); //丢弃半包：包长字节数的设置不变
            // 300 does not fit in one byte, whose maximum is 255, so the 1-byte prefix case uses
            // 200.
            string big = new string('x', prefix == 1 ? 200 : 300);
            var stream = new List<byte>();
            foreach (var s in new[] { big, "hi" })
            {
                // For a length of 300, the ASCII prefix is "300" and a 2-byte binary prefix is
                // 0x01 0x2C. For "hi", the prefix is "002" or 0x00 0x02.
                if (ascii)
                    stream.AddRange(Encoding.ASCII.GetBytes(s.Length.ToString().PadLeft(prefix, '0')));
                else
                    for (int i = prefix - 1; i >= 0; --i)
                        stream.Add((byte)(s.Length >> (8 * i)));
                stream.AddRange(Encoding.ASCII.GetBytes(s));
            }
            // The first chunk holds the prefix and 10 payload bytes, short of the big packet, so
            // nothing is complete yet.
            p.Add(stream.Take(prefix + 10).ToArray());
            Assert.False(p.HasFoundCompleteData());
            p.Add(stream.Skip(prefix + 10).ToArray());
            Assert.Equal(new[] { big, "hi" }, ReadAll(p));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(8)]
        public void VariedLengthDataProcessorRefusesOtherBinaryPrefixSizes(int prefix)
        {
            var p = new VariedLengthDataProcessor { IsAscii = false };
            // The setter rejects 0, 3 and 8 when IsAscii is false.
            Assert.ThrowsAny<Exception>(() => p.PacketSizeBytesCount = prefix);
        }
    }
}
