// A small stand-in for the StringTemplate 3 library (Antlr3.ST), written for this project:
// a template instance with its attributes, and the evaluation of the actions of a parsed body.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Antlr3.ST.Language;

namespace Antlr3.ST.Language
{
    public class FormalArgument
    {
        public string name;
    }
}

namespace Antlr3.ST
{
    public class StringTemplate
    {
        private static readonly string[] Functions = { "first", "last", "rest", "strip", "trunc", "length" };

        // Def is null for the scope that holds it, i and i0 while a template is applied to a list.
        internal readonly TemplateDef Def;
        internal readonly StringTemplateGroup Group;
        internal StringTemplate Enclosing;
        internal readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();

        internal StringTemplate(TemplateDef def, StringTemplateGroup group, StringTemplate enclosing)
        {
            Def = def;
            Group = group;
            Enclosing = enclosing;
        }

        public IList<FormalArgument> FormalArguments
        {
            get { return Def.FormalArguments; }
        }

        /// <summary>
        /// A name that is not a formal argument is stored here as well. StringTemplate 3 throws for
        /// such a name once the template declares formal arguments.
        /// </summary>
        public void SetAttribute(string name, object value)
        {
            if (value == null)
                return;
            object old;
            if (!Attributes.TryGetValue(name, out old))
                Attributes[name] = value;
            else if (old is AttributeList)
                ((AttributeList)old).Add(value);
            else
                Attributes[name] = new AttributeList { old, value };
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Def.Body(this, sb);
            return sb.ToString();
        }

        private class AttributeList : List<object> { }

        /// <summary>
        /// Dynamic scoping: own attributes, then the enclosing templates' ones; a formal argument
        /// left unset stops the search. Group maps come last.
        /// </summary>
        internal object Lookup(string name)
        {
            for (var t = this; t != null; t = t.Enclosing)
            {
                object value;
                if (t.Attributes.TryGetValue(name, out value))
                    return value;
                if (t.Def != null && t.Def.Args.Contains(name))
                    break;
            }
            return Group.FindMap(name);
        }

        internal static object Call(StringTemplate scope, string name, List<KeyValuePair<string, Func<StringTemplate, object>>> args, bool passThrough)
        {
            if (Array.IndexOf(Functions, name) >= 0 && args.Count == 1 && args[0].Key == null && !passThrough)
                return Function(name, args[0].Value(scope));
            return Include(scope, name, false, args, passThrough, null);
        }

        /// <summary>
        /// A new instance of the named template, enclosed by scope; args are evaluated in scope,
        /// positional ones bind to the formal arguments in order, and item (applied to a list)
        /// goes to the single formal argument.
        /// </summary>
        internal static StringTemplate Include(StringTemplate scope, string name, bool super, List<KeyValuePair<string, Func<StringTemplate, object>>> args, bool passThrough, object item)
        {
            TemplateDef def;
            if (super)
            {
                var t = scope;
                while (t.Def == null)
                    t = t.Enclosing;
                var parent = t.Def.Group.SuperGroup;
                def = parent == null ? null : parent.FindTemplate(name);
            }
            else
                def = scope.Group.FindTemplate(name);
            if (def == null)
                throw new InvalidOperationException("Template " + (super ? "super." : "") + name + " is not defined in group " + scope.Group.Name);

            var st = new StringTemplate(def, scope.Group, scope);
            int position = 0;
            foreach (var arg in args)
            {
                var argName = arg.Key ?? (position < def.Args.Count ? def.Args[position++] : null);
                var value = arg.Value(scope);
                if (argName != null && value != null)
                    st.Attributes[argName] = value;
            }
            if (item != null && def.Args.Count == 1 && !st.Attributes.ContainsKey(def.Args[0]))
                st.Attributes[def.Args[0]] = item;
            if (passThrough)
            {
                foreach (var formal in def.Args.Where(a => !st.Attributes.ContainsKey(a)))
                {
                    var value = scope.Lookup(formal);
                    if (value != null)
                        st.Attributes[formal] = value;
                }
            }
            return st;
        }

        internal static object Apply(StringTemplate scope, object value, string name, bool super, List<KeyValuePair<string, Func<StringTemplate, object>>> args, bool passThrough)
        {
            if (value == null)
                return null;
            var result = new List<object>();
            int i = 0;
            foreach (var item in IsList(value) ? (IEnumerable)value : new[] { value })
            {
                if (item == null)
                {
                    result.Add(null);
                    continue;
                }
                var frame = new StringTemplate(null, scope.Group, scope);
                frame.Attributes["it"] = item;
                frame.Attributes["i"] = ++i;
                frame.Attributes["i0"] = i - 1;
                result.Add(Include(frame, name, super, args, passThrough, item));
            }
            return result;
        }

        private static object Function(string name, object value)
        {
            var items = value == null ? new List<object>() : IsList(value) ? ((IEnumerable)value).Cast<object>().ToList() : new List<object> { value };
            switch (name)
            {
                case "first": return items.FirstOrDefault();
                case "last": return items.LastOrDefault();
                case "rest": return items.Skip(1).ToList();
                case "trunc": return items.Take(items.Count - 1).ToList();
                case "strip": return items.Where(x => x != null).ToList();
                default: return items.Count;
            }
        }

        /// <summary>
        /// Group map entry, dictionary key, public property, Get/Is method or field; null when
        /// there is none.
        /// </summary>
        internal static object Property(object target, object key)
        {
            if (target == null || key == null)
                return null;
            var map = target as GroupMap;
            if (map != null)
                return map.Get(Text(key));
            var dictionary = target as IDictionary;
            if (dictionary != null)
                return dictionary.Contains(key) ? dictionary[key] : null;

            string name = Text(key);
            if (name.Length == 0)
                return null;
            string cap = char.ToUpperInvariant(name[0]) + name.Substring(1);
            var type = target.GetType();
            var property = type.GetProperties().FirstOrDefault(p => (p.Name == name || p.Name == cap) && p.GetIndexParameters().Length == 0);
            if (property != null)
                return property.GetValue(target, null);
            var method = type.GetMethods().FirstOrDefault(m => (m.Name == "Get" + cap || m.Name == "Is" + cap) && m.GetParameters().Length == 0);
            if (method != null)
                return method.Invoke(target, null);
            var field = type.GetField(name);
            return field == null ? null : field.GetValue(target);
        }

        internal static bool IsList(object value)
        {
            return value is IEnumerable && !(value is string) && !(value is IDictionary);
        }

        internal static bool Truth(object value)
        {
            if (value is bool)
                return (bool)value;
            if (IsList(value))
                return ((IEnumerable)value).GetEnumerator().MoveNext();
            return value != null;
        }

        internal static string Text(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static void Write(StringTemplate scope, object value, StringBuilder sb, string separator, string nullText)
        {
            var st = value as StringTemplate;
            if (value == null)
                sb.Append(nullText);
            else if (st != null)
            {
                if (st.Enclosing == null && st != scope)
                    st.Enclosing = scope;
                st.Def.Body(st, sb);
            }
            else if (IsList(value))
            {
                bool first = true;
                foreach (var item in (IEnumerable)value)
                {
                    if (item == null && nullText == null)
                        continue;
                    if (!first)
                        sb.Append(separator);
                    first = false;
                    Write(scope, item, sb, separator, nullText);
                }
            }
            else
                sb.Append(Text(value));
        }

        /// <summary>
        /// Compares as numbers when one side is a number and both convert, else as strings.
        /// </summary>
        internal static object Compare(string op, object left, object right)
        {
            decimal l, r;
            int c = (IsNumber(left) || IsNumber(right)) && ToNumber(left, out l) && ToNumber(right, out r)
                ? l.CompareTo(r) : string.CompareOrdinal(Text(left), Text(right));
            switch (op)
            {
                case "==": return c == 0;
                case "!=": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }

        private static bool IsNumber(object value)
        {
            var code = Convert.GetTypeCode(value);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        private static bool ToNumber(object value, out decimal number)
        {
            number = 0;
            if (IsNumber(value))
            {
                number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return true;
            }
            return value is string && decimal.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
