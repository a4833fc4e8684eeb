/*
 * Interprets the command letter and parameter text of an ANSI-style escape sequence and applies it
 * to the terminal state. Letters A to D and H move CurrentCursor; m feeds each numeric parameter
 * in turn through SetColor, which updates the current colors and the light flag that later writes
 * copy into cells; K clears the rest of the line and J calls Reset. The parameter arrives as raw
 * text, so one switch can handle sequences with zero, one or several semicolon-separated values.
 */
using System;
using System.Text.RegularExpressions;

namespace TalnoMex.iHunter.BBS
{
    public partial class Terminal
    {

        /// <summary>
        /// 解析一个控制序列，并执行。
        /// </summary>
        /// <param name="ctrlChar"></param>
        /// <param name="param">控制命令的参数，字符串型传递参数值，便于同现存的一参数或多参数的形式兼容。</param>
        private void ParseCmd(char ctrlChar, string param)
        {
            int times, paramValue;
            switch (ctrlChar)
            {
                case 'A':
                    // A missing or unparsable count falls back to one step, because TryParse
                    // writes 0 into paramValue on failure while times keeps its default. An empty
                    // parameter moves once, "3" moves three times, and "0" or a negative number
                    // does not move at all. Each step stops at the grid edge, so "99" from row 2
                    // ends at row 0.
                    times = 1;
                    paramValue = 1;
                    if (Int32.TryParse(param, out paramValue))
                        times = paramValue;

                    for (int i = 0; i < times; i++)
                        CurrentCursor.MoveUp();

                    return;

                case 'B':
                    // Same count rule as A; MoveDown stops at the last row.
                    times = 1;
                    paramValue = 1;
                    if (Int32.TryParse(param, out paramValue))
                        times = paramValue;

                    for (int i = 0; i < times; i++)
                        CurrentCursor.MoveDown();

                    return;

                case 'C':
                    // Same count rule as A; MoveRight stops at the last column instead of wrapping
                    // to the next row.
                    times = 1;
                    paramValue = 1;
                    if (Int32.TryParse(param, out paramValue))
                        times = paramValue;

                    for (int i = 0; i < times; i++)
                        CurrentCursor.MoveRight();
                    return;

                case 'D':
                    times = 1;
                    paramValue = 1;
                    if (Int32.TryParse(param, out paramValue))
                        times = paramValue;

                    for (int i = 0; i < times; i++)
                        CurrentCursor.MoveLeft();
                    return;

                case 'm':
                    // An empty parameter list acts like an explicit 0, so it also turns light mode
                    // off.
                    if (param == "")
                    {
                        // \x1b[m means that return to default color
                        this.SetColor(0);

                        return;
                    }

                    // Empty pieces from doubled or trailing semicolons are dropped, and
                    // non-numeric pieces are skipped by TryParse. Codes apply left to right, so
                    // order matters: "1;31" turns on light mode before choosing Red, while "31;1"
                    // picks DarkRed and the light flag only affects later foreground codes.
                    string[] colorParams = param.Split(new char[] { ';' },
                                                      System.StringSplitOptions.RemoveEmptyEntries);

                    foreach (string s in colorParams)
                    {
                        paramValue = 0;
                        if (Int32.TryParse(s, out paramValue))
                        {
                            SetColor(paramValue);
                        }
                    }

                    return;

                case 'K':
                    // Clears from the cursor's column to the end of its row and ignores any
                    // parameter; the cursor does not move.
                    this.ClearLine(CurrentCursor.X, CurrentCursor.Y);
                    return;

                case 'J':
                    // Calls Reset whatever the J parameter is.
                    this.Reset();
                    return;

                case 'H':
                    Match match = twoParam_re.Match(param);

                    // The regex is unanchored, so the length check requires the whole parameter to
                    // be exactly digits, a semicolon, then digits. "5;10" passes, while "x5;10" or
                    // "5;10x" do not. Any other form, including an empty parameter, goes to Reset.
                    if (match.Success && match.Length == param.Length)
                    {
                        int x = int.Parse(match.Groups[1].Value);
                        int y = int.Parse(match.Groups[2].Value);

                        // Parameters are 1-based, row first and column second, and a zero in
                        // either one makes the whole command do nothing. "5;10" moves to row 4,
                        // column 9 of the cursor's 0-based grid.
                        if (x <= 0 || y <= 0)
                            return;

                        CurrentCursor.MoveTo(x - 1, y - 1);

                        return;
                    }
                    else
                    {
                        // 或者只有\x1b[H，因此Reset()
                        this.Reset();
                    }

                    return;

                default:
                    // Unrecognized letters are only logged to the console, and the terminal state
                    // is left untouched.
                    Console.WriteLine("Unknown cmd: " + ctrlChar);
                    return;
            }
        }

        /// <summary>
        /// 控制color和lightColorMode的形式。
        /// </summary>
        /// <param name="param"></param>
        private void SetColor(int param)
        {
            // Only the fields named in a case change, so 38, 39 and any code without a case leave
            // everything as it is. Foreground codes 30–37 read lightColorMode at the moment of the
            // call, so code 1 must come before the color code. Background codes 40–47 always use a
            // single palette and ignore the flag.
            switch (param)
            {
                case 0:
                    // Code 0 is the only code that clears light mode, and it also restores both
                    // default colors.
                    lightColorMode = false;
                    curBackColor = Color.DefaultBackColor;
                    curForeColor = Color.DefaultForeColor;
                    break;

                case 1:
                    // Only sets the flag; a foreground color that is already chosen keeps its
                    // value.
                    lightColorMode = true;
                    break;

                case 30:
                    if (lightColorMode)
                        curForeColor = Color.Grey;
                    else
                        curForeColor = Color.Black;
                    break;

                case 31:
                    if (lightColorMode)
                        curForeColor = Color.Red;
                    else
                        curForeColor = Color.DarkRed;
                    break;

                case 32:
                    if (lightColorMode)
                        curForeColor = Color.Green;
                    else
                        curForeColor = Color.DarkGreen;
                    break;

                case 33:
                    if (lightColorMode)
                        curForeColor = Color.Yellow;
                    else
                        curForeColor = Color.DarkYellow;
                    break;

                case 34:
                    if (lightColorMode)
                        curForeColor = Color.Blue;
                    else
                        curForeColor = Color.DarkBlue;
                    break;

                case 35:
                    if (lightColorMode)
                        curForeColor = Color.Pink;
                    else
                        curForeColor = Color.DarkPink;
                    break;

                case 36:
                    if (lightColorMode)
                        curForeColor = Color.Cyan;
                    else
                        curForeColor = Color.DarkCyan;
                    break;

                case 37:
                    if (lightColorMode)
                        curForeColor = Color.ShiningWhite;
                    else
                        curForeColor = Color.White;
                    break;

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
                    // Code 47 maps to Grey, not White, the same value light-mode code 30 gives the
                    // foreground.
                    curBackColor = Color.Grey;
                    break;

                case 38: break;

                case 39: break;
            }
        }
    }
}
