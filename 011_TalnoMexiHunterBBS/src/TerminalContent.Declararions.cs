namespace TalnoMex.iHunter.BBS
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
