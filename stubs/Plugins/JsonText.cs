// Shared JSON text layer behind the stand-ins for JsonFx.Json and MiniJSON (Facebook.MiniJSON,
// HSMiniJSON): a small parser to a plain tree and the writing of scalars, in invariant culture.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace StubJson
{
    /// <summary>A number kept as its source text, so a reader can convert it exactly to the target type.</summary>
    internal sealed class JsonNumber
    {
        public readonly string Text;
        public JsonNumber(string text) { Text = text; }
    }

    internal sealed class JsonText
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly string _s;
        readonly Func<string, object> _number;
        int _i;

        JsonText(string s, Func<string, object> number) { _s = s; _number = number; }

        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt; (in source order), arrays List&lt;object&gt;,
        /// numbers whatever `number` makes of their text. Malformed text throws FormatException.
        /// </summary>
        public static object Parse(string s, Func<string, object> number)
        {
            var p = new JsonText(s, number);
            object v = p.Value();
            p.Skip();
            if (p._i < s.Length) throw p.Error("trailing text");
            return v;
        }

        /// <summary>An integer as int (when asked and it fits) or long, anything else as double.</summary>
        public static object PlainNumber(string text, bool preferInt)
        {
            long l;
            if (long.TryParse(text, NumberStyles.Integer, Inv, out l))
                return preferInt && l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
            return double.Parse(text, NumberStyles.Float, Inv);
        }

        FormatException Error(string what) { return new FormatException("JSON: " + what + " at " + _i); }

        void Skip() { while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++; }

        bool Eat(char c)
        {
            Skip();
            if (_i < _s.Length && _s[_i] == c) { _i++; return true; }
            return false;
        }

        void Expect(char c) { if (!Eat(c)) throw Error("expected '" + c + "'"); }

        bool Word(string w)
        {
            if (string.CompareOrdinal(_s, _i, w, 0, w.Length) != 0) return false;
            _i += w.Length;
            return true;
        }

        object Value()
        {
            Skip();
            if (_i >= _s.Length) throw Error("unexpected end");
            char c = _s[_i];
            if (c == '{')
            {
                _i++;
                var d = new Dictionary<string, object>();
                if (Eat('}')) return d;
                do
                {
                    Skip();
                    if (_i >= _s.Length || _s[_i] != '"') throw Error("expected a key");
                    string key = Str();
                    Expect(':');
                    d[key] = Value();
                } while (Eat(','));
                Expect('}');
                return d;
            }
            if (c == '[')
            {
                _i++;
                var l = new List<object>();
                if (Eat(']')) return l;
                do l.Add(Value()); while (Eat(','));
                Expect(']');
                return l;
            }
            if (c == '"') return Str();
            if (Word("true")) return true;
            if (Word("false")) return false;
            if (Word("null")) return null;
            int start = _i;
            while (_i < _s.Length && "+-.eE0123456789".IndexOf(_s[_i]) >= 0) _i++;
            string text = _s.Substring(start, _i - start);
            double unused;
            if (!double.TryParse(text, NumberStyles.Float, Inv, out unused)) throw Error("unexpected '" + c + "'");
            return _number(text);
        }

        string Str()
        {
            _i++;
            var sb = new StringBuilder();
            while (true)
            {
                if (_i >= _s.Length) throw Error("unterminated string");
                char c = _s[_i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (_i >= _s.Length) throw Error("unterminated string");
                char e = _s[_i++];
                switch (e)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        if (_i + 4 > _s.Length) throw Error("bad \\u escape");
                        sb.Append((char)ushort.Parse(_s.Substring(_i, 4), NumberStyles.HexNumber, Inv));
                        _i += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }

        public static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>
        /// Writes null, strings, chars, bools, enums (by name), numbers (round-trip text; NaN and
        /// infinities as strings), DateTime (ISO 8601 "o") and TimeSpan ("c"). False for anything else.
        /// </summary>
        public static bool WriteScalar(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); return true;
                case string s: WriteString(sb, s); return true;
                case char c: WriteString(sb, c.ToString()); return true;
                case bool b: sb.Append(b ? "true" : "false"); return true;
                case Enum e: WriteString(sb, e.ToString()); return true;
                case DateTime t: WriteString(sb, t.ToString("o", Inv)); return true;
                case TimeSpan t: WriteString(sb, t.ToString("c", Inv)); return true;
                case double d:
                    if (double.IsNaN(d) || double.IsInfinity(d)) WriteString(sb, d.ToString("R", Inv));
                    else sb.Append(d.ToString("R", Inv));
                    return true;
                case float f:
                    if (float.IsNaN(f) || float.IsInfinity(f)) WriteString(sb, f.ToString("R", Inv));
                    else sb.Append(f.ToString("R", Inv));
                    return true;
            }
            if (v.GetType().IsPrimitive || v is decimal)
            {
                sb.Append(((IFormattable)v).ToString(null, Inv));
                return true;
            }
            return false;
        }
    }

    /// <summary>The MiniJSON behaviour shared by Facebook.MiniJSON.Json and HSMiniJSON.Json.</summary>
    internal static class MiniJson
    {
        /// <summary>
        /// Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null;
        /// null also for null or malformed text.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                return JsonText.Parse(json, t => JsonText.PlainNumber(t, false));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Dictionaries as objects (keys by ToString), other collections as arrays, other objects by ToString.</summary>
        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            if (JsonText.WriteScalar(sb, v)) return;
            if (v is IDictionary d)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in d)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    JsonText.WriteString(sb, e.Key.ToString());
                    sb.Append(':');
                    Write(sb, e.Value);
                }
                sb.Append('}');
            }
            else if (v is IEnumerable list)
            {
                sb.Append('[');
                bool first = true;
                foreach (object x in list)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, x);
                }
                sb.Append(']');
            }
            else
            {
                JsonText.WriteString(sb, v.ToString());
            }
        }
    }
}
