// Stand-in BBS server: the board's search expressions, as the plugin's tasks write them, e.g.
// author=='bob'&&sub('Re: ',title)&&(m||g)&&(sub('Re: ',title)!=1)&&(!unread). Values are
// numbers or strings; sub(a,s) is the place of a in s counted from 1 (0 when absent), len(s) the
// length; author, title, m, g, b (the post's mark), unread (for the reader) and attach (posts
// here carry none) name the post's fields.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BbsStandIn
{
    class Filter
    {
        static readonly Regex token = new Regex(@"\G\s*(\d+|'[^']*'|\w+|==|!=|>=|<=|&&|\|\||[()!<>,])");
        private readonly List<string> tokens = new List<string>();
        private int pos;
        private Post post;
        private string reader;

        // The posts that match, or null when the expression cannot be read.
        public static List<Post> Find(List<Post> posts, string expr, string reader)
        {
            Filter f = new Filter { reader = reader };
            int at = 0;
            for (Match m = token.Match(expr); m.Success; m = token.Match(expr, at))
            {
                f.tokens.Add(m.Groups[1].Value);
                at = m.Index + m.Length;
            }
            if (expr.Substring(at).Trim() != "")
                return null;
            try
            {
                return posts.FindAll(p =>
                {
                    f.post = p;
                    f.pos = 0;
                    bool yes = True(f.Or());
                    if (f.pos != f.tokens.Count)
                        throw new FormatException();
                    return yes;
                });
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static bool True(object v)
        {
            return v is int ? (int)v != 0 : ((string)v).Length > 0;
        }

        private bool Next(string t)
        {
            if (pos < tokens.Count && tokens[pos] == t)
            {
                pos++;
                return true;
            }
            return false;
        }

        private string Take()
        {
            if (pos == tokens.Count)
                throw new FormatException();
            return tokens[pos++];
        }

        private object Or()
        {
            object v = And();
            while (Next("||"))
                v = True(And()) | True(v) ? 1 : 0;
            return v;
        }

        private object And()
        {
            object v = Not();
            while (Next("&&"))
                v = True(Not()) & True(v) ? 1 : 0;
            return v;
        }

        private object Not()
        {
            if (Next("!"))
                return True(Not()) ? 0 : 1;
            object a = Value();
            foreach (string op in new[] { "==", "!=", ">=", "<=", ">", "<" })
            {
                if (!Next(op))
                    continue;
                object b = Value();
                int c = a is int && b is int ? ((int)a).CompareTo((int)b) : string.CompareOrdinal(a.ToString(), b.ToString());
                bool yes = op == "==" ? c == 0 : op == "!=" ? c != 0 : op == ">=" ? c >= 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c < 0;
                return yes ? 1 : 0;
            }
            return a;
        }

        private object Value()
        {
            string t = Take();
            int n;
            if (t == "(")
            {
                object v = Or();
                if (!Next(")"))
                    throw new FormatException();
                return v;
            }
            if (t.StartsWith("'"))
                return t.Substring(1, t.Length - 2);
            if (int.TryParse(t, out n))
                return n;
            if (Next("("))
            {
                List<string> args = new List<string> { Or().ToString() };
                while (Next(","))
                    args.Add(Or().ToString());
                if (!Next(")"))
                    throw new FormatException();
                if (t == "len" && args.Count == 1)
                    return args[0].Length;
                if (t == "sub" && args.Count == 2)
                    return args[1].IndexOf(args[0], StringComparison.Ordinal) + 1;
                throw new FormatException();
            }
            switch (t)
            {
                case "author":
                    return post.Author;
                case "title":
                    return post.Title;
                case "m":
                case "g":
                case "b":
                    return post.Mark == t[0] ? 1 : 0;
                case "unread":
                    return post.ReadBy.Contains(reader) ? 0 : 1;
                case "attach":
                    return 0;
            }
            throw new FormatException();
        }
    }
}
