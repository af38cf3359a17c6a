/*
 * Checks the TcsStep base through the minimal Station subclass. The areas covered are starting and
 * stopping devices when one fails, event raising and product lookups, WinForms control building
 * for the normal and debug panels, and CSV output. Devices receive the step and the debug flag
 * when work starts. They report through DeviceStatusChanged and NewMsgArrived, and the tests
 * collect both in arrival order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DataCollection.Tests
{
    public class TcsStepTests
    {
        private class Station : TcsStep
        {
            public override Type StepProductType => typeof(Product);
            public override string ComponentName => "测试工位";
        }

        /// <summary>
        /// Counts its opens and closes, and throws from Open when Fail is set.
        /// </summary>
        private class FakeDevice : Device
        {
            public bool Fail;
            public int Opened, Closed;
            public override void Open()
            {
                if (Fail) throw new InvalidOperationException("打开失败");
                Opened++;
            }
            public override void Close() => Closed++;
        }

        [Fact]
        public void StartWorkingOpensDevicesAndStopWorkingClosesThem()
        {
            var step = new Station();
            var bad = new FakeDevice { Name = "bad", Fail = true };
            var good = new FakeDevice { Name = "good" };
            var plc = new HslOmronFinsPLC { Name = "plc" };
            step.StepDevices.AddRange(new Device[] { bad, good, plc });
            var msgs = new List<StepMsgEventArgs>();
            var changed = new List<object>();
            step.NewMsgArrived = (o, e) => msgs.Add(e);
            step.DeviceStatusChanged = (o, e) => changed.Add(o);

            // StartWorking(true) marks every device as debug and ties it to the step. The
            // exception from bad becomes an Error message, and good and the PLC are still opened.
            step.StartWorking(true);
            Assert.True(step.IsWorking);
            Assert.All(step.StepDevices, d => Assert.True(d.IsDebugMode && d.WorkingStep == step));
            Assert.Equal(1, good.Opened);
            Assert.Equal("IO检测中", plc.Status);
            Assert.True(plc.IsWorking);
            // Only devices that opened report a status change, in list order, so bad is absent.
            Assert.Equal(new object[] { good, plc }, changed);
            Assert.Equal("开始运行", msgs[0].Message);
            Assert.Contains(msgs, m => m.MsgType == StepMsgType.Error && m.Message == "打开失败");

            // Cleared so that only the notifications from stopping are compared.
            changed.Clear();
            step.StopWorking();
            Assert.False(step.IsWorking);
            // StopWorking closes every device, including the one that failed to open, and all
            // three report a change.
            Assert.Equal(new[] { 1, 1 }, new[] { bad.Closed, good.Closed });
            Assert.False(plc.IsWorking);
            Assert.Equal(new object[] { bad, good, plc }, changed);
            Assert.Equal("停止运行", msgs.Last().Message);
        }

        [Fact]
        public void EmitCallsReachHandlersAndFindCallsLookUp()
        {
            var step = new Station();
            var got = new List<string>();
            step.NewStepProductArrived = (o, e) => got.Add("new " + ((Product)o).Code);
            step.StepProductStatusChanged = (o, e) => got.Add("status " + ((Product)o).Code);
            step.NewStepRepoArrived = (o, e) => got.Add("repo " + ((Repo)o).Rep);
            step.StepRepoDataChanged = (o, e) => got.Add("repodata " + ((Repo)o).Rep);
            var p = new Product { Code = "A1", Site = "S1", Status = 2 };
            var r = new Repo { Rep = "R1" };
            step.EmitNewProduct(p);
            step.EmitProductStatusChanged(p);
            step.EmitNewRepo(r);
            step.EmitRepoDataChanged(r);
            Assert.Equal(new[] { "new A1", "status A1", "repo R1", "repodata R1" }, got);

            step.Products.Add(new Product { Code = "A0", Site = "S1", Status = 1 });
            step.Products.Add(p);
            step.StepList.Add(new StepData("weld", "焊接"));
            // Both products are at S1. The status selects p, and FindProductByStatus(2) skips A0,
            // whose status is 1.
            Assert.Same(p, step.FindProductBySiteAndStatus("S1", 2));
            Assert.Null(step.FindProductBySiteAndStatus("S2", 2));
            Assert.Same(p, step.FindProductByCode("A1"));
            Assert.Null(step.FindProductByCode("X"));
            Assert.Same(p, step.FindProductByStatus(2));
            Assert.Null(step.FindProductByStatus(9));
            Assert.Equal("焊接", step.FindStepDataByName("weld")?.Caption);
            Assert.Null(step.FindStepDataByName("x"));
        }

        [Fact]
        public void AddCallsFillGuiAndDebugControls()
        {
            var step = new Station();
            int changes = 0;
            EventHandler h = (o, e) => changes++;
            step.AddButton("开始", h);
            // Passing true as the last argument sends a control to GuiDebugControls instead of
            // GuiControls.
            step.AddButton("调试", h, true);
            var cb = step.AddCheckBox("自动", h);
            step.AddCheckBox("模拟", h, true);
            var combo = step.AddComboBox("型号", h);
            var tb = step.AddTextbox("条码");
            var dtb = step.AddTextbox("地址", true);
            step.AddPlaceHolder();
            step.AddSeperator();
            Func<List<Control>, string> show = l => string.Join(",", l.Select(c => c.GetType().Name + ":" + c.Text));
            // The combo box and the textbox each get a caption Label in front, which puts them at
            // indexes 3 and 5. The placeholder and the separator together add three empty Labels.
            Assert.Equal("Button:开始,CheckBox:自动,Label:型号,ComboBox:,Label:条码,TextBox:,Label:,Label:,Label:", show(step.GuiControls));
            Assert.Equal("Button:调试,CheckBox:模拟,Label:地址,TextBox:", show(step.GuiDebugControls));
            Assert.Same(cb, step.GuiControls[1]);
            Assert.Same(combo, step.GuiControls[3]);
            Assert.Same(tb, step.GuiControls[5]);
            Assert.Same(dtb, step.GuiDebugControls[3]);
            // Adding an item fires nothing. The single change counted comes from the selection.
            combo.Items.Add("A");
            combo.SelectedIndex = 0;
            Assert.Equal(1, changes);
        }

        [Fact]
        public void WriteProductToCsvAppendsLinesUnderOneHeader()
        {
            //TcsStep在程序目录下的data目录中按日期写CSV
            string dir = new FileInfo(Application.ExecutablePath).DirectoryName;
            string file = dir + "\\data\\" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
            // Deleting first makes the header check start from a missing file.
            File.Delete(file);
            try
            {
                var time = new DateTime(2026, 1, 2, 3, 4, 5);
                // Two separate Station instances write to the same file, and the header must
                // appear only once.
                new Station().WriteProductToCsv(new Product { Id = 1, Code = "C1", Status = 1, Site = "S,1", CreatedTime = time });
                new Station().WriteProductToCsv(new Product { Id = 2, Code = "C\"2", Status = 2, Site = "S2", CreatedTime = time });
                var lines = File.ReadAllLines(file);
                const string header = "创建时间,编号,条码,状态,工位";
                Assert.Equal(header, lines[0]);
                Assert.Single(lines, l => l == header);
                // A Site containing a comma is quoted. In the next line, a Code with a quote has
                // the quote doubled and the field quoted.
                Assert.Contains(time + ",1,C1,1,\"S,1\"", lines);
                Assert.Contains(time + ",2,\"C\"\"2\",2,S2", lines);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
