using System.Windows.Forms;

namespace TalnoMex.iHunter.Plugins.BBS
{
  /// <summary>
  /// Defines common-used symbols in a general telnet client.
  /// </summary>
  public static class Character
  {
    public const char CR = '\r';    // CR: \x0D - ‘\r’,回车 (Carrige Return)
    public const char LF = '\n';    // LF: \x0A - ‘\n’,换行 (Line Feed)
    public const char ESC = '\x1b'; // Escape: \x1b - ‘\e’,escape 
    public const char NUL = '\0';   // NUL: \x00 - '\0',空 (Null)
    public const string HtmlSpace = "&nbsp;";

    public const string CRLF = "\r\n"; // meaning "newline"/"Enter"
    public const string DoubleESC = "\x1b\x1b"; // ESC typed twice: a literal ESC in the board's editor

    /// <summary>
    /// The bytes a terminal sends for a key: Ctrl with a letter gives its control character
    /// (Ctrl+W is \x17); the arrows, Home and End give their VT100/VT220 escape sequences.
    /// </summary>
    public static string GetControlString(Keys key, Keys modifier)
    {
      if (modifier == Keys.Control && key >= Keys.A && key <= Keys.Z)
        return ((char)(key - Keys.A + 1)).ToString();
      switch (key)
      {
        case Keys.Up:
          return "\x1b[A";
        case Keys.Down:
          return "\x1b[B";
        case Keys.Right:
          return "\x1b[C";
        case Keys.Left:
          return "\x1b[D";
        case Keys.Home:
          return "\x1b[1~";
        case Keys.End:
          return "\x1b[4~";
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// The number of terminal columns a string takes: two for a character that NeedTwoByte
    /// reports, one for any other.
    /// </summary>
    public static int GetStringLengthInTerm(string str)
    {
      int length = 0;
      foreach (char ch in str)
        length += NeedTwoByte(ch) ? 2 : 1;
      return length;
    }

    #region Legacy
    /// <summary>
    /// 判定某字符是否需要其后续的字符。这并不等于全角/半角字符的概念。
    /// 暂时的代替方法
    /// </summary>
    /// <param name="ch"></param>
    /// <returns></returns>
    public static bool NeedTwoByte(char ch)
    {
      return ch >= 128;
    }
    #endregion
  }

}
