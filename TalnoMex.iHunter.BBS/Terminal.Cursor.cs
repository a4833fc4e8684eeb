/*
 * Tracks a write position on a fixed grid of rows and columns and keeps a matching flat index, row
 * times column count plus column, into the terminal's per-cell arrays. Single-step moves clamp at
 * the grid edges, while MoveTo, MoveToNext and MoveToNextLine can step one row or column past the
 * grid. NeedNewLine and ExceedLineLength report those positions so the writer can scroll or stop.
 * CompareTo orders cursors row by row.
 */
using System;

namespace TalnoMex.iHunter.BBS
{
    public partial class Terminal
    {
        /// <summary>
        /// 用于表示TerminalContent的内部方向标记
        /// </summary>
        public class Cursor : IComparable <Cursor>
        {
            /// <summary>
            /// x is the row and y is the column. The row and column counts are copied in the
            /// constructor and never change afterward.
            /// </summary>
            int x;  // Current row number
            int y;  // Current column number
            int index;  // Content[index]
            int rowNum;
            int colNum;
            int termSize;

            public int X
            {
                get
                {
                    return x;
                }

                private set
                {
                    x = value;

                    // Index is recomputed only when the new pair lies on the grid, so an off-grid
                    // position leaves Index at the last on-grid cell. With 80 columns, row 2 and
                    // column 3 give index 163.
                    if (IsValid(x, y))
                    {
                        index = x * colNum + y;
                    }
                }
            }

            public int Y
            {
                get
                {
                    return y;
                }
                private set
                {
                    y = value;

                    // MoveTo sets X before Y, so the index computed in X's setter still uses the
                    // old column and is corrected here.
                    if (IsValid(x, y))
                    {
                        index = x * colNum + y;
                    }
                }
            }

            public int Index
            {
                get
                {
                    return index;
                }
            }

            public bool NeedNewLine
            {
                get
                {
                    // True one row below the last row, which MoveToNextLine reaches from the
                    // bottom row; a 24-row grid gives true at x == 24.
                    return x == rowNum;
                }
            }

            public bool ExceedLineLength
            {
                get
                {
                    // True once the column runs past the last cell, as after MoveToNext on the
                    // last column or after a two-cell write that ends there.
                    return y >= colNum;
                }

            }

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="rNum">规定buffer的行数</param>
            /// <param name="cNum">规定buffer的列数</param>
            public Cursor(int rNum, int cNum)
            {
                this.rowNum = rNum;
                this.colNum = cNum;
                this.termSize = rowNum * colNum;
                // The assignment chains right to left: Y is set to 0 first, then X, which leaves
                // index at 0.
                this.X = this.Y = 0;
            }

            /// <summary>
            /// 确定一个坐标点是否合法
            /// </summary>
            /// <param name="_x"></param>
            /// <param name="_y"></param>
            /// <returns></returns>
            public bool IsValid(int _x, int _y)
            {
                // Both coordinates are 0-based, and both upper bounds are exclusive.
                if (_x >= 0 && _x < rowNum
                    && _y >= 0 && _y < colNum)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// 移动到指定位置
            /// </summary>
            /// <param name="_x"></param>
            /// <param name="_y"></param>
            public void MoveTo(int _x, int _y)
            {
                this.X = _x;
                this.Y = _y;
            }

            /// <summary>
            /// 向上移动一个位置
            /// </summary>
            public void MoveUp()
            {
                // Single-step moves stop at the edges rather than wrapping to another row.
                if (this.X > 0)
                    this.MoveTo(X - 1, Y);
            }

            /// <summary>
            /// 向下移动一个位置
            /// </summary>
            public void MoveDown()
            {
                if (this.X < rowNum - 1)
                    this.MoveTo(X + 1, Y);
            }

            /// <summary>
            /// 向左移动一个位置
            /// </summary>
            public void MoveLeft()
            {
                if (this.Y > 0)
                    this.MoveTo(X, Y - 1);
            }

            /// <summary>
            /// 向右移动一个位置
            /// </summary>
            public void MoveRight()
            {
                if (this.Y < colNum - 1)
                    this.MoveTo(X, Y + 1);
            }

            /// <summary>
            /// 移动到后续的一个位置
            /// </summary>
            public void MoveToNext()
            {
                // Lack of validity check
                this.MoveTo(X, Y + 1);
            }

            /// <summary>
            /// 移动到后续一行的行首
            /// </summary>
            public void MoveToNextLine()
            {
                // Does not scroll: from the last row it leaves the cursor at x == rowNum, which
                // Write then handles through NeedNewLine.
                this.MoveTo(X + 1, 0);
            }

            #region IComparable<Cursor> Members

            /// <summary>
            /// 比较两个Cursor表示的位置大小。行数大的大于行数小的；同行时列数大的大于列数小的。
            /// </summary>
            /// <param name="other"></param>
            /// <returns>-1：小于；0: 等；1：大于</returns>
            public int CompareTo(Cursor other)
            {
                // The row decides first, then the column, which matches Index order for on-grid
                // cursors: (1,0) is greater than (0,79).
                if (this.X > other.X)
                    return 1;
                else if (this.X < other.X)
                    return -1;
                else
                    return this.Y.CompareTo(other.Y);
            }

            #endregion
        }
    }
}
