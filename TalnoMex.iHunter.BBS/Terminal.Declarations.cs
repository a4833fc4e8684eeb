/*
 * Holds the terminal's shared state: the grid size, the current cursor, three parallel per-cell
 * arrays for characters, foreground colors and background colors, and the current colors and light
 * flag. Control sequences set the current colors and flag, and writes copy them into each cell.
 * Position i in every array describes the same screen cell, which is addressed through the
 * cursor's Index.
 */
using System;
using System.Text.RegularExpressions;

namespace TalnoMex.iHunter.BBS
{
    public partial class Terminal
    {

        /// <summary>
        /// 当前内容中，构造、解析及写入中使用的颜色指针
        /// </summary>
        private Color curForeColor;
        private Color curBackColor;
        private bool citeMode;
        private bool lightColorMode;

        private int rowNum;
        private int colNum;
        private int termSize;

        /// <summary>
        /// The pattern is unanchored, so ParseCmd compares the match length with the whole
        /// parameter.
        /// </summary>
        private Regex twoParam_re = new Regex(@"(\d+);(\d+)");

        /// <summary>
        /// 上一次分析剩下来的块
        /// </summary>
        private string lastRemain = "";

        #region 属性区. Attribute section.

        /// <summary>
        /// 行数
        /// </summary>
        public int RowNum
        {
            get
            {
                return rowNum;
            }
            private set
            {
                rowNum = value;
                // Both setters recompute termSize from the two counts, so GridNum always equals
                // rows times columns: 24 rows by 80 columns gives 1920.
                termSize = rowNum * colNum;
            }
        }

        /// <summary>
        /// 列数
        /// </summary>
        public int ColNum
        {
            get
            {
                return colNum;
            }
            set
            {
                colNum = value;
                termSize = rowNum * colNum;
            }
        }

        public int GridNum
        {
            get
            {
                return termSize;
            }
        }

        /// <summary>
        /// 当前写入焦点。
        /// </summary>
        public Cursor CurrentCursor { get; private set; }

        /// <summary>
        /// 用于保存接收到的字符流
        /// </summary>
        public char[] Contents { get; private set; }

        /// <summary>
        /// 存储文本的颜色，实际上的文本色
        /// </summary>
        public Color[] ForeColors { get; private set; }

        /// <summary>
        /// 用于保存与文本相对应的背景颜色。
        /// </summary>
        public Color[] BackColors { get; private set; }
        #endregion

        /// <summary>
        /// 终端显示使用的颜色
        /// </summary>
        public enum Color
        {
            /// <summary>
            /// The two defaults stand apart from the palette. SetColor uses the dark names for
            /// normal foregrounds and for all backgrounds, and the bright names for foregrounds in
            /// light mode.
            /// </summary>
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
    }
}
