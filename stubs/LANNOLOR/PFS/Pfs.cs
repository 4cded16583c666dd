// Stand-in for the maker's LANNOLOR.PFS library: writes and reads the plain PFS text form
// ([Section] ... EndSect  // Section, keyword = values; strings single-quoted; indices 1-based).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LANNOLOR.PFS
{
    public class PFSBuilder
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly Stack<string> _open = new Stack<string>();

        private string Indent => new string(' ', 3 * _open.Count);

        public void AddTarget(string name)
        {
            _text.Append(Indent).Append('[').Append(name).AppendLine("]");
            _open.Push(name);
        }

        public void AddKeywordValues(string keyword, params object[] values)
        {
            var parts = (values ?? new object[0]).Select(Format);
            _text.Append(Indent).Append(keyword).Append(" = ").AppendLine(string.Join(", ", parts));
        }

        public void EndSection()
        {
            if (_open.Count == 0) throw new InvalidOperationException("No open section.");
            var name = _open.Pop();
            _text.Append(Indent).Append("EndSect  // ").AppendLine(name);
        }

        public void Write(string fileName)
        {
            while (_open.Count > 0) EndSection();
            File.WriteAllText(fileName, _text.ToString());
        }

        private static string Format(object v)
        {
            switch (v)
            {
                case null: return "''";
                case string s: return "'" + s + "'";
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + v + "'";
            }
        }
    }

    public class PFSFile
    {
        private readonly List<PFSSection> _targets = new List<PFSSection>();

        public PFSFile(string fileName)
        {
            var stack = new Stack<PFSSection>();
            foreach (var raw in File.ReadAllLines(fileName))
            {
                var line = StripComment(raw).Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var section = new PFSSection(line.Substring(1, line.Length - 2).Trim());
                    // Only top-level sections are kept in this stub. A nested section still takes
                    // its own keywords, but it is not attached to its parent and cannot be
                    // reached, whereas the library's sections return their sub-sections through
                    // GetSection.
                    if (stack.Count == 0) _targets.Add(section);
                    stack.Push(section);
                }
                else if (line.StartsWith("EndSect", StringComparison.OrdinalIgnoreCase))
                {
                    if (stack.Count > 0) stack.Pop();
                }
                else if (stack.Count > 0 && line.IndexOf('=') > 0)
                {
                    var eq = line.IndexOf('=');
                    stack.Peek().Keywords.Add(new PFSKeyword(line.Substring(0, eq).Trim(), SplitValues(line.Substring(eq + 1))));
                }
            }
        }

        /// <summary>The index-th (1-based) top-level section of that name, or null.</summary>
        public PFSSection GetTarget(string name, int index = 1)
        {
            return _targets.Where(s => s.Name == name).Skip(index - 1).FirstOrDefault();
        }

        private static string StripComment(string line)
        {
            var quoted = false;
            for (int i = 0; i < line.Length - 1; i++)
            {
                if (line[i] == '\'' || line[i] == '"') quoted = !quoted;
                else if (!quoted && line[i] == '/' && line[i + 1] == '/') return line.Substring(0, i);
            }
            return line;
        }

        private static List<PFSParameter> SplitValues(string text)
        {
            var ret = new List<PFSParameter>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    else current.Append(c);
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == ',')
                {
                    ret.Add(new PFSParameter(current.ToString().Trim()));
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.Length > 0 || ret.Count > 0 || text.Trim().Length > 0) ret.Add(new PFSParameter(current.ToString().Trim()));
            return ret;
        }
    }

    public class PFSSection
    {
        public PFSSection(string name)
        {
            Name = name;
        }

        public string Name { get; }
        internal List<PFSKeyword> Keywords { get; } = new List<PFSKeyword>();

        /// <summary>The index-th (1-based) keyword of that name, or null.</summary>
        public PFSKeyword GetKeyword(string name, int index = 1)
        {
            return Keywords.Where(k => k.Name == name).Skip(index - 1).FirstOrDefault();
        }
    }

    public class PFSKeyword
    {
        private readonly List<PFSParameter> _parameters;

        public PFSKeyword(string name, List<PFSParameter> parameters)
        {
            Name = name;
            _parameters = parameters;
        }

        public string Name { get; }

        /// <summary>The 1-based parameter.</summary>
        public PFSParameter GetParameter(int index)
        {
            if (index < 1 || index > _parameters.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return _parameters[index - 1];
        }
    }

    public class PFSParameter
    {
        private readonly string _value;

        public PFSParameter(string value)
        {
            _value = value;
        }

        public int ToInt() => int.Parse(_value, CultureInfo.InvariantCulture);

        /// <summary>The raw value, unquoted.</summary>
        public override string ToString() => _value;
    }
}
