/*
 * Emulates a fixed-size character terminal. Write decodes incoming gb2312 bytes, interprets a
 * subset of ESC [ cursor, clear and color sequences, and stores each character with its foreground
 * and background color in row-major grids. A Cursor tracks the row (X) and column (Y) where the
 * next character lands, and a line feed past the last row scrolls every row up by one. Partial
 * input is carried between Write calls: a lone lead byte of a two-byte character and an unfinished
 * escape sequence are both held until the next call. GetLines, ToText and ToHtml read the grids
 * back as plain lines or as colored HTML, and the per-row Updated flags record which rows were
 * touched until ClearUpdateFlag resets them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TalnoMex.iHunter.Plugins.BBS
{
    public class Terminal
    {
        /// <summary>
        /// Logical colors stored per cell. The two Default entries are kept apart from Black and
        /// White, though GetHtmlColorCode renders them as a black background and white text.
        /// </summary>
        public enum Color :int
        {
            DefaultForeColor,
            DefaultBackColor,
            Black,
            DarkRed,
            DarkGreen,
            DarkYellow,
            DarkBlue,
            DarkPink,
            DarkCyan,
            White,
            Grey,
            Red,
            Green,
            Yellow,
            Blue,
            Pink,
            Cyan,
            ShiningWhite
        }
        
        /// <summary>
        /// Position in the grid, with X as the row and Y as the column. Index caches the row-major
        /// cell number and is recomputed only while both coordinates are in range. The directional
        /// moves stop at the edges, while MoveToNext and MoveToNextLine may step one past the last
        /// column or the last row, which ExceedLineLength and NeedNewLine then report.
        /// </summary>
        public class Cursor:IComparable<Cursor>
        {
            private int x;
            private int y;
            private int index;
            private int rowNum;
            private int colNum;
            private int termSize;

            public int X
            {
                get
                {
                    return x;
                }
                // MoveTo assigns X before Y, so Index is computed here with the old column and
                // then again when Y is set.
                private set
                {
                    x = value;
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
                // When the new column is out of range, Index keeps its previous value. For
                // example, with 80 columns, MoveToNext from column 79 leaves Index on column 79,
                // so callers must check ExceedLineLength before writing through Index.
                private set
                {
                    y = value;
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
            /// <summary>
            /// True only after MoveToNextLine has stepped from the last row to rowNum.
            /// Write(byte[]) then scrolls with AppendNewLine, which brings the cursor back to the
            /// last row.
            /// </summary>
            public bool NeedNewLine
            {
                get
                {
                    return (x == rowNum);
                }
            }
            /// <summary>
            /// Becomes true once a character has been written in the last column. Write(char) then
            /// drops further characters until a carriage return or line feed moves the cursor.
            /// </summary>
            public bool ExceedLineLength
            {
                get
                {
                    return (y >= colNum);
                }
            }
            public Cursor(int rNum,int cNum)
            {
                rowNum = rNum;
                colNum = cNum;
                termSize = rowNum * colNum;
                // X = Y = 0 assigns Y first, then X, leaving Index at 0.
                X = Y = 0;
            }
            public bool IsValid(int _x,int _y)
            {
                if (_x >= 0 && _x < rowNum && _y >= 0 && _y < colNum)
                    return true;
                return false;
            }
            public void MoveTo(int _x,int _y)
            {
                X = _x;
                Y = _y;
            }
            public void MoveUp()
            {
                if (X > 0)
                    MoveTo(X - 1, Y);
            }
            public void MoveDown()
            {
                if (X < rowNum - 1)
                    MoveTo(X + 1, Y);
            }
            public void MoveLeft()
            {
                if (Y > 0)
                    MoveTo(X, Y - 1);
            }
            public void MoveRight()
            {
                if (Y < colNum - 1)
                    MoveTo(X, Y + 1);
            }
            /// <summary>
            /// Unlike MoveRight, this is not clamped, so the column may reach colNum and mark the
            /// line as full.
            /// </summary>
            public void MoveToNext()
            {                
                MoveTo(X, Y + 1);
            }
            public void MoveToNextLine()
            {
                MoveTo(X + 1, 0);
            }
            #region IComparable<Position> 成员

            /// <summary>
            /// Orders positions by row first, then by column, matching the row-major order of
            /// Index. For example, (2,79) sorts before (3,0).
            /// </summary>
            public int CompareTo(Cursor other)
            {
                if (X > other.X)
                    return 1;
                if (X < other.X)
                    return -1;
                return Y.CompareTo(other.Y);
            }

            #endregion
        }
        /// <summary>
        /// These colors are given to each newly written or cleared cell. They are set by SGR codes
        /// through SetColor and by cite mode.
        /// </summary>
        private Color curForeColor;
        private Color curBackColor;
        /// <summary>
        /// citeMode is on from a line that begins with ': ' until the next line feed, during which
        /// text is drawn in DarkCyan.
        /// </summary>
        private bool citeMode;
        /// <summary>
        /// Set by SGR code 1 and cleared only by code 0 or an empty 'm'. It picks the bright
        /// variant for any foreground codes 30 to 37 that follow.
        /// </summary>
        private bool lightColorMode;

        /// <summary>
        /// These hold the lead byte of a two-byte gb2312 character that was split across two Write
        /// calls. The byte is prepended to the next call's data.
        /// </summary>
        private bool IsLastByteRemain;
        private byte lastByteRemain;

        private int rowNum;
        private int colNum;
        private int termSize;
        /// <summary>
        /// Each setter recomputes termSize from both dimensions, so the value is right only after
        /// both are set. SetSize sets RowNum and then ColNum, giving 24 * 80 = 1920 cells for the
        /// default size.
        /// </summary>
        public int RowNum { get { return rowNum; } private set { rowNum = value; termSize = rowNum * colNum; } }
        public int ColNum { get { return colNum; } set { colNum = value; termSize = rowNum * colNum; } }
        public int GridNum { get { return termSize; } }
        public Cursor CurrentCursor { get; private set; }
        /// <summary>
        /// The three cell grids hold GridNum entries indexed by Point2Index. Updated holds one flag
        /// per row.
        /// </summary>
        public char[] Contents { get; private set; }
        public Color[] ForeColors { get; private set; }
        public Color[] BackColors { get; private set; }
        public bool[] Updated { get; private set; }
        /// <summary>
        /// Matches a 'row;col' parameter. ParseCmd also requires the match to span the whole
        /// parameter.
        /// </summary>
        Regex twoParam_re = new Regex(@"(\d+);(\d+)");        
        /// <summary>
        /// Holds escape-sequence text left unfinished at the end of one Write call. It is prepended
        /// to the decoded text of the next call.
        /// </summary>
        string lastRemain = "";
        #region APIs        
        public Terminal()
        {
            // Allocates the grids for 24 rows of 80 columns and clears them.
            SetSize(24, 80);
        }
        /// <summary>
        /// Blanks every cell to '\0' with default colors, homes the cursor, and drops the color,
        /// light and cite modes. The Updated flags and any carried byte or escape text are left as
        /// they are.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < GridNum; i++)
            {
                Contents[i] = '\0';
                ForeColors[i] = Color.DefaultForeColor;
                BackColors[i] = Color.DefaultBackColor;
            }
            CurrentCursor.MoveTo(0, 0);
            curForeColor = Color.DefaultForeColor;
            curBackColor = Color.DefaultBackColor;
            citeMode = false;
            lightColorMode = false;
        }
        public void ClearUpdateFlag()
        {
            for (int index = 0; index < Updated.Length; index++)
                Updated[index] = false;
        }
        public string[] GetLines()
        {
            return GetLines(0, RowNum - 1);
        }
        public string GetLine(int index)
        {
            if (index < 0 || index >= RowNum)
                return "";
            return GetLines(index, index)[0];
        }
        public string ToText(int startLine,int endLine)
        {
            // Each line, including the last, ends with '\n'.
            string[] lines = GetLines(startLine, endLine);
            string text = "";
            foreach(string line in lines)
            {
                text += line + "\n";
            }
            return text;
        }
        public string ToText()
        {
            return ToText(0, RowNum - 1);
        }
        public string[] GetLines(int startLine,int endLine)
        {
            // Clamps the range to the screen and returns an empty array when the range is empty
            // after clamping. For example, (-3, 100) on 24 rows reads rows 0 to 23.
            if (startLine < 0) startLine = 0;
            if (endLine >= RowNum) endLine = RowNum - 1;
            if (startLine > endLine)
                return new string[0];

            List<string> lines = new List<string>();
            for (int index = startLine; index <= endLine; index++)
            {
                string line = "";
                for (int j = 0; j < ColNum; j++)
                {
                    int gridIndex = Point2Index(index, j);
                    char ch = Contents[gridIndex];
                    // Write(char) stores a character that Character.NeedTwoByte accepts across two
                    // cells, with '\0' in the second. That second cell is skipped here, so such a
                    // line has fewer chars than ColNum.
                    if (Character.NeedTwoByte(ch))                    
                    {
                        line += ch;
                        j++;//skip next one
                    }
                    else
                    {
                        switch (ch)
                        {
                            // Empty cells and stored carriage returns read as spaces, so unwritten
                            // columns stay blank in the line.
                            case '\0':  //\0
                            case '\r':  //\r
                                line += " ";
                                break;
                            default:
                                line += ch;
                                break;
                        }
                    }
                }
                lines.Add(line);
            }
            return lines.ToArray();
        }
        /* method for convert to html string */
        public string ToHtml()
        {
            return ToHtml(0, RowNum - 1);
        }
        public string ToHtml(int startLine, int endLine)
        {
            // Emits one font element for the foreground and one span for the background, both
            // opened from the first cell's colors. They are closed and reopened only when a cell's
            // color differs from the previous one, so runs of same-colored cells share one pair of
            // elements. Each row is followed by <br>.
            if (startLine < 0) startLine = 0;
            if (endLine >= RowNum) endLine = RowNum - 1;
            if (startLine > endLine)
                return "";
            string html =
@"<meta content=""charset=UTF-8""><style type=""text/css"">
.songti
{
font-family: 宋体;
}
.monospace
{
font-family: monospace;
}
.nowrap{white-space:nowrap;}
</style>
<body bgcolor=""#000000""><div class=""nowrap"">";

            int gridIndex = Point2Index(startLine, 0);
            Color prevForeColor = ForeColors[gridIndex];
            Color prevBackColor = BackColors[gridIndex];
            html += String.Format("<span class=\"songti\", style = \"background-color: {0}\"><font color=\"{1}\">", GetHtmlColorCode(prevBackColor), GetHtmlColorCode(prevForeColor));
            for (int index = startLine; index <= endLine; index++)
            {
                for (int j = 0; j < ColNum; j++)
                {
                    int cellIndex = Point2Index(index, j);

                    //> and < will lead to empty box; & can not be displayed in web page.

                    if (Contents[cellIndex] == '\0') //empty , replace with &nbsp;
                    {
                        // Empty cells are drawn with default colors whatever colors are stored in
                        // them, so blank areas take the default black background.
                        if (prevForeColor != Color.DefaultForeColor)
                        {
                            prevForeColor = Color.DefaultForeColor;
                            html += String.Format("</font><font color=\"{0}\">", GetHtmlColorCode(prevForeColor));                            
                        }
                        if (prevBackColor != Color.DefaultBackColor)
                        {
                            prevBackColor = Color.DefaultBackColor;
                            html += String.Format("</span><span class=\"songti\", style = \"background-color: {0}\">", GetHtmlColorCode(prevBackColor));
                        }
                        html += "&nbsp;";
                    }
                    else
                    {                        
                        if (prevForeColor != ForeColors[cellIndex])
                        {
                            prevForeColor = ForeColors[cellIndex];
                            html += String.Format("</font><font color=\"{0}\">", GetHtmlColorCode(prevForeColor));
                        }
                        if (prevBackColor != BackColors[cellIndex])
                        {
                            prevBackColor = BackColors[cellIndex];
                            html += String.Format("</span><span class=\"songti\", style = \"background-color: {0}\">", GetHtmlColorCode(prevBackColor));
                        }
                        char ch = Contents[cellIndex];
                        // The second cell of a wide character is skipped, as in GetLines.
                        if(Character.NeedTwoByte(ch))
                        {
                            html += ch;
                            j++;
                        }
                        else
                        {
                            switch (ch)
                            {
                                // Spaces and tabs become &nbsp; so the browser keeps runs of them;
                                // a tab takes one column only.
                                case ' ':
                                case '\t':
                                    html += "&nbsp;";
                                    break;
                                case '<':
                                    html += "&lt;";
                                    break;
                                case '>':
                                    html += "&gt;";
                                    break;
                                case '&':
                                    html += "&amp;";
                                    break;
                                case '"':
                                    html += "&quot;";
                                    break;
                                default:
                                    html += ch;
                                    break;
                            }
                        }
                    }
                }
                if (index <= endLine)
                    html += "<br>";
            }
            html += "</font></span></div></body>";
            return html;
        }
        public void Write(byte[] data)
        {
            // Steps in order: rejoin a held lead byte, hold back a new trailing lead byte, decode
            // the rest as gb2312, rejoin held escape text, then walk the characters. Escape
            // sequences go to ParseCmd, carriage return and line feed move the cursor, and every
            // other character is stored by Write(char).
            if (IsLastByteRemain)
            {
                byte[] newdata = new byte[data.Length + 1];
                newdata[0] = lastByteRemain;
                for (int i = 0; i < data.Length; i++)
                    newdata[i + 1] = data[i];
                data = newdata;
            }
            int len = data.Length;
                    
            // LastCharIsTruncated walks the whole rejoined array from its start, so a byte at or
            // above 0x80 that closes a pair is not mistaken for a lone lead byte.
            if (LastCharIsTruncated(data))
            {
                len--;
                IsLastByteRemain = true;
                lastByteRemain = data[data.Length - 1];
            }
            else
            {
                IsLastByteRemain = false;
            }
            
            
            // len excludes a held byte, so the decoder never sees half a character.
            var text = Encoding.GetEncoding("gb2312").GetString(data, 0, len);
            if (lastRemain != "")
            {
                text = lastRemain + text;
                lastRemain = "";
            }
            #region parse text
            for ( int i = 0 ; i < text.Length ; i ++)
            {
                char ch = text[i];
                switch (ch)
                {
                    case Character.ESC:
                        // An ESC at the very end of the text is kept for the next call.
                        if (i + 1 >= text.Length)
                        {
                            lastRemain += Character.ESC;
                            break;
                        }
                        // An ESC not followed by '[' is shown as '*'. Because i is not advanced,
                        // the character after the ESC is then handled as ordinary text.
                        if (text[i + 1] != '[')
                        {
                            Write('*'); 
                            break;
                        }
                        // The final letter of the sequence is searched for from just past '['. For
                        // example, in ESC[1;31m the scan stops at 'm', and param becomes "1;31".
                        int j = i + 2;
                        for (; j < text.Length; j++)
                        {
                            if (text[j] == '\r')
                            {
                                //maybe illegal?
                                break;
                            }
                            if (Char.IsLetter(text[j]))
                                break;
                        }
                        //still incomplete command
                        if (j >= text.Length)
                        {
                            // Setting i = j ends the loop, so the whole unfinished tail waits in
                            // lastRemain.
                            lastRemain += text.Substring(i);
                            i = j;
                            break;
                        }
                        // A carriage return before any letter abandons the sequence. A '*' is
                        // written, and the '[' and the characters after it are then printed as
                        // text.
                        if (text[j] == '\r')
                        {
                            Write('*');
                            break;
                        }
                        char ctrlChar = text[j];
                        
                        string param = "";
                        if (j > i + 2)
                        {
                            param = text.Substring(i + 2, j - i - 2);
                        }
                        ParseCmd(ctrlChar, param);
                        i = j;
                        break;
                    case ':':
                        // A ':' followed by a space at the start of a line switches to cite mode,
                        // and the ':' itself is already drawn in DarkCyan. If the ':' ends the
                        // decoded text, the space cannot be seen and cite mode is not entered.
                        if (CurrentCursor.Y == 0)
                        {
                            if (i + 1 < text.Length && text[i + 1] == ' ')
                            {
                                curForeColor = Color.DarkCyan;
                                citeMode = true;
                            }

                        }
                        Write(ch);
                        break;
                    case '\r':
                        // A carriage return only returns to column 0 of the same row and does not
                        // mark the row updated.
                        CurrentCursor.MoveTo(CurrentCursor.X, 0);
                        break;
                    case '\n':
                        // Leaving cite mode resets the foreground to the default, even if an SGR
                        // code changed it during the quoted line.
                        if (citeMode)
                        {
                            curForeColor = Color.DefaultForeColor;
                            citeMode = false;
                        }
                        // The row being left is flagged before the cursor moves. When the cursor
                        // passes the last row, AppendNewLine scrolls and places it at the start of
                        // the last row.
                        Updated[CurrentCursor.X] = true;
                        CurrentCursor.MoveToNextLine();
                        if (CurrentCursor.NeedNewLine)
                        {
                            AppendNewLine();
                        }
                        break;
                    default:
                        Write(ch);
                        break;
                }
            }
            #endregion
        }
        public int Point2Index(int x, int y)
        {
            // Row-major order: with 80 columns, row 2, column 5 is cell 165.
            return x * colNum + y;
        }
        #endregion
        #region private utils
        private void SetSize(int rNum, int cNum)
        {
            // RowNum and ColNum must be set first, because GridNum and the new Cursor are sized
            // from them. The fresh grids are then cleared.
            RowNum = rNum;
            ColNum = cNum;

            CurrentCursor = new Cursor(RowNum, ColNum);
            Contents = new char[GridNum];
            ForeColors = new Color[GridNum];
            BackColors = new Color[GridNum];
            Updated = new bool[RowNum];
            Reset();
            ClearUpdateFlag();
        }
        /// <summary>
        /// Returns six hex digits without a leading '#', which ToHtml places in color attributes.
        /// The default foreground is white, and the default background and any unlisted value are
        /// black.
        /// </summary>
        private static string GetHtmlColorCode(Color color)
        {
            switch (color)
            {
                case Color.Black:
                case Color.DefaultBackColor:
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

                case Color.White:
                case Color.DefaultForeColor:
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
        private void ParseCmd(char ctrlChar, string param)
        {            
            // ctrlChar is the final letter of an ESC [ sequence, and param is the text between '['
            // and that letter.
            switch (ctrlChar)
            {
                case 'A':   // move up n
                    // A count that does not parse, such as an empty param, becomes 1. Each step is
                    // clamped by MoveUp, so ESC[99A on a 24-row screen stops at row 0, and a count
                    // of 0 or less moves nothing; the other three moves work the same way.
                    int rowsUp = 1;
                    int parsedRowsUp = 1;
                    if (int.TryParse(param, out parsedRowsUp))
                        rowsUp = parsedRowsUp;
                    Updated[CurrentCursor.X] = true;//reset curX would make clear color lost,if we want repetition of output
                    for (int i = 0; i < rowsUp; i++)
                        CurrentCursor.MoveUp();
                    break;
                case 'B':   // move down n
                    int rowsDown = 1;
                    int parsedRowsDown = 1;
                    if (int.TryParse(param, out parsedRowsDown))
                        rowsDown = parsedRowsDown;
                    Updated[CurrentCursor.X] = true;//reset curX would make clear color lost,if we want repetition of output

                    for (int i = 0; i < rowsDown; i++)
                        CurrentCursor.MoveDown();
                    break;
                case 'C':   // move right n
                    int colsRight = 1;
                    int parsedColsRight = 1;
                    if (int.TryParse(param, out parsedColsRight))
                        colsRight = parsedColsRight;
                    for (int i = 0; i < colsRight; i++)
                        CurrentCursor.MoveRight();
                    break;
                case 'D':   // move left n
                    int colsLeft = 1;
                    int parsedColsLeft = 1;
                    if (int.TryParse(param, out parsedColsLeft))
                        colsLeft = parsedColsLeft;
                    Updated[CurrentCursor.X] = true;//reset curX would make clear color lost,if we want repetition of output
                    for (int i = 0; i < colsLeft; i++)
                        CurrentCursor.MoveLeft();
                    break;
                case 'm':       // set color/color_background
                    if(param == "")
                    {
                        SetColor(0);//Default status
                        break;
                    }
                    // Codes are applied left to right, so their order matters. '1;31' gives Red,
                    // while '31;1' gives DarkRed and turns on light mode only for later codes.
                    // Parts that are not integers are skipped.
                    var codes = param.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var codeText in codes)
                        {
                            int code = 0;
                            if (int.TryParse(codeText, out code))
                            {
                                SetColor(code);
                            }
                        }
                    
                    break;
                case 'K':   // ClearLine
                    // Clears from the cursor to the end of the row with spaces in the current
                    // colors. Unlike '\0' cells, the cleared area keeps those colors in ToHtml.
                    ClearLine(CurrentCursor.X,CurrentCursor.Y);
                    break;
                case 'J':   // cls
                    // ESC J clears the whole screen whatever its parameter is.
                    Reset();
                    break;
                case 'H':   // moveto [x]:[y]
                    //no param avail , just clear scrn
                    var match = twoParam_re.Match(param);
                    // Parameters are 1-based, so '5;10' moves to row 4, column 9 of the grid. A
                    // position outside the screen moves nothing. A param that is not exactly two
                    // numbers, including an empty one, clears the screen.
                    if (match.Success && match.Length == param.Length)
                    {
                        var x = Int32.Parse(match.Groups[1].Value);
                        var y = Int32.Parse(match.Groups[2].Value);
                        if (x > 0 && y > 0 && x <= RowNum)
                        {
                            if (y > ColNum)
                                break;
                            Updated[CurrentCursor.X] = true;//reset curX would make clear color lost,if we want repetition of output
                            CurrentCursor.MoveTo(x - 1, y - 1);
                            break;
                        }
                    }
                    else
                        Reset();
                    break;
                default:
                    // Other final letters are only logged to the console and otherwise ignored.
                    System.Console.WriteLine("Unknown cmd: " + ctrlChar);
                    break;
            }
        }
        private void SetColor(int param)
        {
            // Applies one SGR code. Codes not listed leave all state unchanged.
            switch (param)
            {
                #region common
                case 0:     // Reset to default
                    lightColorMode = false;
                    curBackColor = Color.DefaultBackColor;
                    curForeColor = Color.DefaultForeColor;
                    break;
                case 1:     //lightcolor mode;but we should not distinguish dark or light while setting color
                    lightColorMode = true;
                    break;
                #endregion

                #region foreground color
                // Foreground codes 30 to 37 choose the bright or dark variant by the value of
                // lightColorMode when each code is applied. For example, 30 gives Grey in light
                // mode and Black otherwise.
                case 30: //black
                    //should we distinguish light color and dark color?!
                    if(lightColorMode)
                    curForeColor = Color.Grey;
                    else
                        curForeColor = Color.Black;
                    break;
                case 31: //red
                    if (lightColorMode)
                        curForeColor = Color.Red;
                    else
                        curForeColor = Color.DarkRed;
                    break;
                case 32: //green
                    if (lightColorMode)
                        curForeColor = Color.Green;
                    else
                        curForeColor = Color.DarkGreen;
                    break;
                case 33: //yellow
                    if (lightColorMode)
                        curForeColor = Color.Yellow;
                    else
                        curForeColor = Color.DarkYellow;
                    break;
                case 34: //blue
                    if (lightColorMode)
                        curForeColor =Color.Blue;
                    else
                        curForeColor =Color.DarkBlue;
                    break;
                case 35: //pink
                    if (lightColorMode)
                        curForeColor = Color.Pink;
                    else
                        curForeColor = Color.DarkPink;
                    break;
                case 36: //cyan
                    if (lightColorMode)
                        curForeColor = Color.Cyan;
                    else
                        curForeColor = Color.DarkCyan;
                    break;
                case 37: //white
                    if (lightColorMode)
                        curForeColor = Color.ShiningWhite;
                    else
                        curForeColor = Color.White;
                    break;
                #endregion

                #region background color
                // Background codes 40 to 47 ignore light mode, and 47 gives Grey, not White.
                case 40:
                    curBackColor = Color.Black;
                    break;
                case 41:
                    curBackColor = Color.DarkRed;
                    break;
                case 42:
                    curBackColor = Color.DarkGreen;
                    break;
                case 43:
                    curBackColor = Color.DarkYellow;
                    break;
                case 44:
                    curBackColor = Color.DarkBlue;
                    break;
                case 45:
                    curBackColor = Color.DarkPink;
                    break;
                case 46:
                    curBackColor = Color.DarkCyan;
                    break;
                case 47:
                    curBackColor = Color.Grey;
                    break;
                #endregion

                default:        //undefined mode
                    break;
            }
        }
        private void Write(char ch)
        {
            // Stores one character at the cursor with the current colors and advances. Once the
            // row is full, further characters are dropped until the cursor moves.
            if (CurrentCursor.ExceedLineLength)
                return;   

            if (Character.NeedTwoByte(ch))
            {
                // A wide character cannot start in the last column. A '\0' is written there
                // instead, which fills the row, and the wide character is dropped.
                if (CurrentCursor.Y == ColNum - 1)
                {
                    Write('\0');
                    return;
                }
                int index = CurrentCursor.Index;
                Contents[index] = ch;
                ForeColors[index] = curForeColor;
                BackColors[index] = curBackColor;
                // Only the content of the second cell is set; its colors keep whatever they held
                // before.
                Contents[index + 1] = '\0'; //skip next one
                CurrentCursor.MoveTo(CurrentCursor.X, CurrentCursor.Y + 2);
            }
            else
            {
                int index = CurrentCursor.Index;
                Contents[index] = ch;
                ForeColors[index] = curForeColor;
                BackColors[index] = curBackColor;
                CurrentCursor.MoveToNext();
            }
        }
        private void AppendNewLine()
        {
            // Scrolls by one row. Each row and its Updated flag are copied from the row below, so
            // row 0 is lost. The last row is then blanked with default colors and marked not
            // updated, and the cursor goes to its first column.
            int startRow = 0;
            for (int i = startRow; i < RowNum - 1; i++)
            {
                for (int j = 0; j < ColNum; j++)
                {
                    int index = Point2Index(i, j);
                    int belowIndex = Point2Index(i + 1, j);
                    Contents[index] = Contents[belowIndex];
                    ForeColors[index] = ForeColors[belowIndex];
                    BackColors[index] = BackColors[belowIndex];
                }
                Updated[i] = Updated[i + 1];
            }
            for (int j = 0; j < ColNum; j++)
            {
                int index = Point2Index(RowNum - 1, j);
                Contents[index] = '\0';
                ForeColors[index] = Color.DefaultForeColor;
                BackColors[index] = Color.DefaultBackColor;
            }
            Updated[RowNum - 1] = false;
            CurrentCursor.MoveTo(RowNum - 1, 0);
        }
        private void ClearLine(int x,int startY)
        {
            // If the cursor is past the last column, startIndex lies beyond endIndex, so no cell
            // is cleared, though the row is still flagged.
            int startIndex = Point2Index(x, startY);
            int endIndex = Point2Index(x, ColNum - 1);
            for (int index = startIndex; index <= endIndex; index++)
            {
                Contents[index] = ' ';
                ForeColors[index] = curForeColor;
                BackColors[index] = curBackColor;
            }
            Updated[x] = true;
        }
        private bool LastCharIsTruncated(byte[] bytes)
        {            
            // Pairs bytes from the start: a byte at 0x80 or above takes itself and the next byte,
            // and any other byte takes one. If the walk passes the end, the last byte is a lone
            // lead byte. For example, {0x41, 0xD6} reaches index 3 against a length of 2 and
            // returns true. An empty array returns false.
            int startIndex = 0;
            while (startIndex < bytes.Length)
            {
                if (bytes[startIndex] >= 0x80 || bytes[startIndex] < 0)// (byte) <128 is ascii
                {
                    startIndex += 2;
                }
                else
                    startIndex += 1;
            }
            return startIndex != bytes.Length;
        }
        #endregion
    }   
}
