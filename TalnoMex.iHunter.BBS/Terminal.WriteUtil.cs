/*
 * Stores characters at the cursor into the parallel content and color arrays and advances the
 * cursor, scrolling the grid up when the cursor has passed the bottom row. A character that
 * Character.NeedTwoByte reports fills two cells, with NUL in the second one. ClearLine blanks the
 * rest of a row.
 */
using System;

namespace TalnoMex.iHunter.BBS
{
    public partial class Terminal
    {
        /// <summary>
        /// 向当前光标位置写入一个字符。
        /// </summary>
        /// <param name="ch"></param>
        private void Write(char ch)
        {
            // 超出行尾则不写入
            if (this.CurrentCursor.ExceedLineLength)
                return;

            // 可追加一个行，生成了会导致光标位于行首
            if (this.CurrentCursor.NeedNewLine)
                AppendNewLine();

            int index;

            // 若是需要2字节的字符
            if (Character.NeedTwoByte(ch))
            {
                // On the last column there is no room for two cells, so a NUL is written there
                // instead. That write moves the cursor past the line end, and the wide character
                // itself is not stored. With 80 columns this happens at Y 79.
                if (CurrentCursor.Y == ColNum - 1)
                {
                    Write(Character.NUL); // 想利用这部分来做padding.
                }
                else
                {
                    index = CurrentCursor.Index;

                    // 对首字符进行色彩控制
                    Contents[index] = ch;
                    ForeColors[index] = curForeColor;
                    // Only the first cell gets the current colors; the second cell keeps whatever
                    // colors it had before.
                    BackColors[index] = curBackColor;

                    // 后随的半字符置空
                    Contents[index + 1] = Character.NUL;

                    // With 80 columns, Y 78 becomes 80, one past the end, which makes
                    // ExceedLineLength true.
                    CurrentCursor.MoveTo(CurrentCursor.X, CurrentCursor.Y + 2);
                }
                return;
            }

            // 对其他ASCII字符的初始写入
            index = CurrentCursor.Index;
            Contents[index] = ch;
            ForeColors[index] = curForeColor;
            BackColors[index] = curBackColor;

            CurrentCursor.MoveToNext();
            return;
        }

        /// <summary>
        /// 所有行上移一行，底行以空字符初始化，光标移到底行行首。
        /// </summary>
        private void AppendNewLine()
        {
            // 把除了Contents buffer的后续的各行往上一行移动
            for (int i = 0; i < RowNum - 1; i++)
            {
                // Rows are copied from top to bottom, so each row has already been copied up
                // before the row below overwrites it. With 24 rows, row 1 goes to row 0 and row 23
                // goes to row 22.
                for (int j = 0; j < ColNum; j++)
                {
                    int tarIndex = Point2Index(i, j);
                    int oriIndex = Point2Index(i + 1, j);

                    Contents[tarIndex] = Contents[oriIndex];
                    ForeColors[tarIndex] = ForeColors[oriIndex];
                    BackColors[tarIndex] = BackColors[oriIndex];
                }
            }

            // 对Contents buffer的底行进行置空
            for (int j = 0; j < ColNum; j++)
            {
                int index = Point2Index(RowNum - 1, j);

                // The bottom row is emptied with NUL and the default colors, not with the spaces
                // and current colors that ClearLine uses.
                Contents[index] = Character.NUL;

                ForeColors[index] = Color.DefaultForeColor;
                BackColors[index] = Color.DefaultBackColor;
            }

            // 当前行标定到底行
            CurrentCursor.MoveTo(RowNum - 1, 0);

        }

        /// <summary>
        /// 清理第x行自startY列（含）开始到行尾的部分，使用当前颜色。
        /// </summary>
        /// <param name="x"></param>
        /// <param name="startY">起始位置。包括</param>
        private void ClearLine(int x, int startY)
        {
            // startY is inclusive, and a start at or past ColNum clears nothing.
            for (int y = startY; y < ColNum; y++)
            {
                int index = Point2Index(x, y);
                this.Contents[index] = ' ';

                this.ForeColors[index] = this.curForeColor;
                this.BackColors[index] = this.curBackColor;
            }
        }
    }
}
