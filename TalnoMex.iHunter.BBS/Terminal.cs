/*
 * Keeps a terminal screen as flat cell arrays of characters, foreground colours and background
 * colours, sized by connection type, and renders the screen as HTML. Write(string) walks incoming
 * text and holds an incomplete ESC sequence in lastRemain for the next call. It hands complete ESC
 * '[' sequences to ParseCmd and most other characters to Write(char) at CurrentCursor. Colour
 * state set along the way (curForeColor, curBackColor, citeMode) is what later writes use, and
 * Reset clears it along with the grid. ToHtml reads the cells back row-major through Point2Index
 * and opens a new font or span tag only where the colour changes.
 */
using System;
using System.Net;

namespace TalnoMex.iHunter.BBS
{
    public partial class Terminal
    {
        /// <summary>
        /// SSH1 gets 25 rows; Telnet and every other connection type get 24, and all of them use 80
        /// columns.
        /// </summary>
        public Terminal(ProtocolWrapper.ConnectionTypes conType)
        {
            if (conType == ProtocolWrapper.ConnectionTypes.Telnet)
            {
                SetSize(24, 80);
            }
            else if (conType == ProtocolWrapper.ConnectionTypes.SSH1)
            {
                SetSize(25, 80);
            }
            else
            {
                SetSize(24, 80);
            }
        }

        /// <summary>
        /// 重置显示内容
        /// </summary>
        public void Reset()
        {
            // Blanks every cell to NUL in the default colours; the loop covers GridNum cells, so
            // the arrays must already exist, which is why SetSize calls this last.
            for (int i = 0; i < GridNum; i++)
            {
                Contents[i] = Character.NUL;
                ForeColors[i] = Color.DefaultForeColor;
                BackColors[i] = Color.DefaultBackColor;
            }
            // The cursor goes home and the current colours and both modes return to default, so
            // text written after a reset starts plain at (0, 0).
            CurrentCursor.MoveTo(0, 0);
            curForeColor = Color.DefaultForeColor;
            curBackColor = Color.DefaultBackColor;

            citeMode = false;
            lightColorMode = false;
        }

        /// <summary>
        /// 以字符串数组形式返回当前buffer中的所有内容
        /// </summary>
        /// <returns></returns>
        public string[] ToText()
        {
            return ToText(0, (RowNum - 1));
        }

        /// <summary>
        /// 以字符串数组形式返回当前buffer中的内容，指定起止行
        /// </summary>
        /// <param name="startLine"></param>
        /// <param name="endLine"></param>
        /// <returns></returns>
        public string[] ToText(int startLine, int endLine)
        {
            return null;
        }

        /// <summary>
        /// 以Html形式返回当前buffer中的所有内容
        /// </summary>
        /// <returns></returns>
        public string ToHtml()
        {
            return ToHtml(0, (RowNum - 1));
        }

        /// <summary>
        /// Returns a style block followed by the cell runs, not a whole page. The range is clamped
        /// to the grid, so (-3, 100) on 24 rows covers rows 0 to 23, and a start after the end
        /// gives an empty string.
        /// </summary>
        public string ToHtml(int startLine, int endLine)
        {
            // 返回一个完整的Html文件的内容体
            if (startLine < 0)
                startLine = 0;
            if (endLine >= RowNum)
                endLine = RowNum - 1;
            if (startLine > endLine)
                return "";

            // 创建一个Html的head给body
            string result = @"<style type=""text/css"">
.songti
{
font-family: 宋体;
}
.monospace
{
font-family: monospace;
}
</style>";

            // 先写入初始的颜色定义
            int firstIndex = Point2Index(startLine, 0);

            // The opening tags take the colours stored in the first cell of startLine even if that
            // cell is empty; in that case the loop switches to the defaults at once.
            Color currentFontColor = ForeColors[firstIndex];
            Color currentBackColor = BackColors[firstIndex];
            result += string.Format("<span class=\"songti\", style = \"background-color: {0}\"><font color=\"{1}\">",
                                     GetHtmlColorCode(currentBackColor), GetHtmlColorCode(ForeColors[firstIndex]));

            // 以指定的startLine和endLine为起止，遍历显示内容
            for (int line = startLine; line <= endLine; line++)
            {
                for (int y = 0; y < ColNum; y++)
                {
                    // 对当前（逻辑）行的每一个字符进行遍历
                    int index = Point2Index(line, y);

                    // 根据存储在每个字符中的颜色值，对颜色进行赋值
                    if (Contents[index] == Character.NUL)
                    {
                        // 如果是空字符，就恢复默认颜色
                        if (currentFontColor != Color.DefaultForeColor)
                        {
                            // An empty cell is drawn in the default colours whatever colours it
                            // stores, and a tag is emitted only if the running colour differs.
                            currentFontColor = Color.DefaultForeColor;
                            result += string.Format("</font><font color=\"{0}\">", GetHtmlColorCode(currentFontColor));
                        }

                        if (currentBackColor != Color.DefaultBackColor)
                        {
                            currentBackColor = Color.DefaultBackColor;
                            result += string.Format("</span><span class=\"songti\", style = \"background-color: {0}\">",
                                                     GetHtmlColorCode(currentBackColor));
                        }
                        result += Character.HtmlSpace;
                    }
                    else
                    {
                        // Each change closes the current font or span and opens another, so the
                        // one close at the end always matches the last tag opened.
                        if (currentFontColor != ForeColors[index])
                        {
                            currentFontColor = ForeColors[index];
                            result += string.Format("</font><font color=\"{0}\">", GetHtmlColorCode(currentFontColor));
                        }

                        if (currentBackColor != BackColors[index])
                        {
                            currentBackColor = BackColors[index];
                            result += string.Format("</span><span class=\"songti\", style = \"background-color: {0}\">",
                                                     GetHtmlColorCode(currentBackColor));
                        }

                        // 特殊字符只作为Html实体来处理，不作为字符串显示
                        if (Contents[index] == '\t')
                        {
                            // Tab and CR each become a single non-breaking space, filling one
                            // column only.
                            result += Character.HtmlSpace;
                        }
                        else if (Contents[index] == Character.CR)
                        {
                            result += Character.HtmlSpace;
                        }
                        // 若为汉字等两字节字符
                        else if (Character.NeedTwoByte(Contents[index]))
                        {
                            // A character NeedTwoByte reports fills two cells, so y is advanced to
                            // skip the second; a two-cell character at column 10 moves the loop on
                            // to column 12.
                            result += Contents[index];
                            // 为了跳过下一个半字节
                            y += 1;
                        }
                        else if (Contents[index] == ' ')
                        {
                            // Spaces become non-breaking so browsers keep runs of them; every
                            // other single-cell character is HTML-encoded, so '<' gives &lt;.
                            result += Character.HtmlSpace;
                        }
                        else
                            result += WebUtility.HtmlEncode(Contents[index].ToString());
                    }
                }
                // Breaks go only between rows, so the last row gets none.
                if (line < endLine)
                    result += "<br>";
            }
            // Closes the font and span left open by the last colour change.
            result += "</font></span>";

            return result;
        }

        /// <summary>
        /// 向当前的CurrentCursor写入一个字符串，检查、解释并处理其中的Control Sequence。
        /// </summary>
        /// <param name="text"></param>
        public void Write(string text)
        {
            // 解析字符串的同时写入。
            // 为了在处理其中的部分Control Sequence时能预先由已解析的字符读立即完成写入，
            // 因此暂时不作分词操作。

            // 存在上一次分析剩下来的块
            if (lastRemain != "")
            {
                // Text held back by the previous call goes first, so a sequence cut across two
                // chunks is read whole.
                text = lastRemain + text;
                lastRemain = "";
            }

            for (int curPos = 0; curPos < text.Length; curPos++)
            {
                char ch = text[curPos];

                switch (ch)
                {
                    case Character.ESC:
                        // A lone ESC at the very end of the text waits in lastRemain for the next
                        // call.
                        if (curPos + 1 >= text.Length)
                        {
                            lastRemain += Character.ESC;
                            break;
                        }

                        // Only ESC '[' is parsed. Any other ESC writes '*', and the character
                        // after it is handled as ordinary text on the next pass.
                        if (text[curPos + 1] != '[')
                        {
                            // MultiSpace的情况
                            Write('*');
                            break;
                        }

                        // 要用从curPos+2开始的第一个字母来首先截断，否则无法确定控制字符序列的边界
                        int endPos = curPos + 2;
                        // The command ends at the first letter: ESC[1;31m gives ctrlChar 'm' and
                        // param "1;31". A CR stops the scan early.
                        while (endPos < text.Length && text[endPos] != Character.CR
                            && !Char.IsLetter(text[endPos]))
                        {
                            endPos++;
                        }

                        // With no letter yet, the rest of the text from the ESC is kept, and
                        // curPos is set to the end, which ends the loop.
                        if (endPos >= text.Length)
                        {
                            lastRemain += text.Substring(curPos);
                            curPos = endPos;
                            break;
                        }

                        // A CR inside the sequence cancels it: only '*' is written for the ESC,
                        // and '[' and the characters after it then come through as text.
                        if (text[endPos] == Character.CR)
                        {
                            // MultiSpace的情况
                            Write('*');
                            break;
                        }

                        // 取出控制指令和参数
                        char ctrlChar = text[endPos];
                        string param = "";
                        // With nothing between '[' and the letter, as in ESC[H, param stays empty.
                        if (endPos > curPos + 2)
                        {
                            param = text.Substring(curPos + 2, endPos - curPos - 2);
                        }

                        // After ParseCmd, curPos is set to the letter, so the loop's increment
                        // steps past the whole sequence.
                        ParseCmd(ctrlChar, param);

                        // 更新curpos
                        curPos = endPos;

                        break;

                    case ':':
                        // A ':' seen with the cursor at column 0 and followed by a space starts a
                        // quoted line. The ':' and what follows take DarkCyan until the next LF.
                        // The space must be in the same chunk, so a ':' that ends the text is
                        // written plain.
                        if (CurrentCursor.Y == 0)
                        {
                            if (curPos + 1 < text.Length && text[curPos + 1] == ' ')
                            {
                                // 引用行，以引用色显示其后的字符，\n时再恢复（citeMode = false）
                                curForeColor = Color.DarkCyan;
                                citeMode = true;
                            }
                        }
                        Write(ch);
                        break;

                    // The CR itself goes through Write(char) before the cursor returns to column 0
                    // of the same row.
                    case Character.CR:
                        // 回车后回到本行行首
                        Write(ch);
                        CurrentCursor.MoveTo(CurrentCursor.X, 0);
                        break;

                    // An LF ends a quoted line's colour before moving down, so that colour does
                    // not carry into the next row.
                    case Character.LF:
                        // 换行后移到下一行行首
                        if (citeMode)
                        {
                            curForeColor = Color.DefaultForeColor;
                            citeMode = false;
                        }
                        CurrentCursor.MoveToNextLine();
                        break;

                    default:
                        Write(ch);
                        break;

                }

            }

        }

        /// <summary>
        /// 将二维平面位置（行，列）映射到1维坐标值。
        /// </summary>
        /// <param name="x">行数</param>
        /// <param name="y">列数</param>
        /// <returns></returns>
        public int Point2Index(int x, int y)
        {
            // Row-major with no bounds check: on 80 columns, (2, 5) gives 2 * 80 + 5 = 165.
            return x * colNum + y;
        }

        /// <summary>
        /// 设置行列数并初始化缓冲区
        /// </summary>
        /// <param name="rNum"></param>
        /// <param name="cNum"></param>
        private void SetSize(int rNum, int cNum)
        {
            // Rows and columns are set before the cursor and arrays are made, since those are
            // sized from them; Reset comes last because it writes into the new arrays.
            RowNum = rNum;
            ColNum = cNum;

            CurrentCursor = new Cursor(RowNum, ColNum);

            Contents = new char[GridNum];
            ForeColors = new Color[GridNum];
            BackColors = new Color[GridNum];

            Reset();
        }

        /// <summary>
        /// 返回颜色对应的Html颜色代码
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static string GetHtmlColorCode(Color color)
        {
            // Returns six hex digits with no leading '#'. The two defaults share the codes of
            // Black and White, and any unlisted value falls back to black.
            switch (color)
            {
                case Color.DefaultBackColor:
                case Color.Black:
                    return "000000";
                case Color.DarkRed:
                    return "660000";
                case Color.DarkGreen:
                    return "336600";
                case Color.DarkYellow:
                    return "cccc00";
                case Color.DarkBlue:
                    return "330099";
                case Color.DarkPink:
                    return "660099";
                case Color.DarkCyan:
                    return "339999";
                case Color.DefaultForeColor:
                case Color.White:
                    return "ffffff";
                case Color.Grey:
                    return "999999";
                case Color.Red:
                    return "ff0000";
                case Color.Green:
                    return "00ff00";
                case Color.Yellow:
                    return "ffff00";
                case Color.Blue:
                    return "0000ff";
                case Color.Pink:
                    return "ff66ff";
                case Color.Cyan:
                    return "33ffff";
                case Color.ShiningWhite:
                    return "ffffcc";
                default:
                    return "000000";
            }
        }

    }
}
