/*
 * Recognizes a StringTemplate-style group file. Such a file holds a group header with an optional
 * parent and implements list, then map and template definitions. Each template body holds literal
 * text with $...$ actions for conditionals, template application and attribute lookup. Each
 * grammar rule is a bool method that wraps its pattern in TreeNT (TreeAST for Def), tagged with an
 * EStringTemplatePegParser value, and returns whether it matched. Rules call one another
 * recursively below STSpecGroup, which must end at end of input. Alternatives joined with || are
 * tried in order and the first match wins, so their order decides how shared prefixes are read;
 * S() skips spacing and comments between tokens, and mandatory tokens fall back to Fatal with an
 * "expected" message.
 */
using System;
using System.IO;
using Peg.Base;

namespace Essential.Parser
{
	internal class StringTemplatePegParser : PegCharParser
	{
		public StringTemplatePegParser() { }
		
		/// <summary>
		/// Hands the source text and the error writer to PegCharParser; every rule method below
		/// reads its input through the base class.
		/// </summary>
		public StringTemplatePegParser(string src, TextWriter FerrOut) : base(src, FerrOut) { }

        /// <summary>
        /// Returns a string with the name of the rule with the specified id.
        /// One can override GetRuleNameFromId of the parser to provide custom rule names for debugging.
        /// </summary>
        public override string GetRuleNameFromId(int id)
        {
            try
            {
                // Casting any int to an enum never throws. For an id with no named member,
                // ToString returns the digits, so an unnamed 999 yields "999", which the TryParse
                // check sends to the base naming.
                EStringTemplatePegParser e = (EStringTemplatePegParser)id;
                string r = e.ToString();
                int i;
                if (int.TryParse(r, out i))
                    return base.GetRuleNameFromId(id); // leave out all numbers and return the original string
                else
                    return r;
            }
            catch (Exception)
            {
                // Any exception raised while building the name also falls back to the base class's
                // naming.
                return base.GetRuleNameFromId(id);
            }
        }
        /// <summary>
        /// Returns provides the parser's encoding and unicode detection strategy to the ParserSource class,
        /// that will use them to read the file correctly.
        /// </summary>
        public override void GetProperties(out EncodingClass encoding, out UnicodeDetection detection)
        {
            // Copies the two static settings declared at the end of the class, so every instance
            // reports the same values.
            encoding = encodingClass;
            detection = unicodeDetection;
        }
        #region rules
        /// <summary>
        /// Reads input such as group g : p implements i1, i2; followed by definitions, in that
        /// order. 'group', the group Id and ';' are mandatory and fall back to Fatal, while the
        /// parent and implements parts are optional. Defs repeat until none matches, then
        /// expect_file_end rejects any leftover text.
        /// </summary>
        public bool STSpecGroup() { return TreeNT((int)EStringTemplatePegParser.STSpecGroup, () => { return And(() => { return /* 64:[] */ S() && (Char('g', 'r', 'o', 'u', 'p') || Fatal("<<'group'>> expected")) && /* 64:[] */ S() && (/* 64:[] */ Id() || Fatal("<<Id>> expected")) && /* 64:[] */ S() && Option(() => { return /* 64:[] */ And(() => { return /* 64:[] */ Char(':') && /* 64:[] */ S() && ParentGroup(); }); }) && Option(() => { return /* 64:[] */ Implements(); }) && /* 64:[] */ S() && (/* 64:[] */ Char(';') || Fatal("<<';'>> expected")) && /* 64:[] */ S() && OptRepeat(() => { return /* 64:[] */ Def(); }) && /* 64:[] */ S() && /* 64:[] */ expect_file_end(); }); }); }
        public bool ParentGroup() { return TreeNT((int)EStringTemplatePegParser.ParentGroup, () => { return And(() => { return (/* 72:[] */ Id() || Fatal("<<Id>> expected")) && /* 72:[] */ S(); }); }); }
        /// <summary>
        /// Needs at least one Id after the keyword; further Ids each follow a comma, as in
        /// implements a, b, c.
        /// </summary>
        public bool Implements() { return TreeNT((int)EStringTemplatePegParser.Implements, () => { return And(() => { return /* 90:[] */ Char("implements") && /* 90:[] */ S() && /* 90:[] */ Id() && /* 90:[] */ S() && OptRepeat(() => { return /* 90:[] */ And(() => { return /* 90:[] */ Char(',') && /* 90:[] */ S() && /* 90:[] */ Id(); }); }) && /* 90:[] */ S(); }); }); }
        /// <summary>
        /// Map is tried first because both forms begin with Id. For a() ::= ..., Map fails at '::='
        /// and Template is tried. Trying Template first would hit its Fatal for '(' on every map
        /// such as m ::= [...].
        /// </summary>
        public bool Def() { return TreeAST((int)EStringTemplatePegParser.Def, () => { return And(() => { return /* 100:[] */ Map() && /* 100:[] */ S(); }) || And(() => { return /* 113:[] */ Template() && /* 113:[] */ S(); }); }); }
        /// <summary>
        /// An immediate ']' gives an empty map. Otherwise, for m ::= ["a":"1", "b":"2", default:
        /// key], each ", MapItem" repetition stops at ', default' because no string literal follows
        /// the comma. Option(DefaultMapItem) then consumes that tail before the closing ']'.
        /// </summary>
        public bool Map() { return TreeNT((int)EStringTemplatePegParser.Map, () => { return And(() => { return /* 10:[] */ Id() && /* 10:[] */ S() && /* 10:[] */ Char(':', ':', '=') && /* 10:[] */ S() && (/* 20:[] */ Char('[') || Fatal("<<'['>> expected")) && /* 21:[] */ S() && (/* 22:[] */ Char(']') || And(() => { return /* 22:[] */ MapItem() && /* 22:[] */ S() && OptRepeat(() => { return /* 22:[] */ And(() => { return /* 23:[] */ Char(',') && /* 23:[] */ S() && /* 23:[] */ MapItem(); }); }) && /* 23:[] */ S() && Option(() => { return /* 24:[] */ DefaultMapItem(); }) && /* 24:[] */ S() && (/* 24:[] */ Char(']') || Fatal("<<']'>> expected")) && /* 25:[] */ S(); })); }); }); }
        /// <summary>
        /// Both key and value must be double-quoted string literals separated by ':'.
        /// </summary>
        public bool MapItem() { return TreeNT((int)EStringTemplatePegParser.MapItem, () => { return And(() => { return /* 30:[] */ StringLiteral() && /* 30:[] */ S() && /* 30:[] */ Char(':') && /* 30:[] */ S() && /* 30:[] */ StringLiteral() && /* 30:[] */ S(); }); }); }
        /// <summary>
        /// The value is either the bare word key, captured as DefaultMapItemKey, or a string
        /// literal.
        /// </summary>
        public bool DefaultMapItem() { return TreeNT((int)EStringTemplatePegParser.DefaultMapItem, () => { return And(() => { return /* 40:[] */ Char(',') && /* 40:[] */ S() && /* 40:[] */ Char('d', 'e', 'f', 'a', 'u', 'l', 't') && /* 40:[] */ S() && /* 40:[] */ Char(':') && /* 40:[] */ S() && (/* 40:[] */ DefaultMapItemKey() || StringLiteral()) && /* 42:[] */ S(); }); }); }
        public bool DefaultMapItemKey() { return TreeNT((int)EStringTemplatePegParser.DefaultMapItemKey, () => { return And(() => { return /* 50:[] */ Char('k', 'e', 'y'); }); }); }
        /// <summary>
        /// For row(a, b) ::= &lt;&lt;...&gt;&gt;, the parameter list is optional, but the
        /// parentheses, '::=' and the body are required.
        /// </summary>
        public bool Template() { return TreeNT((int)EStringTemplatePegParser.Template, () => { return And(() => { return /* 60:[] */ Id() && /* 60:[] */ S() && (/* 60:[] */ Char('(') || Fatal("<<'('>> expected")) && /* 60:[] */ S() && Option(() => { return /* 60:[] */ TemplateParams(); }) && /* 60:[] */ S() && (/* 60:[] */ Char(')') || Fatal("<<')'>> expected")) && /* 60:[] */ S() && (/* 60:[] */ Char(':', ':', '=') || Fatal("<<'::='>> expected")) && /* 60:[] */ S() && /* 60:[] */ TemplateContent() && /* 60:[] */ S(); }); }); }
        public bool TemplateParams() { return TreeNT((int)EStringTemplatePegParser.TemplateParams, () => { return And(() => { return /* 70:[] */ Id() && /* 70:[] */ S() && OptRepeat(() => { return /* 70:[] */ And(() => { return /* 71:[] */ Char(',') && /* 71:[] */ S() && /* 71:[] */ Id() && /* 71:[] */ S(); }); }); }); }); }
        /// <summary>
        /// A body alternates text and actions: "&lt;&lt;" text ($ action $ text)* "&gt;&gt;". For
        /// &lt;&lt;Hi $name$!&gt;&gt;, EscapedText takes "Hi ", the action takes name, and
        /// EscapedText takes "!". The closing "&gt;&gt;" is required.
        /// </summary>
        public bool TemplateContent() { return TreeNT((int)EStringTemplatePegParser.TemplateContent, () => { return And(() => { return (/* 80:[] */ Char('<', '<') || Fatal("<<'<<'>> expected")) && /* 80:[] */ EscapedText() && OptRepeat(() => { return /* 80:[] */ And(() => { return /* 81:[] */ Char('$') && /* 81:[] */ S() && /* 81:[] */ STAction() && /* 81:[] */ S() && (/* 83:[] */ Char('$') || Fatal("<<'$'>> expected")) && /* 83:[] */ EscapedText(); }); }) && (/* 90:[] */ Char('>', '>') || Fatal("<<'>>'>> expected")); }); }); }
        public bool EscapedText() { return TreeNT((int)EStringTemplatePegParser.EscapedText, () => { return And(() => { return /* 40:[] */ OptRepeat(() => { return /* 100:[] */ Char('\\', '$') || Char('\\', '>') || Char('\\', '\\') || In('\u0001', '#', '%', '=', '?', '[', ']', '\uFFFF') || And(() => { return /* 130:[] */ Char('>') && /* 130:[] */ Peek(() => { return /* 131:[] */ Not(() => { return /* 131:[] */ Char('>'); }); }); }) || And(() => { return /* 132:[] */ Char('\\') && /* 132:[] */ Peek(() => { return /* 133:[] */ Not(() => { return /* 133:[] */ Char('\\'); }); }); }); }) && (/* 141:[] */ Peek(() => { return /* 142:[] */ Char('$'); }) || /* 143:[] */ Peek(() => { return /* 144:[] */ Char('>', '>'); })); }); }); }
        // STActions
        public bool STAction() { return TreeNT((int)EStringTemplatePegParser.STAction, () => { return And(() => { return /* 70:[] */ S() && (/* 70:[] */ st_comment() || And(() => { return /* 71:[] */ STIfAction(); }) || And(() => { return /* 72:[] */ STElseIfAction(); }) || And(() => { return /* 73:[] */ STElseAction(); }) || And(() => { return /* 74:[] */ STEndIfAction(); }) || And(() => { return /* 75:[] */ STActionApplyTemplate(); }) || /* 76:[] */ STActionResolve()) && /* 76:[] */ S(); }); }); }
        /// <summary>
        /// A plain lookup such as $name; separator=", "$, with optional modifiers after the
        /// expression.
        /// </summary>
        public bool STActionResolve() { return TreeNT((int)EStringTemplatePegParser.STActionResolve, () => { return And(() => { return /* 30:[] */ ModelExpression() && /* 30:[] */ S() && Option(() => { return /* 30:[] */ STModifiers(); }); }); }); }
        /// <summary>
        /// The "model :" prefix is optional, so both $items:row()$ and $row()$ match. The
        /// parentheses are required, but the parameter list inside them may be empty.
        /// </summary>
        public bool STActionApplyTemplate() { return TreeNT((int)EStringTemplatePegParser.STActionApplyTemplate, () => { return And(() => { return /* 40:[] */ Option(() => { return /* 40:[] */ And(() => { return /* 40:[] */ ModelExpression() && /* 40:[] */ S() && /* 40:[] */ Char(':') && /* 40:[] */ S(); }); }) && /* 40:[] */ TemplateExpression() && /* 40:[] */ S() && /* 40:[] */ Char('(') && /* 40:[] */ S() && Option(() => { return /* 41:[] */ ListParamValue(); }) && /* 41:[] */ S() && /* 42:[] */ Char(')') && /* 42:[] */ S() && Option(() => { return /* 42:[] */ STModifiers(); }); }); }); }
        /// <summary>
        /// After "if", a missing '(' is fatal, but a missing ')' only makes this alternative fail.
        /// </summary>
        public bool STIfAction() { return TreeNT((int)EStringTemplatePegParser.STIfAction, () => { return And(() => { return /* 30:[] */ Char('i', 'f') && /* 30:[] */ S() && (/* 30:[] */ Char('(') || Fatal("<<'('>> expected")) && /* 30:[] */ S() && /* 30:[] */ STExpression() && /* 30:[] */ S() && /* 31:[] */ Char(')'); }); }); }
        public bool STElseIfAction() { return TreeNT((int)EStringTemplatePegParser.STElseIfAction, () => { return And(() => { return /* 40:[] */ Char('e', 'l', 's', 'e', 'i', 'f') && /* 40:[] */ S() && (/* 40:[] */ Char('(') || Fatal("<<'('>> expected")) && /* 40:[] */ S() && /* 40:[] */ STExpression() && /* 40:[] */ S() && /* 41:[] */ Char(')'); }); }); }
        public bool STElseAction() { return TreeNT((int)EStringTemplatePegParser.STElseAction, () => { return And(() => { return /* 50:[] */ Char('e', 'l', 's', 'e'); }); }); }
        public bool STEndIfAction() { return TreeNT((int)EStringTemplatePegParser.STEndIfAction, () => { return And(() => { return /* 60:[] */ Char('e', 'n', 'd', 'i', 'f'); }); }); }
        /// <summary>
        /// PlusRepeat needs at least one "; name = value" pair, so a lone trailing ';' does not
        /// match.
        /// </summary>
        public bool STModifiers() { return TreeNT((int)EStringTemplatePegParser.STModifiers, () => { return And(() => { return /* 40:[] */ PlusRepeat(() => { return /* 40:[] */ And(() => { return /* 41:[] */ Char(';') && /* 41:[] */ S() && /* 41:[] */ STModifier(); }); }) && /* 41:[] */ S(); }); }); }
        public bool STModifier() { return TreeNT((int)EStringTemplatePegParser.STModifier, () => { return And(() => { return /* 50:[] */ IdMod() && /* 50:[] */ S() && /* 50:[] */ Char('=') && /* 50:[] */ S() && /* 50:[] */ StringLiteral() && /* 50:[] */ S(); }); }); }
        /// <summary>
        /// Only these four modifier names are accepted, each followed in STModifier by '=' and a
        /// string literal.
        /// </summary>
        public bool IdMod() { return TreeNT((int)EStringTemplatePegParser.IdMod, () => { return And(() => { return /* 60:[] */ Char("separator") || Char('f', 'o', 'r', 'm', 'a', 't') || Char('n', 'u', 'l', 'l') || Char('w', 'r', 'a', 'p'); }); }); }
        public bool TemplateExpression() { return TreeNT((int)EStringTemplatePegParser.TemplateExpression, () => { return And(() => { return /* 70:[] */ STExpression(); }); }); }
        /// <summary>
        /// For x.(y) the first branch applies. DotId stops at x because no Id follows the '.', then
        /// ".(" and a nested ModelExpression are read. Without ".(" the whole input is read again
        /// as a plain AttributeExpression.
        /// </summary>
        public bool ModelExpression() { return TreeNT((int)EStringTemplatePegParser.ModelExpression, () => { return And(() => { return /* 30:[] */ AttributeExpression() && /* 30:[] */ Char('.') && /* 30:[] */ S() && /* 30:[] */ Char('(') && /* 30:[] */ S() && /* 31:[] */ ModelExpression() && /* 31:[] */ Char(')') && /* 31:[] */ S(); }) || /* 32:[] */ AttributeExpression(); }); }
        /// <summary>
        /// The call form f(a) is tried before the bare DotId so that f is not taken alone with
        /// "(a)" left unread. A string literal is the last choice.
        /// </summary>
        public bool AttributeExpression() { return TreeNT((int)EStringTemplatePegParser.AttributeExpression, () => { return And(() => { return /* 50:[] */ DotId() && /* 50:[] */ S() && /* 50:[] */ Char('(') && /* 50:[] */ S() && Option(() => { return /* 51:[] */ ListAttributeExpression(); }) && /* 51:[] */ Char(')') && /* 51:[] */ S(); }) || And(() => { return /* 52:[] */ DotId() && /* 52:[] */ S(); }) || And(() => { return /* 53:[] */ StringLiteral() && /* 53:[] */ S(); }); }); }
        /// <summary>
        /// Either a lone "..." or one or more parameter values, optionally ending in ", ...", as in
        /// a=x, b, ...
        /// </summary>
        public bool ListAttributeExpression() { return TreeNT((int)EStringTemplatePegParser.ListAttributeExpression, () => { return And(() => { return /* 70:[] */ TripleDot() && /* 70:[] */ S() || And(() => { return /* 71:[] */ ParamValue() && /* 71:[] */ S() && OptRepeat(() => { return /* 71:[] */ And(() => { return /* 72:[] */ Char(',') && /* 72:[] */ S() && /* 72:[] */ ParamValue() && /* 72:[] */ S(); }); }) && Option(() => { return /* 73:[] */ And(() => { return /* 73:[] */ Char(',') && /* 73:[] */ S() && /* 73:[] */ TripleDot(); }); }); }); }); }); }
        public bool TripleDot() { return TreeNT((int)EStringTemplatePegParser.TripleDot, () => { return And(() => { return /* 80:[] */ Char('.', '.', '.') && /* 80:[] */ S(); }); }); }
        /// <summary>
        /// Reads dotted paths such as a.b.c. A '.' not followed by an Id, as in "a.(", is left for
        /// the caller.
        /// </summary>
        public bool DotId() { return TreeNT((int)EStringTemplatePegParser.DotId, () => { return And(() => { return /* 80:[] */ Id() && /* 80:[] */ S() && OptRepeat(() => { return /* 80:[] */ And(() => { return /* 81:[] */ Char('.') && /* 81:[] */ S() && /* 81:[] */ Id() && /* 81:[] */ S(); }); }); }); }); }
        public bool ListParamValue() { return TreeNT((int)EStringTemplatePegParser.ListParamValue, () => { return And(() => { return /* 70:[] */ ParamValue() && /* 70:[] */ S() && OptRepeat(() => { return /* 70:[] */ And(() => { return /* 71:[] */ Char(',') && /* 71:[] */ S() && /* 71:[] */ ParamValue(); }); }) && /* 71:[] */ S(); }); }); }
        /// <summary>
        /// The named form p=x is tried first; otherwise the value is any STExpression.
        /// </summary>
        public bool ParamValue() { return TreeNT((int)EStringTemplatePegParser.ParamValue, () => { return And(() => { return /* 80:[] */ Id() && /* 80:[] */ S() && /* 80:[] */ Char('=') && /* 80:[] */ S() && /* 80:[] */ AttributeExpression(); }) || And(() => { return /* 82:[] */ STExpression() && /* 82:[] */ S(); }); }); }
        /// <summary>
        /// The order matters. STLookupExpression and STFunctionCall must precede BinaryExpression,
        /// because the latter would match only the leading term of a.(b) or f(x) and leave the rest
        /// unread.
        /// </summary>
        public bool STExpression() { return TreeNT((int)EStringTemplatePegParser.STExpression, () => { return And(() => { return /* 600:[] */ STNotExpression() || STLookupExpression() || STFunctionCall() || /* 605:[] */ BinaryExpression(); }); }); }
        /// <summary>
        /// Negation recurses into STExpression, so !!a nests two STNotExpression nodes.
        /// </summary>
        public bool STNotExpression() { return TreeNT((int)EStringTemplatePegParser.STNotExpression, () => { return And(() => { return /* 30:[] */ Char('!') && /* 30:[] */ S() && /* 30:[] */ STExpression() && /* 30:[] */ S(); }); }); }
        /// <summary>
        /// For a.(b), BinaryExpression reads a, then ".(" is matched as one token. Once ".(" is
        /// seen, a missing inner expression is fatal.
        /// </summary>
        public bool STLookupExpression() { return TreeNT((int)EStringTemplatePegParser.STLookupExpression, () => { return And(() => { return /* 770:[] */ BinaryExpression() && /* 770:[] */ Char('.', '(') && /* 770:[] */ S() && (/* 774:[] */ STExpression() || Fatal("<<STExpression>> expected")) && /* 774:[] */ S() && /* 774:[] */ Char(')') && /* 771:[] */ S(); }); }); }
        //Do not use this rule from other syntaxes, use TemplateExpression instead.
        public bool STFunctionCall() { return TreeNT((int)EStringTemplatePegParser.STFunctionCall, () => { return And(() => { return /* 70:[] */ Id() && /* 70:[] */ S() && /* 70:[] */ Char('(') && /* 70:[] */ S() && /* 71:[] */ STExpression() && /* 71:[] */ S() && /* 72:[] */ Char(')') && /* 72:[] */ S(); }); }); }
        /// <summary>
        /// Reads terms joined by operators left to right with no precedence, e.g. a &lt; b == c. An
        /// operator with no term after it triggers Fatal.
        /// </summary>
        public bool BinaryExpression() { return TreeNT((int)EStringTemplatePegParser.BinaryExpression, () => { return And(() => { return /* 50:[] */ STTerm() && /* 50:[] */ S() && OptRepeat(() => { return /* 51:[] */ And(() => { return /* 52:[] */ RelationalOperator() && /* 52:[] */ S() && (/* 52:[] */ STTerm() || Fatal("<<STTerm>> expected")) && /* 53:[] */ S(); }); }); }); }); }
        /// <summary>
        /// A parenthesized expression comes first. The boolean literal is tried before DotId so
        /// that true and false get BooleanLiteral nodes rather than Id nodes.
        /// </summary>
        public bool STTerm() { return TreeNT((int)EStringTemplatePegParser.STTerm, () => { return And(() => { return And(() => { return /* 815:[] */ Char('(') && /* 815:[] */ S() && /* 816:[] */ STExpression() && /* 816:[] */ S() && /* 817:[] */ Char(')') && /* 817:[] */ S(); }) || /* 818:[] */ BooleanLiteral() && /* 818:[] */ S() || /* 831:[] */ NumericLiteral() && /* 831:[] */ S() || And(() => { return /* 838:[] */ StringLiteral() && /* 838:[] */ S(); }) || /* 845:[] */ DotId() && /* 845:[] */ S(); }); }); }
        /// <summary>
        /// The two-character operators come before '&lt;' and '&gt;', so that "&lt;=" is not read
        /// as '&lt;' followed by a stray '='.
        /// </summary>
        public bool RelationalOperator() { return TreeNT((int)EStringTemplatePegParser.RelationalOperator, () => { return And(() => { return And(() => { return /* 99:[] */ Char('=', '=') || Char('!', '=') || Char('<', '=') || Char('>', '=') || Char('<') || Char('>'); }); }); }); }
        public bool BooleanLiteral() { return TreeNT((int)EStringTemplatePegParser.BooleanLiteral, () => { return And(() => { return /* 129:[] */ Char('t', 'r', 'u', 'e') || Char('f', 'a', 'l', 's', 'e'); }); }); }
        /// <summary>
        /// An optional sign then one or more digits, e.g. -42 or +7; there is no fraction or
        /// exponent part.
        /// </summary>
        public bool NumericLiteral() { return TreeNT((int)EStringTemplatePegParser.NumericLiteral, () => { return And(() => { return /* 129:[] */ Option(() => { return /* 129:[] */ OneOf("+-"); }) && PlusRepeat(() => { return /* 132:[] */ In('0', '9'); }); }); }); }
        /// <summary>
        /// Starts with an ASCII letter or '_', then letters, digits or '_'; _a1 matches and 1a does
        /// not.
        /// </summary>
        public bool Id() { return TreeNT((int)EStringTemplatePegParser.Id, () => { return And(() => { return (/* 130:[] */ In('A', 'Z', 'a', 'z') || OneOf("_")) && OptRepeat(() => { return /* 132:[] */ In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_"); }); }); }); }
        /// <summary>
        /// Both quotes are required; the content rule stops at the first unescaped '"'.
        /// </summary>
        public bool StringLiteral() { return TreeNT((int)EStringTemplatePegParser.StringLiteral, () => { return And(() => { return /* 230:[] */ Char('"') && /* 231:[] */ string_content() && /* 232:[] */ Char('"'); }); }); }
        /// <summary>
        /// \" is tried first, so an escaped quote does not end the literal. Otherwise any character
        /// from ' ' upward except '"' is accepted, so raw tabs and newlines cannot appear in a
        /// literal.
        /// </summary>
        public bool string_content() { return TreeNT((int)EStringTemplatePegParser.string_content, () => { return And(() => { return /* 270:[] */ OptRepeat(() => { return /* 270:[] */ Char('\\', '"') || In(' ', '!', '#', '\uFFFF'); }); }); }); }
        #endregion // rules
        #region classification

        /// <summary>
        /// Skips any run, possibly empty, of block comments, line comments and space, \n, \r, \t or
        /// \v. Rules call it after almost every token, so tokens never deal with spacing
        /// themselves.
        /// </summary>
        public bool S() { return OptRepeat(() => { return /* 140:[Comment, WhiteSpace] */ c_comment() || l_comment() || OneOf(" \n\r\t\v"); }); }
        /// <summary>
        /// Succeeds only when no character remains; otherwise it reports the leftover input through
        /// Fatal.
        /// </summary>
        public bool expect_file_end() { return /* 240:[] */  Not(() => { return /* 240:[] */  Any(); }) || Fatal("non-valid data before end of file"); }
        /// <summary>
        /// A line comment ends with a newline character or at the end of the file.
        /// </summary>
        public bool l_comment() { return And(() => { return /* 243:[] */  Char('/', '/') && /* 243:[] */  OptRepeat(() => { return /* 243:[] */  And(() => { return /* 243:[] */  Not(() => { return /* 243:[] */  OneOf("\n\r"); }) && Any(); }); }) && /* 244:[] */  (OneOf("\n\r") || Not(() => { return Any(); })); }); }
        public bool c_comment() { return And(() => { return /* 180:[] */  Char('/', '*') && (And(() => { return /* 180:[] */  OptRepeat(() => { return /* 180:[] */  And(() => { return /* 185:[] */  Not(() => { return /* 185:[] */  Char('*', '/'); }) && Any(); }); }) && /* 200:[] */  Char('*', '/'); }) || Fatal("comment not closed before end of file")); }); }
        /// <summary>
        /// In $! note !$, the '!' opens the comment, " note " is skipped up to "!$", and the
        /// closing '!' is consumed, leaving '$' for TemplateContent. With no "!$" ahead, the result
        /// is Fatal.
        /// </summary>
        public bool st_comment() { return And(() => { return /* 210:[] */  Char('!') && (And(() => { return /* 210:[] */  OptRepeat(() => { return /* 210:[] */  And(() => { return /* 211:[] */  Not(() => { return /* 211:[] */  Char('!', '$'); }) && Any(); }); }) && /* 213:[] */  Char('!'); }) || Fatal("comment not closed before end of file")); }); }
        #endregion // classification

        /// <summary>
        /// Static and public, so a change here applies to every parser instance through
        /// GetProperties.
        /// </summary>
        public static EncodingClass encodingClass = EncodingClass.unicode;
        /// <summary>
        /// Read together with encodingClass in GetProperties and shared by all instances in the
        /// same way.
        /// </summary>
        public static UnicodeDetection unicodeDetection = UnicodeDetection.FirstCharIsAscii;
    }
}
