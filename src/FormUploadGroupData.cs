/*
 * Lets a user bind a set of child barcodes to one parent barcode through the MES_Api passed in,
 * and shows each raw reply in txtReply. The user first loads the unbound child codes into the
 * list, selects some, then types or generates a parent code and uploads the group. The same parent
 * code is used by the verify and re-parent buttons. mCompName names the child component and
 * mParentCompName the parent one; both are fixed at construction.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows.Forms;

namespace DataCollection
{
    public partial class FormUploadGroupData : Form
    {
        private MES_Api mMes;
        private string mCompName = "";
        private string mParentCompName = "";

        public FormUploadGroupData(MES_Api mes, string compName, string parentCompName)
        {
           mMes = mes;
           mCompName = compName;
           mParentCompName = parentCompName;
           InitializeComponent();
        }

        private void btnGenParentCode_Click(object sender, EventArgs e)
        {
            Random rnd = new Random();
            // mCompName must be non-empty, since First() and Last() throw on an empty string; for
            // "cell" the prefix is "CL", followed by ten random digits, e.g. "CL0384729156".
            string code = mCompName.First().ToString() + mCompName.Last().ToString();
            code = code.ToUpper();

            for (int i = 0; i < 10; i++)
            {
                code += rnd.Next(10);
            }

            txtParentCode.Text = code;
        }

        private void btnGetChildrenCodes_Click(object sender, EventArgs e)
        {
            // The code field is named after the component, so for "cell" each returned row is read
            // at "cell_code"; the list is cleared first so old and new results never mix.
            var key = mCompName+"_code";
            listChildrenCodes.Items.Clear();
            var result = mMes.getCompInfo(mCompName, key, "parent_group_id=0",false, "id", 0, -1);
            foreach(JObject data in result.Value<JArray>("data"))
            {
                listChildrenCodes.Items.Add(data.Value<string>(key));
            }
            txtReply.Text = result.ToString();
        }

        private void btnGetChildrenInfo_Click(object sender, EventArgs e)
        {
            var result = mMes.getChildrenInfo(mParentCompName, mCompName, txtParentCode.Text, "*", "", false, "id", 0, -1);
            txtReply.Text = result.ToString();
        }

        private void btnUpdateParent_Click(object sender, EventArgs e)
        {
            var result = mMes.updateGroupParent(mParentCompName, mCompName, txtParentCode.Text, txtNewParentCode.Text, DateTime.Now);
            txtReply.Text = result.ToString();
        }

        private void btnUploadGroup_Click(object sender, EventArgs e)
        {
            var items = listChildrenCodes.SelectedItems;
            if(items.Count == 0)
            {
                MessageBox.Show("请先选择需要绑定的条码");
                return;
            }

            if (txtParentCode.Text.Length == 0)
            {
                MessageBox.Show("父条码不能为空");
                return;
            }

            txtReply.Clear();

            string[] children = new string[items.Count];
            for(int i=0;i< items.Count; i++)
            {
                children[i] = items[i].ToString();
            }

             // These are parsed before any MES call, so non-numeric text throws FormatException
             // and nothing is sent.
             int workerId = Convert.ToInt32(txtWorkerId.Text);
             int deviceId = Convert.ToInt32(txtDeviceId.Text);
             int shift = Convert.ToInt32(txtShift.Text);

            // radioOK.Checked is the pass flag, so choosing NG sends false.
            var result = mMes.uploadGroupData(mParentCompName,mCompName,txtParentCode.Text, children, DateTime.Now, radioOK.Checked,
                                               workerId,deviceId,shift);
            txtReply.Text = result.ToString();
        }
    }
}
