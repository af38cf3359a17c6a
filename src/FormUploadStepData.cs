/*
 * Lets a user fill in and upload one process step's data for a barcode to the MES. On load the
 * combo box gets the step captions in mSteps order, so a combo index is also an index into mSteps.
 * Choosing a step rebuilds the grid from that step's items and then four common rows. Upload turns
 * the rows into a JObject keyed by the name column, converts each value by the type column, adds
 * the barcode, shows the request in txtReq and the reply in txtReply.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DataCollection
{
    public partial class FormUploadStepData : Form
    {
        private MES_Api mMes;
        private List<StepData> mSteps;
        private string mCompName = "";

        public FormUploadStepData(string compName, MES_Api mes, List<StepData> steps)
        {
            mCompName = compName;
            mMes = mes;
            mSteps = steps;
            InitializeComponent();
        }

        /// <summary>
        /// Appends four rows after the step's own items, each named with the step name as prefix,
        /// so step "weld" gives "weld_time", "weld_device_id" and so on.
        /// </summary>
        private void AddCommonStepData(StepData step)
        {
            //+_time  2019-12-26 15:35:09 时间 datetime
            var row = gvData.Rows.Add();
            gvData.Rows[row].Cells[0].Value = step.Name + "_time";
            gvData.Rows[row].Cells[1].Value = "时间";
            gvData.Rows[row].Cells[2].Value = "datetime";
            // The time is taken when the step is selected, not at upload, in the same format used
            // for datetime items.
            gvData.Rows[row].Cells[3].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            //+_device_id	1	设备Id	int
            row = gvData.Rows.Add();
            gvData.Rows[row].Cells[0].Value = step.Name + "_device_id";
            gvData.Rows[row].Cells[1].Value = "设备Id";
            gvData.Rows[row].Cells[2].Value = "int";
            gvData.Rows[row].Cells[3].Value = 1;

            //+_worker_id	1	工号	int
            row = gvData.Rows.Add();
            gvData.Rows[row].Cells[0].Value = step.Name + "_worker_id";
            gvData.Rows[row].Cells[1].Value = "工号";
            gvData.Rows[row].Cells[2].Value = "int";
            gvData.Rows[row].Cells[3].Value = 1;

            //+_shift	1	班次	int
            row = gvData.Rows.Add();
            gvData.Rows[row].Cells[0].Value = step.Name + "_shift";
            gvData.Rows[row].Cells[1].Value = "班次";
            gvData.Rows[row].Cells[2].Value = "int";
            gvData.Rows[row].Cells[3].Value = 1;
        }

        private void btnGenCode_Click(object sender, EventArgs e)
        {
            Random rnd = new Random();
            // Same barcode rule as the group form: the first and last characters of mCompName in
            // upper case plus ten random digits, so mCompName must be non-empty.
            string code = mCompName.First().ToString() + mCompName.Last().ToString();
            code = code.ToUpper();

            for (int i = 0; i < 10; i++)
            {
                code += rnd.Next(10);
            }

            txtCode.Text = code;

            for (int i = 0; i < gvData.Rows.Count; i++)
            {
                string type = (string)gvData.Rows[i].Cells[2].Value;
                // Only int rows (0 to 99) and float rows ([0, 1000)) get random values, including
                // the common device, worker and shift rows; string and datetime rows keep their
                // values.
                switch (type)
                {
                    case "int":
                        gvData.Rows[i].Cells[3].Value = rnd.Next(100);
                        break;
                    case "float":
                        gvData.Rows[i].Cells[3].Value = rnd.NextDouble() * 1000;
                        break;
                }
            }
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            if (txtCode.Text.Length == 0)
            {
                MessageBox.Show("条码不能为空");
                return;
            }
            if (cboStepName.SelectedIndex < 0)
            {
                MessageBox.Show("请选择工序");
                return;
            }

            txtReply.Clear();
            StepData step = mSteps[cboStepName.SelectedIndex];

            JObject data = new JObject();
            try
            {
                for (int i = 0; i < gvData.Rows.Count; i++)
                {
                    string name = (string)gvData.Rows[i].Cells[0].Value;
                    string type = (string)gvData.Rows[i].Cells[2].Value;
                    object value = gvData.Rows[i].Cells[3].Value;
                    // Rows whose type is none of these four are left out of the request; Convert
                    // accepts both numeric defaults and numeric text typed into a cell.
                    switch (type)
                    {
                        case "int":
                            data.Add(name, Convert.ToInt32(value));
                            break;
                        case "string":
                            data.Add(name, (string)value);
                            break;
                        case "float":
                            data.Add(name, Convert.ToSingle(value));
                            break;
                        case "datetime":
                            data.Add(name, value.ToString());
                            break;
                    }


                }
            }
            catch (Exception)
            {
                MessageBox.Show("数据内容格式不正确");
                return;
            }
            //添加条码属性
            data.Add(mCompName + "_code", txtCode.Text);

            txtReq.Text = data.ToString();

            // radioOk.Checked is sent as the pass flag, so choosing NG sends false.
            var result = mMes.uploadStepData(mCompName, step.Name, radioOk.Checked, data);

            txtReply.Text = result.ToString();
        }

        private void cboStepName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The grid is cleared before the index check, so with no selection it stays empty, and
            // choosing a step again never duplicates rows.
            gvData.Rows.Clear();

            int index = cboStepName.SelectedIndex;

            if (index < 0)
            {
                return;
            }

            StepData step = mSteps[index];

            foreach (var item in step.Items)
            {
                int row = gvData.Rows.Add();
                gvData.Rows[row].Cells[0].Value = item.name;
                gvData.Rows[row].Cells[1].Value = item.caption;
                gvData.Rows[row].Cells[2].Value = item.type;
                if (item.type == "datetime")
                {
                    // For datetime items defaultValue must hold a boxed DateTime, or this cast
                    // throws.
                    gvData.Rows[row].Cells[3].Value = ((DateTime)item.defaultValue).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    gvData.Rows[row].Cells[3].Value = item.defaultValue;
                }

            }
            AddCommonStepData(step);
        }

        private void FormUploadStepData_Load(object sender, EventArgs e)
        {
            cboStepName.Items.Clear();
            if (mSteps.Count == 0)
            {
                return;
            }
            foreach (var step in mSteps)
            {
                cboStepName.Items.Add(step.Caption);
            }

            cboStepName.SelectedIndex = 0;

            // Builds the grid for the first step; because the handler clears the grid first,
            // running it more than once still leaves one set of rows.
            cboStepName_SelectedIndexChanged(cboStepName, e);
        }
    }
}
