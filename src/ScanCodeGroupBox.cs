/*
 * Builds a group box with one caption and one text box per scanning station, plus a grid of scan
 * history. AddNewCode puts a new code into that station's text box and inserts a matching
 * ScanCodeData row into the grid, stamped with the local time.
 */
using System;
using System.Windows.Forms;

namespace DataCollection
{
    /// <summary>
    /// 此类用来创造条码扫码器
    /// </summary>
    public class ScanCodeGroupBox : AutoSizeGroupBox
    {
        private ExDataGridView mGridView;  
        private Label[] mLabelCaptions;
        private TextBox[] mTxtCodes;
        public ScanCodeGroupBox(string caption, int codeNum):base(caption)
        {
            // When codeNum is zero or less, no station rows or arrays are created and only the
            // grid is added, so AddNewCode has no text boxes to write to.
            if(codeNum>0)
            {
                //初始化list
                mLabelCaptions = new Label[codeNum];
                mTxtCodes = new TextBox[codeNum];
                for(int j = 0; j < codeNum; j++)
                {
                    Label l=new Label()
                    {
                        Text = "条码" + (j+1),
                        AutoSize = true
                    };
                    AddControl(l, j, 0, 1, 1, true, true);
                    TextBox t=new TextBox();
                    AddControl(t, j, 1, 1, 1, false, true);
                    //添加到监控数组
                    mLabelCaptions[j] = l;
                    mTxtCodes[j] = t;
                }
            }
            //显示扫码列表结果
            mGridView = new ExDataGridView(typeof(ScanCodeData));
            // The grid receives codeNum where the station controls receive their row index j,
            // which places it just past the last station row. It also receives 2 where those
            // controls pass 1.
            AddControl(mGridView, codeNum, 0, 1, 2, false, false);           
        }
        /// <summary>
        /// 对i外部程序提供接口
        /// </summary>
        public void AddNewCode(int siteId, string code)
        {
            // siteId is a zero-based index into the station boxes and must be below codeNum;
            // station 0 is the box captioned 条码1.
            mTxtCodes[siteId].Text = code;
            
            ScanCodeData c = new ScanCodeData()
            {
                Code = code, 
                Site = siteId.ToString(), 
                ScanTime= DateTime.Now
            };
            mGridView.InsertData(c);
        }
    }
}
