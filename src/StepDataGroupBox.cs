/*
 * Builds a group box showing one step's data. Items with limits come first, one per row, each with
 * a value box, read-only low and high limits and a result label. Items without limits follow,
 * three to a row, each as a caption and value box. An ExDataGridView for stepDataType goes below
 * all rows. The value box and result label of each limited item are kept in mControlMapping.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DataCollection
{
    public class StepDataGroupBox : AutoSizeGroupBox
    {
        public StepDataGroupBox(string caption, StepData sdata, Type stepDataType)
            : base(caption)
        {
            mControlMapping = new Dictionary<DataItem, DataItemControls>();
            int rowIndex = 0;
            int columnIndex = 0;
            int onLine = 0;
            var limits = sdata.Limits;

            //先添加上下限的用户输入
            foreach (DataItem item in sdata.Items)
            {
                if (limits.ContainsKey(item.name))
                {
                    // Each limited item starts a fresh row at column 0 and fills columns 0 to 6,
                    // leaving columnIndex at 7.
                    columnIndex = 0;
                    var limitItem = limits[item.name];
                    var lbl = new Label {Text = item.caption, AutoSize = true};
                    AddControl(lbl, rowIndex, columnIndex++, 1, 1, true, true);
                    var txtResult = new TextBox();
                    AddControl(txtResult, rowIndex, columnIndex++, 1, 1, false, true);
                    var lbl2 = new Label {Text = "下限", AutoSize = true};
                    AddControl(lbl2, rowIndex, columnIndex++, 1, 1, true, true);
                    var txtLowLimit = new TextBox {Text = limitItem.lowLimit.ToString(), ReadOnly = true};
                    AddControl(txtLowLimit, rowIndex, columnIndex++, 1, 1, false, true);
                    var lbl3 = new Label {Text = "上限", AutoSize = true};
                    AddControl(lbl3, rowIndex, columnIndex++, 1, 1, true, true);
                    var txtUpLimit = new TextBox {Text = limitItem.upLimit.ToString(), ReadOnly = true};
                    AddControl(txtUpLimit, rowIndex, columnIndex++, 1, 1, false, true);
                    // Created as a red "NG" label; nothing in this class changes it.
                    var lblResult = new Label
                    {
                        BackColor = Color.Red,
                        Font = new Font("Arial", 12),
                        Text = "NG",
                        AutoSize = true,
                    };
                    AddControl(lblResult, rowIndex, columnIndex, 1, 1, true, true);
                    columnIndex++;

                    var ditc = new DataItemControls();
                    ditc.txtValue = txtResult;
                    ditc.lblResult = lblResult;
                    // Only limited items get an entry, so unlimited items have no mapped controls.
                    mControlMapping[item] = ditc;
                    rowIndex++;
                }
            }

            // onLine tracks the widest row; after the limited rows it is 7 if any exist, else 0.
            onLine = columnIndex;
            columnIndex = 0;
            foreach (DataItem item in sdata.Items)
            {
                if (!limits.ContainsKey(item.name))
                {
                    var lbl = new Label {Text = item.caption, AutoSize = true};

                    AddControl(lbl, rowIndex, columnIndex++, 1, 1, true, true);
                    var txtResult = new TextBox();
                    AddControl(txtResult, rowIndex, columnIndex++, 1, 1, false, true);

                    if (onLine < columnIndex) onLine = columnIndex;
                    // Each unlimited item takes two columns, so wrapping at 6 gives three items
                    // per row. Example: two limited items fill rows 0 and 1. Four unlimited items
                    // then put three in row 2 and the fourth in row 3, where columnIndex ends at
                    // 2. The grid goes to row 4 with onLine 7.
                    if (columnIndex >= 6)
                    {
                        columnIndex = 0;
                        rowIndex++;
                    }
                }
            }

            if (onLine < columnIndex)
                onLine = columnIndex;

            mGridView = new ExDataGridView(stepDataType);
            // Steps below a partly filled last row; a row that wrapped exactly has already
            // advanced rowIndex.
            if (columnIndex != 0)
                rowIndex++;
            // onLine, the largest column count used by any row, is passed with the grid so it
            // lines up with the widest row.
            AddControl(mGridView, rowIndex, 0, 1, onLine, false, false);
        }

        private ExDataGridView mGridView;
        /// <summary>
        /// Keyed by DataItem instance, so lookups must use the same objects held in sdata.Items.
        /// </summary>
        private Dictionary<DataItem, DataItemControls> mControlMapping;

        private class DataItemControls
        {
            #region Constructor

            public DataItemControls()
            {
            }

            #endregion

            public TextBox txtValue;
            public Label lblResult;
        }
    }
}
