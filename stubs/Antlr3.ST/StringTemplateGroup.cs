// A small stand-in for the StringTemplate 3 library (Antlr3.ST), written for this project:
// a template group read from the text of a .stg group file, and the parser of that text, which
// turns each template body into closures run by StringTemplate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Antlr3.ST.Language;

namespace Antlr3.ST
{
    public class StringTemplateGroup
    {
        internal readonly Dictionary<string, TemplateDef> Templates = new Dictionary<string, TemplateDef>();
        internal readonly Dictionary<string, GroupMap> Maps = new Dictionary<string, GroupMap>();

        public StringTemplateGroup(TextReader reader)
        {
            new GroupParser(reader.ReadToEnd(), this).ParseGroup();
        }

        public string Name { get; internal set; }

        public string SuperGroupName { get; internal set; }

        public StringTemplateGroup SuperGroup { get; set; }

        public StringTemplate GetInstanceOf(string templateName)
        {
            var def = FindTemplate(templateName);
            return def == null ? null : new StringTemplate(def, this, null);
        }

        internal TemplateDef FindTemplate(string name)
        {
            TemplateDef def = null;
            for (var group = this; group != null && !group.Templates.TryGetValue(name, out def); group = group.SuperGroup) { }
            return def;
        }

        internal GroupMap FindMap(string name)
        {
            GroupMap map = null;
            for (var group = this; group != null && !group.Maps.TryGetValue(name, out map); group = group.SuperGroup) { }
            return map;
        }
    }

    internal class TemplateDef
    {
        public StringTemplateGroup Group;
        public List<string> Args;
        public IList<FormalArgument> FormalArguments;
        public Action<StringTemplate, StringBuilder> Body;
    }

    internal class GroupMap
    {
        public readonly Dictionary<string, string> Items = new Dictionary<string, string>();
        public bool KeyIsDefault;
        public string Default;

        public object Get(string key)
        {
            string value;
            return Items.TryGetValue(key, out value) ? value : KeyIsDefault ? key : Default;
        }
    }

    internal class GroupParser
    {
        private class Token
        {
            public string Kind;   // text, comment, if, elseif, else, endif, expr
            public string Text;
            public bool Column0;
            public Func<StringTemplate, object> Condition;
            public Action<StringTemplate, StringBuilder> Node;
        }

        private readonly string _src;
        private readonly StringTemplateGroup _group;
        private int _pos;

        public GroupParser(string src, StringTemplateGroup group)
        {
            _src = src;
            _group = group;
        }

        public void ParseGroup()
        {
            if (!Keyword("group"))
                throw Error("'group' expected");
            _group.Name = Id();
            if (Eat(":"))
                _group.SuperGroupName = Id();
            // The interface names are read and dropped, whereas StringTemplate 3 checks the group
            // against the templates its interfaces declare.
            if (Keyword("implements"))
                do Id(); while (Eat(","));
            Expect(";");
            while (SkipSpace() < _src.Length)
            {
                var name = Id();
                if (Eat("::="))
                    ParseMap(name);
                else
                    ParseTemplate(name);
            }
        }

        private void ParseMap(string name)
        {
            var map = new GroupMap();
            Expect("[");
            if (!Eat("]"))
            {
                do
                {
                    if (Keyword("default"))
                    {
                        Expect(":");
                        if (Keyword("key"))
                            map.KeyIsDefault = true;
                        else
                            map.Default = StringLiteral();
                        break;
                    }
                    var key = StringLiteral();
                    Expect(":");
                    map.Items[key] = StringLiteral();
                } while (Eat(","));
                Expect("]");
            }
            _group.Maps[name] = map;
        }

        private void ParseTemplate(string name)
        {
            Expect("(");
            var args = new List<string>();
            if (!Eat(")"))
            {
                do args.Add(Id()); while (Eat(","));
                Expect(")");
            }
            Expect("::=");
            // Only <<...>> bodies are accepted here, while StringTemplate 3 group files also allow
            // a body in a "..." string and a template alias such as a ::= b.
            Expect("<<");
            _group.Templates[name] = new TemplateDef
            {
                Group = _group,
                Args = args,
                FormalArguments = args.Select(a => new FormalArgument { name = a }).ToList(),
                Body = ParseBody()
            };
        }

        /// <summary>
        /// Splits the body into text and actions (always alternating, starting and ending with
        /// text), applies the newline rules, then nests the conditionals.
        /// </summary>
        private Action<StringTemplate, StringBuilder> ParseBody()
        {
            if (Starts("\r\n"))
                _pos += 2;
            else if (Starts("\n"))
                _pos++;
            int start = _pos;
            var tokens = new List<Token>();
            var text = new StringBuilder();
            while (true)
            {
                if (_pos >= _src.Length)
                    throw Error("'>>' expected");
                char c = _src[_pos], next = _pos + 1 < _src.Length ? _src[_pos + 1] : '\0';
                if (c == '\\' && (next == '$' || next == '>' || next == '\\'))
                {
                    text.Append(next);
                    _pos += 2;
                }
                else if (c == '>' && next == '>')
                {
                    _pos += 2;
                    break;
                }
                else if (c == '$')
                {
                    bool column0 = _pos == start || _src[_pos - 1] == '\n';
                    tokens.Add(new Token { Kind = "text", Text = text.ToString() });
                    text.Clear();
                    _pos++;
                    var action = ParseAction();
                    action.Column0 = column0;
                    tokens.Add(action);
                }
                else
                {
                    text.Append(c);
                    _pos++;
                }
            }
            tokens.Add(new Token { Kind = "text", Text = TrimNewline(text.ToString(), false) });

            for (int k = 1; k < tokens.Count; k += 2)
            {
                var kind = tokens[k].Kind;
                if (kind == "if" || kind == "elseif" || kind == "else" || (kind == "endif" || kind == "comment") && tokens[k].Column0)
                    tokens[k + 1].Text = TrimNewline(tokens[k + 1].Text, true);
            }
            for (int k = 1; k < tokens.Count; k += 2)
            {
                if (tokens[k].Kind == "elseif" || tokens[k].Kind == "else" || tokens[k].Kind == "endif")
                    tokens[k - 1].Text = TrimNewline(tokens[k - 1].Text, false);
            }

            int index = 0;
            var body = Block(tokens, ref index);
            if (index < tokens.Count)
                throw Error("$" + tokens[index].Kind + "$ without $if$");
            return body;
        }

        private static string TrimNewline(string s, bool leading)
        {
            if (leading)
                return s.StartsWith("\r\n", StringComparison.Ordinal) ? s.Substring(2) : s.StartsWith("\n", StringComparison.Ordinal) ? s.Substring(1) : s;
            return s.EndsWith("\r\n", StringComparison.Ordinal) ? s.Substring(0, s.Length - 2) : s.EndsWith("\n", StringComparison.Ordinal) ? s.Substring(0, s.Length - 1) : s;
        }

        /// <summary>
        /// Runs up to the first elseif, else or endif that does not belong to a nested if.
        /// </summary>
        private Action<StringTemplate, StringBuilder> Block(List<Token> tokens, ref int index)
        {
            var nodes = new List<Action<StringTemplate, StringBuilder>>();
            for (; index < tokens.Count; index++)
            {
                var token = tokens[index];
                if (token.Kind == "text")
                {
                    var s = token.Text;
                    if (s.Length > 0)
                        nodes.Add((self, sb) => sb.Append(s));
                }
                else if (token.Kind == "expr")
                    nodes.Add(token.Node);
                else if (token.Kind == "if")
                {
                    var conditions = new List<Func<StringTemplate, object>> { token.Condition };
                    index++;
                    var bodies = new List<Action<StringTemplate, StringBuilder>> { Block(tokens, ref index) };
                    for (; index < tokens.Count && tokens[index].Kind == "elseif"; )
                    {
                        conditions.Add(tokens[index++].Condition);
                        bodies.Add(Block(tokens, ref index));
                    }
                    if (index < tokens.Count && tokens[index].Kind == "else")
                    {
                        index++;
                        bodies.Add(Block(tokens, ref index));
                    }
                    if (index >= tokens.Count || tokens[index].Kind != "endif")
                        throw Error("$endif$ expected");
                    nodes.Add((self, sb) =>
                    {
                        int k = 0;
                        while (k < conditions.Count && !StringTemplate.Truth(conditions[k](self)))
                            k++;
                        if (k < bodies.Count)
                            bodies[k](self, sb);
                    });
                }
                else if (token.Kind != "comment")
                    break;
            }
            return (self, sb) =>
            {
                foreach (var node in nodes)
                    node(self, sb);
            };
        }

        private Token ParseAction()
        {
            Token token;
            SkipSpace();
            if (Starts("!"))
            {
                int end = _src.IndexOf("!$", _pos + 1, StringComparison.Ordinal);
                if (end < 0)
                    throw Error("comment not closed");
                _pos = end + 1;
                token = new Token { Kind = "comment" };
            }
            else if (Keyword("if"))
                token = new Token { Kind = "if", Condition = Condition() };
            else if (Keyword("elseif"))
                token = new Token { Kind = "elseif", Condition = Condition() };
            else if (Keyword("else"))
                token = new Token { Kind = "else" };
            else if (Keyword("endif"))
                token = new Token { Kind = "endif" };
            else
                token = new Token { Kind = "expr", Node = Statement() };
            Expect("$");
            return token;
        }

        private Func<StringTemplate, object> Condition()
        {
            Expect("(");
            var condition = Expression();
            Expect(")");
            return condition;
        }

        // value [':' [super.]template(args)] {';' option="string"}
        private Action<StringTemplate, StringBuilder> Statement()
        {
            var value = Expression();
            if (Eat(":"))
            {
                // After the colon, only one named template can be applied. StringTemplate 3 also
                // applies anonymous {...} templates and lists of templates used in turn.
                bool super = Keyword("super");
                if (super)
                    Expect(".");
                var name = Id();
                Expect("(");
                bool passThrough;
                var args = Arguments(out passThrough);
                Expect(")");
                var model = value;
                value = self => StringTemplate.Apply(self, model(self), name, super, args, passThrough);
            }
            // Only separator and null take effect; any other option, such as format or wrap, is
            // parsed and then ignored, whereas StringTemplate 3 applies format through a renderer
            // and wrap at line breaks.
            string separator = null, nullText = null;
            while (Eat(";"))
            {
                var option = Id();
                Expect("=");
                var s = StringLiteral();
                if (option == "separator")
                    separator = s;
                else if (option == "null")
                    nullText = s;
            }
            return (self, sb) => StringTemplate.Write(self, value(self), sb, separator, nullText);
        }

        private Func<StringTemplate, object> Expression()
        {
            if (Eat("!"))
            {
                var operand = Expression();
                return self => !StringTemplate.Truth(operand(self));
            }
            return Chain(Postfix());
        }

        // operators chain left to right without precedence
        private Func<StringTemplate, object> Chain(Func<StringTemplate, object> left)
        {
            // StringTemplate 3 conditions have no comparison operators, but this stub accepts ==,
            // !=, <, >, <= and >= and evaluates them with StringTemplate.Compare.
            foreach (var op in new[] { "==", "!=", "<=", ">=", "<", ">" })
            {
                if (Eat(op))
                {
                    var r = Postfix();
                    return Chain(self => StringTemplate.Compare(op, left(self), r(self)));
                }
            }
            return left;
        }

        private Func<StringTemplate, object> Postfix()
        {
            var target = Primary();
            while (Eat("."))
            {
                var t = target;
                if (Eat("("))
                {
                    var key = Expression();
                    Expect(")");
                    target = self => StringTemplate.Property(t(self), key(self));
                }
                else
                {
                    var name = Id();
                    target = self => StringTemplate.Property(t(self), name);
                }
            }
            return target;
        }

        private Func<StringTemplate, object> Primary()
        {
            if (Eat("("))
            {
                var inner = Expression();
                Expect(")");
                return inner;
            }
            if (Starts("\""))
            {
                var s = StringLiteral();
                return self => s;
            }
            int start = _pos;
            if (Starts("+") || Starts("-"))
                _pos++;
            int digits = _pos;
            while (_pos < _src.Length && _src[_pos] >= '0' && _src[_pos] <= '9')
                _pos++;
            if (_pos > digits)
            {
                object number = decimal.Parse(_src.Substring(start, _pos - start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                return self => number;
            }
            _pos = start;
            if (Keyword("true"))
                return self => true;
            if (Keyword("false"))
                return self => false;
            var name = Id();
            bool passThrough;
            if (name == "super" && Eat("."))
            {
                var template = Id();
                Expect("(");
                var superArgs = Arguments(out passThrough);
                Expect(")");
                return self => StringTemplate.Include(self, template, true, superArgs, passThrough, null);
            }
            if (!Eat("("))
                return self => self.Lookup(name);
            var args = Arguments(out passThrough);
            Expect(")");
            return self => StringTemplate.Call(self, name, args, passThrough);
        }

        // [name=]value {, [name=]value} [, ...]   or   ...
        private List<KeyValuePair<string, Func<StringTemplate, object>>> Arguments(out bool passThrough)
        {
            var args = new List<KeyValuePair<string, Func<StringTemplate, object>>>();
            passThrough = false;
            if (Peek(")"))
                return args;
            do
            {
                if (Eat("..."))
                {
                    passThrough = true;
                    break;
                }
                int start = _pos;
                var name = TryId();
                if (name != null && (!Eat("=") || Peek("=")))
                {
                    name = null;
                    _pos = start;
                }
                args.Add(new KeyValuePair<string, Func<StringTemplate, object>>(name, Expression()));
            } while (Eat(","));
            return args;
        }

        // only \" \n \r \t are escapes
        private string StringLiteral()
        {
            Expect("\"");
            var sb = new StringBuilder();
            while (true)
            {
                if (_pos >= _src.Length || _src[_pos] < ' ')
                    throw Error("string not closed");
                char c = _src[_pos++];
                if (c == '"')
                    return sb.ToString();
                if (c == '\\' && _pos < _src.Length && "\"nrt".IndexOf(_src[_pos]) >= 0)
                {
                    c = _src[_pos++];
                    c = c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c;
                }
                sb.Append(c);
            }
        }

        private int SkipSpace()
        {
            while (_pos < _src.Length)
            {
                if (" \n\r\t\v".IndexOf(_src[_pos]) >= 0)
                    _pos++;
                else if (Starts("//"))
                {
                    while (_pos < _src.Length && _src[_pos] != '\n' && _src[_pos] != '\r')
                        _pos++;
                }
                else if (Starts("/*"))
                {
                    int end = _src.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
                    if (end < 0)
                        throw Error("comment not closed before end of file");
                    _pos = end + 2;
                }
                else
                    break;
            }
            return _pos;
        }

        private bool Starts(string s)
        {
            return _pos + s.Length <= _src.Length && string.CompareOrdinal(_src, _pos, s, 0, s.Length) == 0;
        }

        private bool Peek(string s)
        {
            SkipSpace();
            return Starts(s);
        }

        private bool Eat(string s)
        {
            if (!Peek(s))
                return false;
            _pos += s.Length;
            return true;
        }

        private void Expect(string s)
        {
            if (!Eat(s))
                throw Error("'" + s + "' expected");
        }

        private bool Keyword(string word)
        {
            if (!Peek(word) || IsIdChar(_pos + word.Length))
                return false;
            _pos += word.Length;
            return true;
        }

        private bool IsIdChar(int i)
        {
            if (i >= _src.Length)
                return false;
            char c = _src[i];
            return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '_';
        }

        private string TryId()
        {
            SkipSpace();
            if (!IsIdChar(_pos) || char.IsDigit(_src[_pos]))
                return null;
            int start = _pos;
            while (IsIdChar(_pos))
                _pos++;
            return _src.Substring(start, _pos - start);
        }

        private string Id()
        {
            var id = TryId();
            if (id == null)
                throw Error("identifier expected");
            return id;
        }

        private Exception Error(string message)
        {
            int line = 1 + _src.Take(Math.Min(_pos, _src.Length)).Count(c => c == '\n');
            return new FormatException(string.Format("Template group {0}, line {1}: {2}", _group.Name, line, message));
        }
    }
}
