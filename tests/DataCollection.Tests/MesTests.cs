/*
 * Exercises MES_Api and the MES dialogs against a MesHttpServer that each test instance starts on
 * its own loopback port. The API tests call the upload and query methods directly and check the
 * JSON replies, whose "code" is 0 on success. The dialog tests open forms from a step's debug
 * buttons or build them directly, drive their controls, and then confirm through MES_Api what
 * reached the server. Modal dialogs are driven by a WinForms timer that fires inside the dialog's
 * own message loop, so the test body runs while PerformClick is still blocked.
 */
using MesServer;
using Newtonsoft.Json.Linq;
using RENNETEC;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;
using static DataCollection.Tests.TestSupport;

namespace DataCollection.Tests
{
    /// <summary>
    /// MES_Api和MES对话框，对着stubs/MesServer的替身MES服务器
    /// </summary>
    public class MesTests : IDisposable
    {
        /// <summary>
        /// Minimal concrete step whose component name "module" matches the component used by the
        /// uploads here, so dialogs opened from its debug buttons list and query module data.
        /// </summary>
        private class TestStep : SinglePlcTcsStep
        {
            public override Type StepProductType => typeof(Product);
            public override string ComponentName => "module";
        }

        private readonly MesHttpServer mServer;
        private readonly MES_Api mMes = new MES_Api();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets an empty server of its
        /// own. ServerRoot joins the loopback address, the port and the server's DefaultPath, and
        /// mMes and any step in the test share it.
        /// </summary>
        public MesTests()
        {
            int port = FreePort();
            mServer = new MesHttpServer(port);
            mServer.Start();
            mMes.ServerRoot = "http://127.0.0.1:" + port + MesHttpServer.DefaultPath;
        }

        /// <summary>
        /// Runs after each test and stops the server started in the constructor.
        /// </summary>
        public void Dispose()
        {
            mServer.Stop();
        }

        /// <summary>
        /// Uploads one successful weld record for a module, keyed by module_code, with a
        /// weld_current value.
        /// </summary>
        private static JObject Upload(MES_Api mes, string code, float current)
        {
            return mes.uploadStepData("module", "weld", true, new JObject { { "module_code", code }, { "weld_current", current } });
        }

        /// <summary>
        /// Searches the whole control tree by name. Single throws if the name matches no control or
        /// more than one, so a renamed control fails the test at once.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// 点击按钮打开模态对话框，在对话框的消息循环里操作它，然后关闭
        /// </summary>
        private static void ClickAndDrive<T>(Button button, Action<T> drive) where T : Form
        {
            // The exception thrown by drive is kept here. It is rethrown, with its original stack
            // trace, only after the dialog has closed and PerformClick has returned.
            ExceptionDispatchInfo? error = null;
            bool seen = false;
            // A WinForms timer ticks on the UI thread, including inside the modal dialog's own
            // message loop, which is the only place the test can reach the open dialog.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Polls every 50 ms until a form of type T is open; earlier ticks just return.
                    var form = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (form == null)
                        return;
                    // The timer is stopped before drive runs, so message boxes or clicks inside
                    // drive do not trigger a second pass over the same form.
                    timer.Stop();
                    seen = true;
                    try
                    {
                        drive(form);
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    // The form is closed even when drive failed, so ShowDialog returns and the
                    // test cannot hang.
                    form.Close();
                };
                timer.Start();
                // Blocks until the dialog it opens is closed by the tick handler. If no dialog
                // opens, it returns at once with seen still false.
                button.PerformClick();
            }
            // Fails when the button never opened a T.
            Assert.True(seen, typeof(T).Name + " not opened");
            error?.Throw();
        }

        /// <summary>
        /// 点击按钮并关闭它弹出的消息框；返回是否弹出了消息框
        /// </summary>
        private static bool ClickAndCloseMessageBox(Button button)
        {
            bool seen = false;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // A message box is recognised by its form's type being declared inside the
                    // MessageBox class.
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().DeclaringType == typeof(MessageBox));
                    if (box == null)
                        return;
                    timer.Stop();
                    seen = true;
                    box.Close();
                };
                timer.Start();
                // If the click shows no box, PerformClick returns, the timer is disposed without
                // having found one, and the method returns false.
                button.PerformClick();
            }
            return seen;
        }

        [Fact]
        public void UploadThenGetStepData()
        {
            // After the connection check, M1 is uploaded twice, the second time with 3.5.
            Assert.Equal(0, (int)mMes.CheckMesConnect()["code"]!);
            Assert.Equal(0, (int)Upload(mMes, "M1", 1.5f)["code"]!);
            Assert.Equal(0, (int)Upload(mMes, "M2", 2.5f)["code"]!);
            Assert.Equal(0, (int)Upload(mMes, "M1", 3.5f)["code"]!);
            // A record with no module_code is rejected with a non-zero code.
            Assert.NotEqual(0, (int)mMes.uploadStepData("module", "weld", true, new JObject { { "weld_current", 1 } })["code"]!);

            // With no field list or filter, getStepData returns one row, and it is expected to be
            // M2 even though M1 was uploaded last.
            var latest = (JArray)mMes.getStepData("module", "weld")["data"]!;
            Assert.Equal("M2", (string)latest.Single()["module_code"]!);
            // With a field list and a filter, only the two requested fields come back (Count of
            // 2), and the single M1 row holds the last value, 3.5.
            var m1 = (JArray)mMes.getStepData("module", "weld", "module_code,weld_current", "module_code='M1'")["data"]!;
            Assert.Equal(3.5, (double)m1.Single()["weld_current"]!);
            Assert.Equal(2, m1.Single().Count());
            // With false, sort field weld_current, start 0 and length -1, every row comes back in
            // ascending order of current: M2 (2.5) before M1 (3.5).
            var all = (JArray)mMes.getStepData("module", "weld", "module_code", "", false, "weld_current", 0, -1)["data"]!;
            Assert.Equal(new[] { "M2", "M1" }, all.Select(d => (string)d["module_code"]!));
        }

        [Fact]
        public void GroupDataBindMoveUnbind()
        {
            // Creates module records M1 to M3 to bind.
            foreach (var code in new[] { "M1", "M2", "M3" })
                Upload(mMes, code, 1);
            var reply = mMes.uploadGroupData("pack", "module", "P1", new[] { "M1", "M2" }, DateTime.Now, true, 1, 2, 3);
            Assert.Equal(0, (int)reply["code"]!);
            // Binding P2 to M3 and M1 fails while M1 belongs to P1. The whole request is rejected:
            // M3 still has no parent at the check below.
            Assert.NotEqual(0, (int)mMes.uploadGroupData("pack", "module", "P2", new[] { "M3", "M1" }, DateTime.Now, true, 1, 2, 3)["code"]!);

            // Returns the children of P1 in id order, with only module_code.
            var children = (JArray)mMes.getChildrenInfo("pack", "module", "P1", "module_code", "", false, "id", 0, -1)["data"]!;
            Assert.Equal(new[] { "M1", "M2" }, children.Select(d => (string)d["module_code"]!));
            Assert.Equal("P1", (string)mMes.getParentInfo("pack", "module", "M2")["data"]!.Single()["pack_code"]!);
            Assert.Empty(mMes.getParentInfo("pack", "module", "M3")["data"]!);

            // Moving P1's children to P9 leaves P1 empty and gives P9 both modules.
            Assert.Equal(0, (int)mMes.updateGroupParent("pack", "module", "P1", "P9", DateTime.Now)["code"]!);
            Assert.Empty(mMes.getChildrenInfo("pack", "module", "P1", length: -1)["data"]!);
            Assert.Equal(2, mMes.getChildrenInfo("pack", "module", "P9", length: -1)["data"]!.Count());

            // Unbinding M1 sets its parent_group_id back to 0. The unbound query then lists M1 and
            // M3 in id order, while M2 stays under P9.
            Assert.Equal(0, (int)mMes.unGroupParentID("module", "M1")["code"]!);
            var unbound = (JArray)mMes.getCompInfo("module", "module_code", "parent_group_id=0", false, "id", 0, -1)["data"]!;
            Assert.Equal(new[] { "M1", "M3" }, unbound.Select(d => (string)d["module_code"]!));
        }

        [Fact]
        public void RecordsAddGetUpdateAndTaskCount()
        {
            // Two module rows and one pack row, with "a" added before "c".
            var rows = new JArray
            {
                new JObject { { "comp_name", "module" }, { "item_name", "a" }, { "low_limit", 1 } },
                new JObject { { "comp_name", "pack" }, { "item_name", "b" }, { "low_limit", 2 } },
                new JObject { { "comp_name", "module" }, { "item_name", "c" }, { "low_limit", 3 } },
            };
            Assert.Equal(0, (int)mMes.AddRecordList("step_limits", rows)["code"]!);
            // Filtering on comp_name and sorting by id in descending order returns c then a, so
            // list[1] is a.
            var list = (JArray)mMes.GetRecordList("step_limits", "id,item_name", "comp_name='module'", true, "id", 0, -1)["data"]!;
            Assert.Equal(new[] { "c", "a" }, list.Select(d => (string)d["item_name"]!));
            // Updating by a's id succeeds; an id that matches no row (99) gives a non-zero code.
            Assert.Equal(0, (int)mMes.UpdateRecord("step_limits", new JObject { { "low_limit", 9 } }, "id=" + list[1]["id"])["code"]!);
            Assert.NotEqual(0, (int)mMes.UpdateRecord("step_limits", new JObject { { "low_limit", 9 } }, "id=99")["code"]!);
            var a = mMes.GetRecordList("step_limits", "*", "comp_name=module and item_name='a'")["data"]!.Single();
            Assert.Equal(9, (int)a["low_limit"]!);

            // UpdateTaskNum fails until StartTask has been called. After that, two increments
            // leave the count at 2 in the second reply.
            Assert.NotEqual(0, (int)mMes.UpdateTaskNum("module", 5, false)["code"]!);
            Assert.Equal(0, (int)mMes.StartTask(5)["code"]!);
            mMes.UpdateTaskNum("module", 5, false);
            var task = mMes.UpdateTaskNum("module", 5, true);
            Assert.Equal(2, (int)task["data"]!["count"]!);
        }

        [Fact]
        public void NoServerEachCallReturnsErrorAndIsLogged()
        {
            // Points at a free port where nothing listens, so every request fails to connect.
            var mes = new MES_Api { ServerRoot = "http://127.0.0.1:" + FreePort() + "/tomcat/get_step_data/" };
            // Today's log file, relative to the working directory, named by the date as
            // yyyy_MM_dd.
            string log = ".\\log\\log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt";
            Func<int> logged = () =>
            {
                JPLog.Instance.WriteLine("");
                // FileShare.ReadWrite lets the file be read while the logger may still hold it
                // open for writing. Only lines that carry the MES_API marker are counted.
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Split('\n').Count(l => l.Contains("MES_API: "));
            };
            int before = logged();
            // Calls each of the fifteen API methods once.
            var replies = new[]
            {
                mes.CheckMesConnect(), Upload(mes, "M1", 1),
                mes.uploadModuleWeight("module", "weight", true, new JObject(), 1),
                mes.getStepData("module", "weld"), mes.getCompInfo("module"),
                mes.uploadGroupData("pack", "module", "P1", new[] { "M1" }, DateTime.Now, true, 1, 1, 1),
                mes.getChildrenInfo("pack", "module", "P1"), mes.getParentInfo("pack", "module", "M1"),
                mes.updateGroupParent("pack", "module", "P1", "P2", DateTime.Now), mes.unGroupParentID("module", "M1"),
                mes.AddRecordList("r", new JArray()), mes.GetRecordList("r"), mes.UpdateRecord("r", new JObject()),
                mes.StartTask(1), mes.UpdateTaskNum("module", 1, false),
            };
            // A failed call returns code as the string MES_API_ERROR, not a number. Each call
            // writes exactly one marked log line, so the count rises by the number of calls.
            Assert.All(replies, r => Assert.Equal("MES_API_ERROR", (string)r["code"]!));
            Assert.Equal(before + replies.Length, logged());
        }

        [Fact]
        public void TestMesButtonUploadsStepData()
        {
            // Two steps: weld with one item, and glue with four items of four different types.
            var step = new TestStep();
            step.MesApi.ServerRoot = mMes.ServerRoot;
            var weld = new StepData("weld", "焊接");
            weld.AddItem("weld_current", "电流", "float", 0f);
            var glue = new StepData("glue", "涂胶");
            glue.AddItem("glue_weight", "胶重", "float", 0f);
            glue.AddItem("glue_count", "次数", "int", 0);
            glue.AddItem("glue_worker", "操作员", "string", "张三");
            glue.AddItem("glue_start", "开始时间", "datetime", new DateTime(2024, 1, 2, 3, 4, 5));
            step.StepList.Add(weld);
            step.StepList.Add(glue);

            string code = "";
            double weight = 0;
            int count = -1;
            var button = step.GuiDebugControls.OfType<Button>().Single(b => b.Text == "测试MES");
            ClickAndDrive<FormUploadStepData>(button, form =>
            {
                var grid = Find<DataGridView>(form, "gvData");
                Func<string[]> names = () => grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                // The grid lists the selected step's items followed by four fields the dialog adds
                // for time, device, worker and shift, so weld's 1 item gives 5 rows.
                Assert.Equal(new[] { "weld_current", "weld_time", "weld_device_id", "weld_worker_id", "weld_shift" }, names());

                Find<ComboBox>(form, "cboStepName").SelectedIndex = 1;
                // Switching to glue gives its 4 items plus the same 4 added fields, 8 rows in all.
                Assert.Equal(8, names().Length);
                Assert.Equal("glue_weight", names()[0]);
                // Generates a module code into txtCode. The values to be uploaded are read from
                // column 3 first so they can be compared with the stored row.
                Find<Button>(form, "btnGenCode").PerformClick();
                code = Find<TextBox>(form, "txtCode").Text;
                weight = (double)grid.Rows[0].Cells[3].Value;
                count = (int)grid.Rows[1].Cells[3].Value;
                Find<Button>(form, "btnUpload").PerformClick();
                // The request text includes the generated code, and the reply code is 0.
                Assert.Contains(code, Find<Control>(form, "txtReq").Text);
                Assert.Equal(0, (int)JObject.Parse(Find<Control>(form, "txtReply").Text)["code"]!);

                //内容不是数值，或未选中工序(如输入了不在列表中的名称)：提示而不上传
                Find<Control>(form, "txtReq").Text = "";
                grid.Rows[1].Cells[3].Value = "abc";
                Assert.True(ClickAndCloseMessageBox(Find<Button>(form, "btnUpload")));
                Find<ComboBox>(form, "cboStepName").SelectedIndex = -1;
                Assert.True(ClickAndCloseMessageBox(Find<Button>(form, "btnUpload")));
                // txtReq was emptied before these two attempts; it staying empty shows that
                // neither attempt produced a request.
                Assert.Equal("", Find<Control>(form, "txtReq").Text);
            });

            // Generated codes are ME followed by ten digits.
            Assert.Matches("^ME[0-9]{10}$", code);
            var row = mMes.getStepData("module", "glue", "*", "module_code='" + code + "'")["data"]!.Single();
            // The float weight is compared to 2 decimal places. The datetime comes back as
            // yyyy-MM-dd HH:mm:ss, and a glue_result of true was stored.
            Assert.Equal(weight, (double)row["glue_weight"]!, 2);
            Assert.Equal(count, (int)row["glue_count"]!);
            Assert.Equal("张三", (string)row["glue_worker"]!);
            Assert.Equal("2024-01-02 03:04:05", (string)row["glue_start"]!);
            Assert.True((bool)row["glue_result"]!);
        }

        [Fact]
        public void GroupDialogBindsSelectedChildrenAndMovesThem()
        {
            // M0 is bound to P0 beforehand, so the dialog's list of children to bind is expected
            // to hold only M1 to M3.
            foreach (var code in new[] { "M0", "M1", "M2", "M3" })
                Upload(mMes, code, 1);
            mMes.uploadGroupData("pack", "module", "P0", new[] { "M0" }, DateTime.Now, true, 1, 1, 1);

            // Shown modelessly; DoEvents lets queued messages such as its Load run before the
            // controls are used.
            using (var form = new FormUploadGroupData(mMes, "module", "pack"))
            {
                form.Show();
                Application.DoEvents();
                var list = Find<ListBox>(form, "listChildrenCodes");
                var reply = Find<Control>(form, "txtReply");
                Find<Button>(form, "btnGetChildrenCodes").PerformClick();
                Assert.Equal(new[] { "M1", "M2", "M3" }, list.Items.Cast<string>());

                Find<Button>(form, "btnGenParentCode").PerformClick();
                string parent = Find<TextBox>(form, "txtParentCode").Text;
                Assert.Matches("^ME[0-9]{10}$", parent);
                // Selecting indices 0 and 2 picks M1 and M3 for the new parent.
                list.SelectedIndex = 0;
                list.SetSelected(2, true);
                Find<Button>(form, "btnUploadGroup").PerformClick();
                Assert.Equal(0, (int)JObject.Parse(reply.Text)["code"]!);

                // The children shown for the new parent are exactly those two, in id order.
                Find<Button>(form, "btnGetChildrenInfo").PerformClick();
                var shown = (JArray)JObject.Parse(reply.Text)["data"]!;
                Assert.Equal(new[] { "M1", "M3" }, shown.Select(d => (string)d["module_code"]!));

                // Moves them to P9. This is checked after the dialog is gone by querying P9
                // directly.
                Find<TextBox>(form, "txtNewParentCode").Text = "P9";
                Find<Button>(form, "btnUpdateParent").PerformClick();
                Assert.Equal(0, (int)JObject.Parse(reply.Text)["code"]!);
                form.Close();
            }
            var moved = (JArray)mMes.getChildrenInfo("pack", "module", "P9", "module_code", "", false, "id", 0, -1)["data"]!;
            Assert.Equal(new[] { "M1", "M3" }, moved.Select(d => (string)d["module_code"]!));
        }

        [Fact]
        public void StepLimitsDialogLoadsAndSavesLimits()
        {
            // Two module rows and one pack row; the dialog for this step's component should list
            // only the module ones.
            mMes.AddRecordList("step_limits", new JArray
            {
                new JObject { { "comp_name", "module" }, { "step_name", "weld" }, { "item_name", "weld_current" }, { "low_limit", 1 }, { "up_limit", 5 } },
                new JObject { { "comp_name", "pack" }, { "step_name", "glue" }, { "item_name", "glue_weight" }, { "low_limit", 2 }, { "up_limit", 6 } },
                new JObject { { "comp_name", "module" }, { "step_name", "weld" }, { "item_name", "weld_voltage" }, { "low_limit", 10 }, { "up_limit", 20 } },
            });
            var step = new TestStep();
            step.MesApi.ServerRoot = mMes.ServerRoot;
            var button = step.GuiDebugControls.OfType<Button>().Single(b => b.Text == "上下限设置");
            ClickAndDrive<FormStepLimits>(button, form =>
            {
                var grid = Find<DataGridView>(form, "gridLimits");
                // Column 2 holds item names, and columns 3 and 4 hold the low and up limits, as
                // the saved values show.
                Assert.Equal(new[] { "weld_current", "weld_voltage" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[2].Value));
                grid.Rows[1].Cells[3].Value = "12.5";
                grid.Rows[1].Cells[4].Value = "abc";
                Assert.True(ClickAndCloseMessageBox(Find<Button>(form, "btnSave"))); //不是数值：提示，哪一行都不保存
                // Checked on the server: the low limits are still 1 and 10, so the valid 12.5 from
                // the same row was held back too.
                Assert.Equal(new[] { 1.0, 10.0 }, mMes.GetRecordList("step_limits", "*", "comp_name='module'", false, "id", 0, -1)["data"]!.Select(d => (double)d["low_limit"]!));
                grid.Rows[1].Cells[4].Value = "18";
                Find<Button>(form, "btnSave").PerformClick();
                // The reply text gets one line with code 0 per saved row. Both rows are saved, not
                // only the edited one.
                Assert.Equal(2, Find<Control>(form, "txtReply").Text.Split('\n').Count(l => l.Contains("\"code\": 0")));
            });

            var saved = mMes.GetRecordList("step_limits", "*", "comp_name='module'", false, "id", 0, -1)["data"]!;
            // Row 0 keeps 1 and 5; row 1 now has 12.5 and 18.
            Assert.Equal(new[] { 1.0, 12.5 }, saved.Select(d => (double)d["low_limit"]!));
            Assert.Equal(new[] { 5.0, 18.0 }, saved.Select(d => (double)d["up_limit"]!));
        }
    }
}
