// Stand-in for Pixel Crushers Dialogue System's Lua layer (Lua, Lua.Result, DialogueLua, Condition): a variable table and a tiny evaluator, no full Lua.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The Lua environment: the Variable[] table and an evaluator for the forms the data uses:
    /// literals (true, false, nil, numbers, "strings"), Variable["x"], + and -, comparisons
    /// (== ~= &lt; &lt;= &gt; &gt;=), not/and/or, parentheses, and assignments Variable["x"] = expr
    /// separated by ';' or new lines.
    /// </summary>
    public static class Lua
    {
        /// <summary>
        /// A Lua value: bool, number (double), string, or nil (null).
        /// </summary>
        public struct Result
        {
            private readonly object _value;

            internal Result(object value)
            {
                _value = value;
            }

            internal object value => _value;

            public bool isBool => _value is bool;

            public bool isNumber => _value is double;

            public string asString => _value switch
            {
                null => string.Empty,
                bool b => b ? "true" : "false",
                double d => d.ToString(CultureInfo.CurrentCulture),
                _ => _value.ToString()
            };
        }

        private static readonly Dictionary<string, object> Variables = new();
        private static readonly List<string> VariableNames = new();

        static Lua() => UnityEngine.StandIn.Engine.Resetting += ClearVariables;

        internal static IEnumerable<string> GetVariableNames() => VariableNames.ToArray();

        internal static object GetVariable(string name) =>
            name != null && Variables.TryGetValue(name, out var value) ? value : null;

        internal static void SetVariable(string name, object value)
        {
            value = ToLuaValue(value);
            if (value == null)
            {
                if (Variables.Remove(name)) VariableNames.Remove(name);
                return;
            }

            if (!Variables.ContainsKey(name)) VariableNames.Add(name);
            Variables[name] = value;
        }

        internal static void ClearVariables()
        {
            Variables.Clear();
            VariableNames.Clear();
        }

        private static object ToLuaValue(object value) => value switch
        {
            null => null,
            bool or string or double => value,
            IConvertible c when value is not char => Convert.ToDouble(c, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        /// <summary>
        /// Evaluates a condition; an empty one is true, one that does not parse is false.
        /// </summary>
        internal static bool IsTrue(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return true;
            try
            {
                var parser = new Parser(condition);
                var result = parser.Expression();
                parser.ExpectEnd();
                return IsTruthy(result);
            }
            catch (FormatException e)
            {
                Debug.LogWarning($"Dialogue System: Lua condition '{condition}' failed: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs a script of assignments.
        /// </summary>
        internal static void Run(string script)
        {
            if (string.IsNullOrWhiteSpace(script)) return;
            try
            {
                new Parser(script).Statements();
            }
            catch (FormatException e)
            {
                Debug.LogWarning($"Dialogue System: Lua script '{script}' failed: {e.Message}");
            }
        }

        /// <summary>
        /// Reads a Lua literal as the database writes initial values: true/false, a number, or text
        /// (quoted or not).
        /// </summary>
        internal static object ParseLiteral(string text)
        {
            text = text?.Trim() ?? string.Empty;
            if (text == "true") return true;
            if (text == "false") return false;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[^1] == text[0]) return text[1..^1];
            return text;
        }

        private static bool IsTruthy(object value) => value != null && !(value is bool b && !b);

        private sealed class Parser
        {
            private readonly string _text;
            private int _pos;

            public Parser(string text)
            {
                _text = text;
            }

            public void Statements()
            {
                while (true)
                {
                    SkipSeparators();
                    if (_pos >= _text.Length) return;
                    var name = VariableReference();
                    SkipSpace();
                    if (!Take("=") || Peek("=")) throw new FormatException("assignment expected");
                    SetVariable(name, Expression());
                    SkipSpace();
                    if (_pos < _text.Length && _text[_pos] != ';' && _text[_pos] != '\n' && _text[_pos] != '\r')
                        throw new FormatException($"unexpected '{_text[_pos]}'");
                }
            }

            public void ExpectEnd()
            {
                SkipSeparators();
                if (_pos < _text.Length) throw new FormatException($"unexpected '{_text[_pos]}'");
            }

            public object Expression()
            {
                var left = And();
                while (TakeWord("or"))
                {
                    var right = And();
                    left = IsTruthy(left) ? left : right;
                }
                return left;
            }

            private object And()
            {
                var left = Not();
                while (TakeWord("and"))
                {
                    var right = Not();
                    left = IsTruthy(left) ? right : left;
                }
                return left;
            }

            private object Not()
            {
                if (TakeWord("not")) return !IsTruthy(Not());
                return Comparison();
            }

            private object Comparison()
            {
                var left = Sum();
                SkipSpace();
                foreach (var op in new[] { "==", "~=", "<=", ">=", "<", ">" })
                {
                    if (!Take(op)) continue;
                    var right = Sum();
                    switch (op)
                    {
                        case "==": return Equals(left, right);
                        case "~=": return !Equals(left, right);
                    }
                    int order = left is double a && right is double b ? a.CompareTo(b)
                        : left is string s && right is string t ? string.CompareOrdinal(s, t)
                        : throw new FormatException("attempt to compare " + TypeName(left) + " with " + TypeName(right));
                    return op switch { "<" => order < 0, "<=" => order <= 0, ">" => order > 0, _ => order >= 0 };
                }
                return left;
            }

            private object Sum()
            {
                var left = Unary();
                while (true)
                {
                    SkipSpace();
                    bool plus = Take("+");
                    if (!plus && !Take("-")) return left;
                    var right = Unary();
                    // Unlike Lua, a string that reads as a number is not coerced for arithmetic
                    // here, so "10" + 1 throws instead of giving 11.
                    if (left is not double a || right is not double b)
                        throw new FormatException("attempt to perform arithmetic on " + TypeName(left is double ? right : left));
                    left = plus ? a + b : a - b;
                }
            }

            private object Unary()
            {
                SkipSpace();
                if (Take("-"))
                {
                    var v = Unary();
                    return v is double d ? -d : throw new FormatException("attempt to negate " + TypeName(v));
                }
                return Primary();
            }

            private object Primary()
            {
                SkipSpace();
                if (_pos >= _text.Length) throw new FormatException("unexpected end");
                char c = _text[_pos];
                if (c == '(')
                {
                    _pos++;
                    var v = Expression();
                    SkipSpace();
                    if (!Take(")")) throw new FormatException("')' expected");
                    return v;
                }
                if (c == '"' || c == '\'') return StringLiteral();
                // Numbers are read as digits and dots only, so forms that Lua accepts, such as 1e3
                // or 0x10, fail to parse here.
                if (char.IsDigit(c) || c == '.')
                {
                    int start = _pos;
                    while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.')) _pos++;
                    return double.Parse(_text.AsSpan(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (TakeWord("true")) return true;
                if (TakeWord("false")) return false;
                if (TakeWord("nil")) return null;
                // Any other word is an error in this stub, whereas Lua reads an undefined global
                // name as nil.
                return GetVariable(VariableReference());
            }

            private string VariableReference()
            {
                if (!TakeWord("Variable")) throw new FormatException("Variable[\"name\"] expected");
                SkipSpace();
                if (!Take("[")) throw new FormatException("'[' expected");
                SkipSpace();
                var name = StringLiteral();
                SkipSpace();
                if (!Take("]")) throw new FormatException("']' expected");
                return name;
            }

            /// <summary>
            /// Text runs to the next matching quote with no escape handling, unlike Lua, where a
            /// backslash escapes a quote inside a string.
            /// </summary>
            private string StringLiteral()
            {
                if (_pos >= _text.Length || (_text[_pos] != '"' && _text[_pos] != '\''))
                    throw new FormatException("string expected");
                char quote = _text[_pos++];
                int end = _text.IndexOf(quote, _pos);
                if (end < 0) throw new FormatException("unfinished string");
                var s = _text.Substring(_pos, end - _pos);
                _pos = end + 1;
                return s;
            }

            private bool TakeWord(string word)
            {
                SkipSpace();
                if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0) return false;
                int after = _pos + word.Length;
                if (after < _text.Length && (char.IsLetterOrDigit(_text[after]) || _text[after] == '_')) return false;
                _pos = after;
                return true;
            }

            private bool Take(string symbol)
            {
                if (!Peek(symbol)) return false;
                _pos += symbol.Length;
                return true;
            }

            private bool Peek(string symbol) => string.CompareOrdinal(_text, _pos, symbol, 0, symbol.Length) == 0;

            private void SkipSpace()
            {
                while (_pos < _text.Length && (_text[_pos] == ' ' || _text[_pos] == '\t')) _pos++;
            }

            private void SkipSeparators()
            {
                while (_pos < _text.Length && (char.IsWhiteSpace(_text[_pos]) || _text[_pos] == ';')) _pos++;
            }

            private static string TypeName(object v) => v switch
            {
                null => "nil", bool => "boolean", double => "number", _ => "string"
            };
        }
    }

    /// <summary>
    /// The Dialogue System's access to the Lua Variable[] table.
    /// </summary>
    public static class DialogueLua
    {
        public static Lua.Result GetVariable(string variable) => new Lua.Result(Lua.GetVariable(variable));

        /// <summary>
        /// The names of all variables, in the order they were first set.
        /// </summary>
        public static IEnumerable<string> GetAllVariables() => Lua.GetVariableNames();

        /// <summary>
        /// Stores bools and strings as they are and any other number as a Lua number; null removes the
        /// variable.
        /// </summary>
        public static void SetVariable(string variable, object value) => Lua.SetVariable(variable, value);
    }

    /// <summary>
    /// A condition made of Lua expressions; it holds when every one of them is true.
    /// </summary>
    [Serializable]
    public class Condition
    {
        public string[] luaConditions = new string[0];

        /// <summary>
        /// The interactor is ignored here, so only the Lua conditions decide, unlike the Dialogue
        /// System's Condition, which also tests the interactor against its accepted tags and game
        /// objects.
        /// </summary>
        public bool IsTrue(Transform interactor)
        {
            if (luaConditions == null) return true;
            foreach (var luaCondition in luaConditions)
            {
                if (!Lua.IsTrue(luaCondition)) return false;
            }
            return true;
        }
    }
}
