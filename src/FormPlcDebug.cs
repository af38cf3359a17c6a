/*
 * Lists every address in the PLC's IoEvent.AddressName with its name, input or output type and
 * current boolean value. Loading, the refresh button and each toggle all clear and rebuild the
 * whole list. The PLC property must be set before the form loads, since ReadValues uses it at
 * once.
 */
using System;
using System.Windows.Forms;

namespace DataCollection
{
    /// <summary>
    /// 显示PLC所有IO地址的当前值，双击输出地址取反写入
    /// </summary>
    public partial class FormPlcDebug : Form
    {
        private PLCDevice mPLC;

        public FormPlcDebug()
        {
            InitializeComponent();
        }

        private void FormPlcDebug_Load(object sender, EventArgs e)
        {
            ReadValues();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ReadValues();
        }

        private void gridIo_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            string address = (string)gridIo.Rows[e.RowIndex].Cells[colAddress.Index].Value;
            // Only output addresses toggle; the new value is the inverse of a fresh read from the
            // PLC, not of the value shown in the cell.
            if (!mPLC.IoEvent.OutputAddress.Contains(address)) return;
            mPLC.WriteBool(address, !mPLC.ReadBool(address));
            ReadValues();
        }

        private void ReadValues()
        {
            gridIo.Rows.Clear();
            foreach (var i in mPLC.IoEvent.AddressName)
            {
                string type = mPLC.IoEvent.OutputAddress.Contains(i.Key) ? "输出" : "输入";
                gridIo.Rows.Add(i.Key, i.Value, type, mPLC.ReadBool(i.Key));
            }
        }

        public PLCDevice PLC
        {
            get { return mPLC; }
            set { mPLC = value; }
        }
    }
}
