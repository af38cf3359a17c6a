/*
 * Builds the form controls in memory, with no window shown, and checks StepData's limit rules and
 * the layout of the group boxes. The layout checks go through Rows, which turns a box's children
 * into one string per row so that a whole layout compares as text.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DataCollection.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void StepDataChecksItsLimits()
        {
            var sd = new StepData("weld", "焊接");
            sd.SetLimits("r", 1f, 2f);
            // The second SetLimits on "r" replaces the first range instead of widening it. That is
            // why 1.4 fails although it lies inside 1..2.
            sd.SetLimits("r", 1.5f, 3f);
            Assert.True(sd.CheckIsInLimit("r", 1.5f));
            Assert.True(sd.CheckIsInLimit("r", 2.5f));
            Assert.True(sd.CheckIsInLimit("r", 3f));
            Assert.False(sd.CheckIsInLimit("r", 1.4f));
            Assert.False(sd.CheckIsInLimit("r", 3.1f));
            Assert.True(sd.CheckIsInLimit("free", 1e9f));
        }

        /// <summary>
        /// Controls join a row only when their Top is exactly equal, so an offset of one pixel
        /// starts a new row. A TextBox shows as its text in brackets, the grid as "grid", and any
        /// other control as its text.
        /// </summary>
        private static string[] Rows(Control box) =>
            box.Controls.Cast<Control>().GroupBy(c => c.Top).OrderBy(g => g.Key)
                .Select(g => string.Join(",", g.OrderBy(c => c.Left)
                    .Select(c => c is ExDataGridView ? "grid" : c is TextBox ? "[" + c.Text + "]" : c.Text))).ToArray();

        /// <summary>
        /// With limits, the limited item takes a row of its own with 下限 [1], 上限 [2] and NG, and the
        /// other items go three to a row. Without limits, "r" is laid out like any other item.
        /// </summary>
        [Theory]
        [InlineData(true, "电阻,[],下限,[1],上限,[2],NG|项a,[],项b,[],项c,[]|项d,[]|grid")]
        [InlineData(false, "电阻,[],项a,[],项b,[]|项c,[],项d,[]|grid")]
        [InlineData(null, "项a,[],项b,[],项c,[]|grid")]
        public void StepDataGroupBoxLaysOutLimitRowsItemsAndGrid(bool? limited, string rows)
        {
            var sd = new StepData("weld", "焊接");
            // null adds no "r" at all, while false adds "r" but never calls SetLimits on it.
            if (limited != null) sd.AddItem("r", "电阻", "float", 0f);
            foreach (var n in limited == null ? "abc" : "abcd") sd.AddItem(n.ToString(), "项" + n, "float", 0f);
            if (limited == true) sd.SetLimits("r", 1f, 2f);
            var box = new StepDataGroupBox("焊接", sd, typeof(Product)) { Size = new Size(700, 400) };
            Assert.Equal(rows, string.Join("|", Rows(box)));
            var grid = box.Controls.OfType<ExDataGridView>().Single();
            Assert.Equal("创建时间,编号,条码,状态,工位", string.Join(",", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)));
            //表格跨过所有列
            Assert.True(grid.Right > box.Controls.Cast<Control>().Where(c => c != grid).Max(c => c.Left));
        }

        [Fact]
        public void ScanCodeGroupBoxShowsNewCodesOnTop()
        {
            var box = new ScanCodeGroupBox("扫码", 2) { Size = new Size(400, 300) };
            box.AddNewCode(1, "C1");
            box.AddNewCode(0, "C0");
            Assert.Equal(new[] { "条码1,[C0]", "条码2,[C1]", "grid" }, Rows(box));
            var grid = box.Controls.OfType<ExDataGridView>().Single();
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal("C0", grid.Rows[0].Cells["Code"].Value);
            Assert.Equal("0", grid.Rows[0].Cells["Site"].Value);
            Assert.Equal("1", grid.Rows[1].Cells["Site"].Value);
        }

        [Fact]
        public void GridLayoutKeepsFixedCellsSharesTheRestAndFollowsResize()
        {
            var box = new AutoSizeGroupBox("布局") { Size = new Size(400, 300) };
            var fixedA = new Panel { Size = new Size(50, 20) };
            var fixedB = new Panel { Size = new Size(40, 20) };
            var free = new Panel { Height = 20 };
            var big = new Panel();
            box.AddControl(fixedA, 0, 0, 1, 1, true, true);
            box.AddControl(free, 0, 1, 1, 1, false, true);
            box.AddControl(fixedB, 1, 0, 1, 1, true, true);
            box.AddControl(big, 2, 0, 1, 2);
            // The top padding is read from the layout rather than assumed, so the expected bounds
            // hold whatever margin the box keeps above its first row.
            int pad = fixedA.Top;
            foreach (int width in new[] { 400, 600 })
            {
                box.Width = width;
                Assert.Equal(new Rectangle(5, pad, 50, 20), fixedA.Bounds);
                Assert.Equal(new Rectangle(5, pad + 23, 50, 20), fixedB.Bounds);
                // At width 400, free starts at 58, which is 5 + 50 + 3, and is 334 wide. The big
                // panel spans both columns on row 2, at 46 below the top padding (two rows of 20
                // plus 3), and is 384 wide. At width 600 only these widths grow, each by 200.
                Assert.Equal(new Rectangle(58, pad, width - 10 - 56, 20), free.Bounds);
                Assert.Equal(new Rectangle(5, pad + 46, width - 16, 300 - 2 * pad - 49), big.Bounds);
            }
        }
    }
}
