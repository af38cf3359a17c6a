/*
 * Loads the step_limits records for one component name from MES into a grid and writes edited low
 * and up limits back row by row, showing each raw MES reply below. Saving first converts every
 * limit, so one non-numeric cell stops the whole save before any update is sent.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;

namespace DataCollection
{
    /// <summary>
    /// 查看和修改MES中保存的工序上下限
    /// </summary>
    public partial class FormStepLimits : Form
    {
        private MES_Api mMes;
        private string mCompName = "";

        public FormStepLimits(MES_Api mes, string compName)
        {
            mMes = mes;
            mCompName = compName;
            InitializeComponent();
        }

        private void FormStepLimits_Load(object sender, EventArgs e)
        {
            gridLimits.Rows.Clear();
            // The component name is joined into the filter text between single quotes; the rows
            // are then read from the data array of the reply.
            var result = mMes.GetRecordList("step_limits", "*", "comp_name='" + mCompName + "'", false, "id", 0, -1);
            var list = result.Value<JArray>("data");
            // A reply with no data array leaves the grid empty but still shows the reply text.
            if (list != null)
            {
                foreach (JObject data in list)
                {
                    gridLimits.Rows.Add(data.Value<string>("id"), data.Value<string>("step_name"), data.Value<string>("item_name"),
                        data.Value<string>("low_limit"), data.Value<string>("up_limit"));
                }
            }
            txtReply.Text = result.ToString();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            txtReply.Clear();
            try
            {
                foreach (DataGridViewRow row in gridLimits.Rows)
                {
                    Convert.ToSingle(row.Cells[colLowLimit.Index].Value);
                    Convert.ToSingle(row.Cells[colUpLimit.Index].Value);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("上下限必须是数值");
                return;
            }
            foreach (DataGridViewRow row in gridLimits.Rows)
            {
                var data = new JObject
                {
                    { "low_limit", Convert.ToSingle(row.Cells[colLowLimit.Index].Value) },
                    { "up_limit", Convert.ToSingle(row.Cells[colUpLimit.Index].Value) }
                };
                // Each row is updated separately, selected by its id, and its reply is appended on
                // its own line.
                var result = mMes.UpdateRecord("step_limits", data, "id=" + row.Cells[colId.Index].Value);
                txtReply.AppendText(result.ToString() + "\n");
            }
        }
    }
}
