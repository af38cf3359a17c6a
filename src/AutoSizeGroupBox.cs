/*
 * Hosts child controls in a GroupBox and lets a GridLayout place them by row, column and span;
 * each AddControl adds the control, registers its grid cell with the layout, then has the layout
 * resize.
 */
using System.Windows.Forms;

namespace DataCollection
{
    /// <summary>
    /// 用GridLayout自动排列子控件的GroupBox
    /// </summary>
    public class AutoSizeGroupBox : GroupBox
    {
        private GridLayout mLayout;

        public AutoSizeGroupBox(string caption)
        {
            Text = caption;
            mLayout = new GridLayout(this);
            //留出标题的位置
            mLayout.VertPadding = Font.Height + 5;
        }

        public void AddControl(Control control, int row, int col, int rowSpan = 1, int colSpan = 1, bool isHoriFixed = false, bool isVertFixed = false)
        {
            Controls.Add(control);
            mLayout.AddChildControl(control, row, col, rowSpan, colSpan, isHoriFixed, isVertFixed);
            mLayout.UpdateSize();
        }
    }
}
