/*
 * Positions a parent control's registered children on a row and column grid, recomputing every
 * child's bounds whenever the parent is resized or UpdateSize is called. Children are recorded
 * with a cell, a span and flags saying whether their current width or height should be kept.
 * UpdateSize derives the grid size from the furthest row+span and col+span, gives kept-size
 * columns and rows a fixed size, lets AssignedSize split the remaining space evenly among the
 * rest, then sets each child's Left, Top, Width and Height. Spacing is a gap left after each cell
 * and padding a margin on each edge of the parent.
 */
namespace DataCollection
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;


    public class GridLayout
    {
        Control mParentControl;
        List<CellControl> controls = new List<CellControl>();
        private int horiSpacing = 3;
        private int vertSpacing = 3;
        private int horiPadding = 5;
        private int vertPadding = 5;

        public GridLayout(Control parent)
        {
            mParentControl = parent;

            parent.SizeChanged += ParentSizeChanged;
        }

        /// <summary>
        /// Only records the cell; nothing moves until the parent resizes or UpdateSize is called.
        /// row and col are zero-based indices, and a span on a kept dimension must be nonzero
        /// because UpdateSize divides the control's size by it.
        /// </summary>
        public void AddChildControl(Control control, int row, int col, int rowSpan = 1, int colSpan = 1, bool isHoriFixed = false, bool isVertFixed = false)
        {
            CellControl cc = new CellControl
            {
                row = row,
                col = col,
                rowSpan = rowSpan,
                colSpan = colSpan,
                isHoriFixed = isHoriFixed,
                isVertFixed = isVertFixed,
                control = control
            };

            controls.Add(cc);
        }

        /// <summary>
        /// Fills in place every entry still marked -1 with an equal share of what totalSize leaves
        /// after the positive entries, truncated to int. E.g. [40, -1, -1] with totalSize 200: 40
        /// is assigned, 160 remains for 2 entries, giving [40, 80, 80]. If no entry is -1 the array
        /// is left unchanged, even when its sum exceeds totalSize.
        /// </summary>
        void AssignedSize(int[] arr, int totalSize)
        {
            int assignedSize = 0;
            int assignedCount = 0;

            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] > 0)
                {
                    assignedCount++;
                    assignedSize += arr[i];
                }
            }

            if (assignedCount < arr.Length)
            {
                float remainSize = (float)(totalSize - assignedSize) / (arr.Length - assignedCount);

                for (int i = 0; i < arr.Length; i++)
                {
                    if (arr[i] < 0)
                    {
                        arr[i] = (int)remainSize;
                    }
                }
            }

        }

        private void ParentSizeChanged(object sender, EventArgs arg)
        {
            UpdateSize();
        }

        public void UpdateSize()
        {
            int width = mParentControl.Width;
            int height = mParentControl.Height;

            int rowCount = 0;
            int colCount = 0;

            // The grid is as large as the furthest cell end, e.g. a child at row 2 with rowSpan 2
            // makes 4 rows; rows or columns that no child touches still get a share of the space.
            foreach (var cc in controls)
            {
                int r = cc.rowSpan + cc.row;
                if (r > rowCount)
                {
                    rowCount = r;
                }

                int c = cc.colSpan + cc.col;
                if (c > colCount)
                {
                    colCount = c;
                }
            }

            // With no children there is nothing to lay out, and colStart[0] below would be out of
            // range.
            if(rowCount == 0 || colCount == 0)
            {
                return;
            }

            int[] colWidths = new int[colCount];
            int[] rowHeights = new int[rowCount];

            // -1 marks a column or row whose size is still free for AssignedSize to fill.
            for (int i = 0; i < colCount; i++)
            {
                colWidths[i] = -1;
            }

            for (int i = 0; i < rowCount; i++)
            {
                rowHeights[i] = -1;
            }

            foreach (var cc in controls)
            {
                if (cc.isHoriFixed)
                {
                    // A kept-width child spreads its width plus one spacing gap evenly over its
                    // columns, and a column keeps the largest such demand. E.g. width 100 over 2
                    // columns with spacing 3 gives 53 per column, which the placement below turns
                    // back into (53-3)+(53-3)=100.
                    int size = cc.control.Width / cc.colSpan + horiSpacing;
                    for (int i = 0; i < cc.colSpan; i++)
                    {
                        if (colWidths[cc.col + i] < size)
                        {
                            colWidths[cc.col + i] = size;
                        }
                    }
                }

                if (cc.isVertFixed)
                {
                    int size = cc.control.Height / cc.rowSpan + vertSpacing;
                    for (int i = 0; i < cc.rowSpan; i++)
                    {
                        if (rowHeights[cc.row + i] < size)
                        {
                            rowHeights[cc.row + i] = size;
                        }
                    }
                }
            }

            // Padding is taken off both edges before the free rows and columns share the rest.
            AssignedSize(colWidths, width - horiPadding * 2);
            AssignedSize(rowHeights, height - vertPadding * 2);

            int[] colStart = new int[colCount];
            int[] rowStart = new int[rowCount];

            // Each start is the previous start plus the previous size, so offsets accumulate from
            // the padding.
            colStart[0] = horiPadding;
            rowStart[0] = vertPadding;

            for (int i = 1; i < colCount; i++)
            {
                colStart[i] = colStart[i - 1] + colWidths[i - 1];
            }

            for (int i = 1; i < rowCount; i++)
            {
                rowStart[i] = rowStart[i - 1] + rowHeights[i - 1];
            }

            foreach (var cc in controls)
            {
                cc.control.Left = colStart[cc.col];
                cc.control.Top = rowStart[cc.row];

                // Each spanned cell contributes its size minus one spacing gap, so a gap is also
                // left inside a span after every cell.
                cc.control.Width = 0;
                for (int i = 0; i < cc.colSpan; i++)
                {
                    cc.control.Width += colWidths[cc.col + i] - horiSpacing;
                }

                cc.control.Height = 0;
                for (int i = 0; i < cc.rowSpan; i++)
                {
                    cc.control.Height += rowHeights[cc.row + i] - vertSpacing;
                }
            }
        }

        public int HoriSpacing { get => horiSpacing; set => horiSpacing = value; }
        public int VertSpacing { get => vertSpacing; set => vertSpacing = value; }
        public int HoriPadding { get => horiPadding; set => horiPadding = value; }
        public int VertPadding { get => vertPadding; set => vertPadding = value; }

        struct CellControl
        {
            public int row;
            public int col;
            public int rowSpan;
            public int colSpan;
            public Control control;
            public bool isHoriFixed;
            public bool isVertFixed;
        }
    }
}
