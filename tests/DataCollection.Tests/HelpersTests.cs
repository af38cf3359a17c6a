/*
 * Checks the helper classes against plain expectations. These cover JPIO edge callbacks, settings
 * written through JPConfig into an exe's config file, JPLog lines, JSON round trips, and MC_2000T2
 * frames, whose checksums are recomputed with the local Crc.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RENNETEC;
using Xunit;

namespace DataCollection.Tests
{
    public class HelpersTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void JPIOFiresEachEdgeOnce(bool async)
        {
            var io = new JPIO();
            var reg = new JPIO.JPIO_Handle_Reg();
            var log = new ConcurrentQueue<string>();
            reg.AddJPioList(0x04, b => log.Enqueue("set" + b), b => log.Enqueue("reset" + b));
            // The values trace as follows. 0x04 raises bit 0x04 and gives set4. 0x05 keeps that
            // bit set, so nothing fires. 0x01 clears it and gives reset4. 0x00 changes nothing.
            // 0x04 raises it again. The counts are the running totals expected after each step.
            byte[] values = { 0x00, 0x04, 0x05, 0x01, 0x00, 0x04 };
            int[] counts = { 0, 1, 1, 2, 2, 3 };
            for (int i = 0; i < values.Length; i++)
            {
                if (async) io.CheckIOAsync(reg, values[i]); else io.CheckIO(reg, values[i]);
                // The async path may call back on another thread, so each step waits up to two
                // seconds for its count.
                Assert.True(SpinWait.SpinUntil(() => log.Count >= counts[i], 2000));
            }
            // The short pause lets any late extra callback arrive, so that the exact comparison
            // below would catch a duplicate.
            Thread.Sleep(50);
            Assert.Equal(new[] { "set4", "reset4", "set4" }, log);
        }

        [Fact]
        public void JPConfigSettingsAreSavedInTheExeConfiguration()
        {
            //默认打开程序所在目录的配置，与工作目录无关
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                Assert.Equal("", JPConfig.GetSetting("line"));
            }
            finally
            {
                // The working directory is restored because JPLog's check further down opens its
                // log through a relative path.
                Environment.CurrentDirectory = cwd;
            }

            //这里指向临时目录中程序的副本
            string dir = Path.Combine(Path.GetTempPath(), "jpconfig_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "station.exe"), old = JPConfig.fileName;
            // A copy of the app's assembly gives OpenExeConfiguration a real exe. The settings
            // then go to a station.exe.config in the temp folder.
            File.Copy(typeof(HM_.Form1).Assembly.Location, exe);
            // fileName is static state. The finally block restores it, so that later code does not
            // point at the deleted folder.
            JPConfig.fileName = exe;
            try
            {
                Assert.Equal("", JPConfig.GetSetting("line"));
                JPConfig.AddSetting("line", "1");
                Assert.Equal("1", JPConfig.GetSetting("line"));
                JPConfig.UpdateSetting("line", "2");
                // UpdateSetting on a key that does not exist yet, "site", adds it. This is shown
                // by the read-back and by the file text.
                JPConfig.UpdateSetting("site", "3");
                var settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
                Assert.Equal(new[] { "2", "3" }, new[] { settings["line"].Value, JPConfig.GetSetting("site") });
                Assert.Contains("key=\"site\" value=\"3\"", File.ReadAllText(exe + ".config"));
            }
            finally
            {
                JPConfig.fileName = old;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void JPLogWritesTimeStampedLinesToTheDaysLog()
        {
            string id = Guid.NewGuid().ToString("N");
            // WriteInfo returns the line it wrote, prefixed with a millisecond time stamp. Given
            // no arguments, as on the next line, "{x}" stays literal text.
            string info = JPLog.Instance.WriteInfo("a{0}b", id);
            JPLog.Instance.WriteInfo(id + "{x}");
            JPLog.Instance.WriteLine("line" + id);
            string file = ".\\log\\log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt";
            string[] lines;
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                lines = r.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Matches(@"^\[\d\d:\d\d:\d\d\.\d{3}\] a" + id + "b$", info);
            Assert.Contains(info, lines);
            Assert.Single(lines, l => l.EndsWith("] " + id + "{x}"));
            Assert.Contains("line" + id, lines);
            // Each byte becomes two uppercase hex digits and a space, including after the last
            // byte.
            Assert.Equal("00 0A FF ", JPLog.byteToString(new byte[] { 0, 10, 255 }));
        }

        [Fact]
        public void JsonFileAndJsonHelperRoundTrip()
        {
            var p = new Product { Code = "A", Status = 3, CreatedTime = new DateTime(2026, 1, 2, 3, 4, 5) };
            string json = JsonHelper.SerializeObject(p);
            string name = "json_" + Guid.NewGuid().ToString("N") + ".json";
            var file = new JsonFile(name);
            try
            {
                file.JsonFileSave(json);
                var back = JsonHelper.DeserializeJsonToObject<Product>(file.JsonFileLoad());
                Assert.Equal(new object[] { "A", 3, p.CreatedTime }, new object[] { back.Code, back.Status, back.CreatedTime });
            }
            finally
            {
                // JsonFile keeps its file under Application.StartupPath, so that is where it is
                // deleted.
                File.Delete(Application.StartupPath + "\\" + name);
            }
            var list = JsonHelper.DeserializeJsonToList<Product>("[" + json + "," + json + "]");
            Assert.Equal(new[] { "A", "A" }, list.Select(x => x.Code));
            Assert.Equal(3, JsonHelper.DeserializeAnonymousType(json, new { Code = "", Status = 0 }).Status);
            Assert.Equal("A", (string)JsonHelper.GetJObject(json)["Code"]);
        }

        //CRC-16 (多项式0x1021，初值0)
        private static int Crc(byte[] d, int n)
        {
            // Each byte is XORed into the high byte and then shifted out bit by bit. The mask
            // keeps c at 16 bits.
            int c = 0;
            for (int i = 0; i < n; i++)
            {
                c ^= d[i] << 8;
                for (int j = 0; j < 8; j++) c = ((c & 0x8000) != 0 ? (c << 1) ^ 0x1021 : c << 1) & 0xFFFF;
            }
            return c;
        }

        [Fact]
        public void MC2000T2FramesCarryValueLengthAndCrc()
        {
            string value = "AB12";
            var mc = new MC_2000T2();
            //设备的固定命令验证CRC算法
            Assert.Equal(0xDBF9, Crc(mc.startCarveCmd, 5));
            Assert.Equal(0x4AD0, Crc(mc.startCarveCmd2, 5));
            var frames = new[] { mc.GenCodeAndChar(value), mc.GenFileCMD(0x102, 3, 4, 5, value, 1), mc.GenFileCMD(0x102, 3, 4, 5, value, 2) };
            foreach (var f in frames)
            {
                // Every frame stores its total length in byte 2. Its last two bytes hold the CRC
                // of all bytes before them, high byte first.
                int n = f.Length;
                Assert.Equal(n, f[2]);
                Assert.Equal(Crc(f, n - 2), (f[n - 2] << 8) | f[n - 1]);
                Assert.Contains(value, Encoding.ASCII.GetString(f));
            }
            // The expected 2 and 1 are the low and high bytes of 0x102, followed by 3 and 0.
            Assert.Equal(new byte[] { 2, 1, 3, 0 }, frames[1].Skip(22).Take(4));
            Assert.Contains("DMS(" + value + ")", Encoding.ASCII.GetString(frames[2]));
        }
    }
}
