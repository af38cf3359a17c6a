/*
 * Runs each serial device class against a simulator behind a pseudo-terminal. The simulator is
 * either a device object such as Rm3545Meter or OcvMeter that answers with the values given to its
 * constructor, or a bare PtyLine on which the test itself plays the device through AnswerInPieces.
 * The tests check the parsed readings and the Status strings after Open and Close, and debug mode
 * without a port. They also cover replies that arrive in several pieces, fetches that get no
 * answer, and how each class reports a port that cannot be opened: some throw, some only set
 * Status.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RENNETEC;
using SerialDevices;
using Xunit;
using static DataCollection.Tests.TestSupport;

namespace DataCollection.Tests
{
    // 串口设备在虚拟串口(pty)上对着 stubs/SerialDevices 的设备替身运行；需要 LD_PRELOAD 了 ptyshim.so
    public class SerialTests
    {
        /// <summary>
        /// A path that names no serial device, so opening it fails.
        /// </summary>
        private const string MissingPort = "/dev/no-such-serial-port";

        /// <summary>
        /// Concrete step used only as the WorkingStep that receives the OCV error message.
        /// </summary>
        private class OcvStep : TcsStep
        {
            public override Type StepProductType => typeof(Product);
            public override string ComponentName => "OCV工位";
        }

        [Fact]
        public void HiokiRm3545FetchesMeterValueAndTimerTicksUntilClosed()
        {
            using (var meter = new Rm3545Meter(0.012345m))
            {
                var hioki = new HiokiRm3545();
                Assert.True(hioki.OpenHiokiRm3545(meter.PortName, 9600));
                // 13 bytes is exactly the meter's reply "1.23450E-02" followed by CR LF.
                string reply = Encoding.ASCII.GetString(hioki.GetFetchResult(13));
                Assert.Equal("1.23450E-02\r\n", reply);
                Assert.Equal(0.012345m, hioki.ChangeDataToD(reply));
                meter.Ohms = 2.5m;
                Assert.Equal(2.5m, hioki.ChangeDataToD(Encoding.ASCII.GetString(hioki.GetFetchResult(13))));
                // An overflow reply parses as 0, and a reply that is not a number parses as 10000.
                Assert.Equal(0m, hioki.ChangeDataToD("+OF.0000"));
                Assert.Equal(10000m, hioki.ChangeDataToD("ERROR"));

                int ticks = 0;
                object? state = null;
                // The callback receives the timer state, which the test expects to be the
                // SerialPort.
                hioki.tTimerEvent = s => { state = s; Interlocked.Increment(ref ticks); };
                hioki.CheckTimerInit(20);
                Assert.True(WaitFor(() => ticks >= 3));
                // After close, 100 ms lets a tick already under way finish; the count must then
                // stay the same for 200 ms.
                hioki.CheckTimerClose();
                Thread.Sleep(100);
                int stopped = ticks;
                Thread.Sleep(200);
                Assert.Equal(stopped, ticks);
                Assert.IsType<SerialPort>(state);
                hioki.CloseHiokiRm3545();
            }
        }

        [Fact]
        public void Ocv2FetchesResistanceAndVoltageFromMeter()
        {
            using (var meter = new OcvMeter(0.3115f, 3.21f))
            {
                var ocv = new Rs232Ocv2 { ComPort = meter.PortName };
                ocv.Open();
                Assert.Equal("已连接", ocv.Status);
                Assert.True(ocv.IsWorking);
                // FetchResult parses the resistance and the voltage from one reply. The values are
                // compared to 4 decimals because they pass through float.
                Assert.True(ocv.FetchResult(500));
                Assert.Equal(0.3115, ocv.Resitance, 4);
                Assert.Equal(3.21, ocv.Voltage, 4);
                ocv.Close();
                Assert.Equal("断开连接", ocv.Status);
                Assert.False(ocv.IsWorking);
            }
        }

        [Fact]
        public void Ocv2InDebugModeGivesItsValuesWithoutPort()
        {
            // Debug mode opens without a port and fetches the fixed values 100 and 3.3.
            var ocv = new Rs232Ocv2 { IsDebugMode = true };
            ocv.Open();
            Assert.Equal("已连接", ocv.Status);
            Assert.True(ocv.FetchResult(500));
            Assert.Equal(100f, ocv.Resitance);
            Assert.Equal(3.3f, ocv.Voltage);
            ocv.Close();
            Assert.Equal("断开连接", ocv.Status);
        }

        [Fact]
        public void ThicknessFetchesGaugeReading()
        {
            using (var gauge = new ThicknessGauge(1.234m))
            {
                var thickness = new Rs232Thickness { ComPort = gauge.PortName };
                thickness.Open();
                Assert.Equal("已连接", thickness.Status);
                Assert.True(thickness.FetchResult(500));
                Assert.Equal("1.234", thickness.Thickness);
                thickness.Close();
                Assert.Equal("断开连接", thickness.Status);
            }
        }

        [Fact]
        public void UwWeldGetsControlAndFetchesPower()
        {
            using (var welder = new UwWelder(1.5m))
            {
                var uw = new UwWeldDevice { ComPort = welder.PortName };
                uw.Open();
                Assert.Equal("已连接", uw.Status);
                // GetControl is called, and succeeds, before the fetch. The power 1.5 comes back
                // formatted as 01.50.
                Assert.True(uw.GetControl());
                Assert.True(uw.FetchResult(1000));
                Assert.Equal("01.50", uw.Power);
                uw.Close();
                Assert.Equal("断开连接", uw.Status);
            }
        }

        [Fact]
        public void ModbusWeightFetchesGrossAndNetWeight()
        {
            using (var scale = new ModbusScale(123456, -2000))
            {
                var weight = new ModbusRtuWeightDevice { ComPort = scale.PortName };
                weight.Open();
                Assert.Equal("已连接", weight.Status);
                Assert.True(weight.FetchResult(500));
                // Gross and net are signed, as -2000 shows.
                Assert.Equal(123456, weight.GrossWeight);
                Assert.Equal(-2000, weight.NetWeight);
                weight.Close();
                Assert.Equal("断开连接", weight.Status);
            }
        }

        [Fact]
        public void JPSerialPortSendsRequestsAndReadsLinesAndBytes()
        {
            using (var meter = new OcvMeter(1f, 2f))
            {
                var port = new JPSerialPort(meter.PortName, 9600, 1000);
                // Before Open, SendRequest returns an empty string instead of throwing.
                Assert.Equal("", port.SendRequest(":read?\r\n"));
                Assert.True(port.Open());
                Assert.Equal("1.0000E+0,2.0000E+0", port.SendRequest(":read?\r\n"));
                meter.Voltage = 4f;
                // Send and ReadLine split the same exchange into two calls, and ReadLine drops the
                // line ending.
                port.Send(":read?\r\n");
                Assert.Equal("1.0000E+0,4.0000E+0", port.ReadLine());
                port.Close();
            }
            using (var scale = new ModbusScale(0x00FF12FF, -1))
            {
                // Uses even parity, with byte requests framed by ModbusScale.WithCrc. Gross
                // 0x00FF12FF and net -1 appear big-endian in the 8 data bytes as 00 FF 12 FF and
                // FF FF FF FF.
                var port = new JPSerialPort(scale.PortName, 9600, 1000, Parity.Even);
                port.Open();
                var reply = new byte[13];
                Assert.Equal(7, port.SendRequest(ModbusScale.WithCrc(1, 3, 0, 80, 0, 4), ref reply));
                Assert.Equal(ModbusScale.WithCrc(1, 3, 8, 0, 0xFF, 0x12, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF), reply);
                port.SendBytes(ModbusScale.WithCrc(1, 3, 0, 82, 0, 2));
                reply = new byte[9];
                Assert.Equal(5, port.ReadBytes(ref reply, 1000));
                Assert.Equal(new byte[] { 1, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 0xFB, 0xA7 }, reply);
                port.Close();
            }
        }

        [Fact]
        public async Task ScannerAndLaserGaugeOpenAndCloseOnLine()
        {
            using (var line = new PtyLine())
            {
                var scanner = new HoneywellScanner { ComPort = line.PortName };
                scanner.Open();
                Assert.Equal("已连接", scanner.Status);
                scanner.Close();
                Assert.Equal("断开连接", scanner.Status);

                var gauge = new KeyenceLKG3000 { PortName = line.PortName, TimeoutMs = 100 };
                gauge.Open();
                Assert.Equal("已连接", gauge.Status);
                // 发出测量命令 M1；应答只经 DataReceived 到达，Mono 不触发它，等满超时后得 0
                Assert.Equal(0f, await gauge.FetchResult());
                // The line shows the command the gauge sent.
                Assert.Equal("M1\r", Encoding.ASCII.GetString(line.Read(1000)));
                gauge.Close();
                Assert.Equal("断开连接", gauge.Status);
                Assert.Equal(0f, await gauge.FetchResult()); //未打开时得到提示文字而非数值
            }
        }

        //作为设备：等收到命令后把应答分两段发出，如同串口上分几次到达
        private static void AnswerInPieces(PtyLine line, string command, byte[] reply)
        {
            // Accumulates reads until the command appears, since the command can itself arrive in
            // pieces. An empty read after 2 s fails the assert inside the task, and the failure
            // surfaces through device.Wait.
            string got = "";
            while (!got.Contains(command))
            {
                byte[] data = line.Read(2000);
                Assert.NotEmpty(data);
                got += Encoding.ASCII.GetString(data);
            }
            // Writes the first 5 bytes, pauses 100 ms, then writes the rest, so a reader that
            // stops at the first chunk gets a short reply.
            line.Write(reply.Take(5).ToArray());
            Thread.Sleep(100);
            line.Write(reply.Skip(5).ToArray());
        }

        [Fact]
        public void RepliesArrivingInPiecesAreReadWhole()
        {
            using (var line = new PtyLine())
            {
                var port = new JPSerialPort(line.PortName, 9600, 1000);
                port.Open();
                var device = Task.Run(() => AnswerInPieces(line, "R", Encoding.ASCII.GetBytes("ABCDEF")));
                port.Send("R\r\n");
                // Read(6) has to gather both pieces.
                Assert.Equal("ABCDEF", Encoding.ASCII.GetString(port.Read(6)));
                device.Wait();
                port.Close();

                var thickness = new Rs232Thickness { ComPort = line.PortName };
                thickness.Open();
                device = Task.Run(() => AnswerInPieces(line, "M0", Encoding.ASCII.GetBytes("+ 1.234 \r\n")));
                Assert.True(thickness.FetchResult(500));
                Assert.Equal("+1.234", thickness.Thickness); //去掉空格
                device.Wait();
                thickness.Close();

                var uw = new UwWeldDevice { ComPort = line.PortName };
                uw.Open();
                // The frame starts with STX and is padded with '0' to 73 characters; the fetch
                // reads 02.75 from it.
                var frame = Encoding.ASCII.GetBytes("\u000201RFNI0002.75".PadRight(73, '0'));
                device = Task.Run(() => AnswerInPieces(line, "RFNI", frame));
                Assert.True(uw.FetchResult(1000));
                Assert.Equal("02.75", uw.Power);
                device.Wait();
                uw.Close();
            }
        }

        [Fact]
        public void Ocv2ReadsSpacedReplyAndFailsOnOneThatIsNoNumber()
        {
            using (var line = new PtyLine())
            {
                var ocv = new Rs232Ocv2 { ComPort = line.PortName };
                ocv.Open();
                // Spaces after the signs are removed before parsing, so "+ 311.5e-3" gives 0.3115.
                var device = Task.Run(() => AnswerInPieces(line, ":read?", Encoding.ASCII.GetBytes("+ 311.5e-3, + 3.21e+0\r\n")));
                Assert.True(ocv.FetchResult(500));
                Assert.Equal(0.3115, ocv.Resitance, 4);
                Assert.Equal(3.21, ocv.Voltage, 4);
                device.Wait();
                device = Task.Run(() => AnswerInPieces(line, ":read?", Encoding.ASCII.GetBytes("ERR,3.21e+0\r\n")));
                Assert.False(ocv.FetchResult(500)); //不是数值时不当作0成功
                device.Wait();
                ocv.Close();
            }
        }

        [Fact]
        public void NoAnswerFailsTheFetch()
        {
            using (var line = new PtyLine())
            {
                var weight = new ModbusRtuWeightDevice { ComPort = line.PortName };
                weight.Open();
                // No device answers, so the fetch fails after its 500 ms timeout.
                Assert.False(weight.FetchResult(500));
                weight.Close();

                var uw = new UwWeldDevice { ComPort = line.PortName };
                uw.Open();
                var control = Task.Run(() => uw.GetControl());
                // GetControl runs on a task, so a hang would show up as the 5 s wait failing
                // rather than blocking the test.
                Assert.True(control.Wait(5000)); //不回复时不会一直等待
                Assert.False(control.Result);
                Assert.False(uw.FetchResult(200));
                uw.Close();

                var port = new JPSerialPort(line.PortName, 9600, 200);
                port.Open();
                var reply = new byte[4];
                // JPSerialPort reports a missing answer by throwing TimeoutException instead of
                // returning false.
                Assert.Throws<TimeoutException>(() => port.ReadBytes(ref reply, 200));
                port.Close();
            }
        }

        [Fact]
        public void MissingPortFailsAsEachDeviceReports()
        {
            // Each class reports the failure in its own way: HiokiRm3545 and JPSerialPort throw
            // with fixed messages.
            var e = Assert.Throws<Exception>(() => new HiokiRm3545().OpenHiokiRm3545(MissingPort, 9600));
            Assert.StartsWith("打开阻坑测试仪失败" + MissingPort, e.Message);
            Assert.Equal("无法打开串口", Assert.Throws<Exception>(() => new JPSerialPort(MissingPort, 9600, 100).Open()).Message);

            var msgs = new List<string>();
            var step = new OcvStep();
            step.NewMsgArrived = (o, a) => msgs.Add(a.Message);
            // Rs232Ocv2 does not throw. It sets Status and sends one message, prefixed with its
            // Name, through WorkingStep's NewMsgArrived.
            var ocv = new Rs232Ocv2 { Name = "OCV", ComPort = MissingPort, WorkingStep = step };
            ocv.Open();
            Assert.Equal("连接失败", ocv.Status);
            Assert.False(ocv.IsWorking);
            Assert.StartsWith("OCV遇到错误", Assert.Single(msgs));

            var thickness = new Rs232Thickness { ComPort = MissingPort };
            thickness.Open();
            Assert.Equal("连接失败", thickness.Status);

            // UwWeldDevice both throws and sets Status.
            var uw = new UwWeldDevice { ComPort = MissingPort };
            Assert.StartsWith("打开联赢激光器失败", Assert.Throws<Exception>(() => uw.Open()).Message);
            Assert.Equal("连接失败", uw.Status);

            var weight = new ModbusRtuWeightDevice { ComPort = MissingPort };
            weight.Open();
            Assert.Equal("连接失败", weight.Status);

            var scanner = new HoneywellScanner { ComPort = MissingPort };
            scanner.Open();
            // The scanner's Status ends with a trailing space, and the gauge's adds the error
            // after a colon.
            Assert.Equal("连接失败 ", scanner.Status);
            var gauge = new KeyenceLKG3000 { PortName = MissingPort };
            gauge.Open();
            Assert.StartsWith("连接失败: ", gauge.Status);
        }
    }
}
