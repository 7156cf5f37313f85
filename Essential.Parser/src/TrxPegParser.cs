/*
 * Parses a model-transformation language using a PEG parser that reads characters: using
 * declarations, then namespaces that hold maps, transformations and model-to-model (m2m)
 * transformations. Each rule method returns true when its pattern matches at the current position.
 * It wraps its body in TreeNT or TreeAST with an ETrxPegParser id, so the base parser records a
 * tree node for that rule. Rules call each other through lambdas passed to And, Option, OptRepeat
 * and ordered choice (||), so a failed alternative rewinds the input. Fatal branches turn a
 * missing token after an already-matched prefix into an error message instead of a quiet failure.
 * S skips whitespace and comments between almost every pair of tokens, and parsing starts at
 * TrxSpec.
 */
using System;
using System.IO;
using Peg.Base;

namespace Essential.Parser
{
	class TrxPegParser : PegCharParser
	{
		public TrxPegParser() { }
		public TrxPegParser(string src, TextWriter FerrOut) : base(src, FerrOut) { }

		/// <summary>
		/// Casts the id to ETrxPegParser and uses the member name, for example "Map". If no member
		/// has that value, ToString gives the digits, int.TryParse succeeds and the base class
		/// names the rule instead. Any exception also falls back to the base class.
		/// </summary>
		public override string GetRuleNameFromId(int id)
		{
			try
			{
			    var enumValue = (ETrxPegParser)id;
				var retVal = enumValue.ToString();
				return int.TryParse(retVal, out id) ? base.GetRuleNameFromId(id) : retVal;
			}
			catch (Exception)
			{
				return base.GetRuleNameFromId(id);
			}
		}

		/// <summary>
		/// Reports the two static fields declared at the end of the class, so changing them affects
		/// every instance.
		/// </summary>
		public override void GetProperties(out EncodingClass encoding, out UnicodeDetection detection)
		{
			encoding = encodingClass;
			detection = unicodeDetection;
		}

		public bool TrxSpec()
		{
			// Entry rule. All using declarations must come before any namespace, and
			// expect_file_end turns unconsumed trailing text into an error.
			return TreeNT((int)ETrxPegParser.TrxSpec, () =>And(() =>S()&&OptRepeat(() =>UsingDec())&&S()&&OptRepeat(() =>NameSpaceDef())&&S()&&expect_file_end()));
		}
		public bool UsingDec()
		{
			return TreeNT((int)ETrxPegParser.UsingDec, () =>And(() =>Char('u','s','i','n','g')&&S()&&(DotId()||Fatal("<<DotId>> expected"))&&(S()&&(Char(';')||Fatal("<<';'>> expected"))&&S())));
		}
		public bool NameSpaceDef()
		{
			return TreeNT((int)ETrxPegParser.NameSpaceDef, () =>And(() =>Char("namespace")&&S()&&(DotId()||Fatal("<<DotId>> expected"))&&(S()&&(Char('{')||Fatal("<<'{'>> expected"))&&(S()&&OptRepeat(() =>TransformationDef())&&(Char('}')||Fatal("<<'}'>> expected"))&&S()))));
		}
		public bool TransformationDef()
		{
			// Map is tried first. If its identifier is really the keyword transformation, the
			// missing '::=' fails that alternative, the input rewinds, and Transformation gets its
			// turn.
			return TreeAST((int)ETrxPegParser.TransformationDef, () =>Map()||Transformation()||M2MTransformation());
		}
		public bool Map()
		{
			// Accepts an empty "[ ]". For `m ::= ["a":"b", default:"c",]`, the repeat tries ",
			// default", and its Char(',') matches. MapItem then fails on the missing quote, so
			// that And rewinds and DefaultMapItem, which starts with its own comma, takes over. A
			// trailing comma is optional.
			return TreeNT((int)ETrxPegParser.Map, () =>And(() =>Id()&&S()&&Char(':', ':', '=')&&S()&&Char('[')&&S()&&(And(() =>Char(']')&&S())||And(() =>MapItem()&&S()&&OptRepeat(() =>And(() =>Char(',')&&S()&&MapItem()))&&S()&&Option(() =>DefaultMapItem())&&S()&&Option(() =>Char(','))&&S()&&Char(']')&&S()))));
		}
		public bool MapItem()
		{
			return TreeNT((int)ETrxPegParser.MapItem, () =>And(() =>StringLiteral()&&S()&&Char(':')&&S()&&StringLiteral()&&S()));
		}
		public bool DefaultMapItem()
		{
			return TreeNT((int)ETrxPegParser.DefaultMapItem, () =>And(() =>Char(',')&&S()&&Char('d','e','f','a','u','l','t')&&S()&&Char(':')&&S()&&StringLiteral()&&S()));
		}
		public bool Transformation()
		{
			// Once the keyword has matched, the name, parentheses and braces are mandatory. The
			// parameter list is optional, and the body may hold no statements.
			return TreeNT((int)ETrxPegParser.Transformation, () =>And(() =>Char("transformation")&&S()&&(Id()||Fatal("<<Id>> expected"))&&(S()&&(Char('(')||Fatal("<<'('>> expected"))&&(S()&&Option(() =>FormalParamList())&&(Char(')')||Fatal("<<')'>> expected"))&&(S()&&(Char('{')||Fatal("<<'{'>> expected"))&&(S()&&StatementList()&&(Char('}')||Fatal("<<'}'>> expected"))&&S()))))));
		}
		public bool FormalParamList()
		{
			// A comma must be followed by a parameter, so "(int a,)" is a fatal error rather than
			// a failed match.
			return TreeNT((int)ETrxPegParser.FormalParamList, () =>And(() =>FormalParam()&&S()&&OptRepeat(() =>And(() =>Char(',')&&S()&&(FormalParam()||Fatal("<<FormalParam>> expected"))&&(S())))&&S()));
		}
		public bool FormalParam()
		{
			// A type followed by a name, for example "Model m". After a TypeRef has matched, a
			// missing name is fatal.
			return TreeNT((int)ETrxPegParser.FormalParam, () =>And(() =>TypeRef()&&S()&&(Id()||Fatal("<<Id>> expected"))&&(S())));
		}
		public bool StatementList()
		{
			// Can match empty text, so empty blocks such as "{ }" are accepted.
			return TreeNT((int)ETrxPegParser.StatementList, () =>And(() =>OptRepeat(() =>And(() =>Statement()&&S()))&&S()));
		}
		public bool Statement()
		{
			// Ordered choice: a declaration is tried before a template application and a call, since
			// all three can start with an identifier; a failed alternative backtracks to the
			// statement start. The template application comes before the call, whose missing ';'
			// is fatal.
			return TreeNT((int)ETrxPegParser.Statement, () =>ForeachStatement()||IfStatement()||DeclarationStatement()||ApplyTemplate()||And(() =>TransformationCall()&&S()&&(Char(';')||Fatal("<<';'>> expected"))&&S())||SerializeModel());
		}
		public bool DeclarationStatement()
		{
			// Has no Fatal, so "Foo(x);" only fails here: TypeRef reads "Foo", Id fails at '(' and
			// the statement start is restored for the later alternatives.
			return TreeNT((int)ETrxPegParser.DeclarationStatement, () =>And(() =>TypeRef()&&S()&&Id()&&S()&&Option(() =>Initialization())&&Char(';')&&S()));
		}
		public bool Initialization()
		{
			// The call is tried before Expression. Otherwise Expression would stop after the name
			// "f" as a DotId, and the caller's ';' would then fail at '('.
			return TreeNT((int)ETrxPegParser.Initialization, () =>And(() =>Char('=')&&(S()&&(And(() =>TransformationCall()&&S())||And(() =>Expression()&&S())))));
		}
		public bool TypeRef()
		{
			// Same character pattern as Id. A type and a name are told apart only by position, and
			// generic or array types are not recognised.
			return TreeNT((int)ETrxPegParser.TypeRef, () =>And(() =>(In('A','Z','a','z')||OneOf("_"))&&OptRepeat(() =>In('A','Z','a','z','0','9')||OneOf("_"))));
		}
		public bool TransformationCall()
		{
			return TreeNT((int)ETrxPegParser.TransformationCall, () =>And(() =>Id()&&S()&&Char('(')&&S()&&Option(() =>ExpressionCommaList())&&S()&&(Char(')')||Fatal("<<')'>> expected"))));
		}
		public bool ExpressionCommaList()
		{
			return TreeNT((int)ETrxPegParser.ExpressionCommaList, () =>And(() =>Expression()&&S()&&OptRepeat(() =>And(() =>Char(',')&&S()&&Expression()&&S()))&&S()));
		}
		public bool ApplyTemplate()
		{
			// "|>" and ">>" are tried before ">". Otherwise ">" would consume the first character
			// of ">>", the leftover '>' would make FileExpression fail, and the whole alternative
			// would rewind.
			return TreeNT((int)ETrxPegParser.ApplyTemplate, () =>And(() =>TemplateCall()&&S()&&(GenOnlyOnce()||AppendOp()||AddOp())&&S()&&FileExpression()&&S()&&Char(';')&&S()));
		}
		public bool GenOnlyOnce()
		{
			return TreeNT((int)ETrxPegParser.GenOnlyOnce, () =>Char('|', '>'));
		}
		public bool AddOp()
		{
			return TreeNT((int)ETrxPegParser.AddOp, () =>Char('>'));
		}
		public bool AppendOp()
		{
			return TreeNT((int)ETrxPegParser.AppendOp, () =>Char('>', '>'));
		}
		public bool SerializeModel()
		{
			// Last alternative in Statement. After "name >" has matched, a file expression and the
			// ';' are mandatory.
			return TreeNT((int)ETrxPegParser.SerializeModel, () =>And(() =>Id()&&S()&&Char('>')&&S()&&(FileExpression()||Fatal("<<FileExpression>> expected"))&&(S()&&(Char(';')||Fatal("<<';'>> expected"))&&S())));
		}
		public bool TemplateCall()
		{
			return TreeNT((int)ETrxPegParser.TemplateCall, () =>And(() =>DotId()&&S()&&Char('(')&&S()&&Option(() =>ExpressionCommaList())&&Char(')')&&S()));
		}
		public bool FileExpression()
		{
			// The target file is always a quoted string that may contain $...$ substitutions.
			return TreeAST((int)ETrxPegParser.FileExpression, () =>TemplatedStringExpression());
		}
		public bool ForeachStatement()
		{
			// The body repeats Statement directly, and a missing "in", ')' or brace just fails the
			// statement with no error message.
			return TreeNT((int)ETrxPegParser.ForeachStatement, () =>And(() =>Char('f', 'o', 'r', 'e', 'a', 'c', 'h')&&S()&&Char('(')&&S()&&TypeRef()&&S()&&Id()&&S()&&Char('i','n')&&S()&&Expression()&&S()&&Char(')')&&S()&&Char('{')&&S()&&OptRepeat(() =>Statement())&&Char('}')&&S()));
		}
		public bool IfStatement()
		{
			return TreeNT((int)ETrxPegParser.IfStatement, () =>And(() =>Char('i', 'f')&&S()&&Char('(')&&S()&&Expression()&&S()&&Char(')')&&S()&&Char('{')&&S()&&StatementList()&&Char('}')&&S()&&Option(() =>ElsePart())));
		}
		public bool ElsePart()
		{
			return TreeNT((int)ETrxPegParser.ElsePart, () =>And(() =>Char('e', 'l', 's', 'e')&&S()&&Char('{')&&S()&&StatementList()&&Char('}')&&S()));
		}
		public bool DotId()
		{
			// A dot must be followed by an identifier, so "a." is a fatal error and "a.b.c" yields
			// one node.
			return TreeNT((int)ETrxPegParser.DotId, () =>And(() =>Id()&&OptRepeat(() =>And(() =>Dot()&&(Id()||Fatal("<<Id>> expected"))))));
		}
		public bool Dot()
		{
			return Char('.');
		}
		public bool TemplateExpression()
		{
			// The text between two '$' signs: a dotted name, then any number of ';name="value"'
			// modifiers, for example `m.Name;case="upper"`.
			return TreeNT((int)ETrxPegParser.TemplateExpression, () =>And(() =>DotId()&&S()&&OptRepeat(() =>And(() =>Char(';')&&S()&&Modifier()))));
		}
		public bool Modifier()
		{
			return TreeNT((int)ETrxPegParser.Modifier, () =>And(() =>Id()&&S()&&Char('=')&&S()&&StringLiteral()&&S()));
		}
		public bool Expression()
		{
			// Precedence runs from Or through And and Binary to Term. Each level parses one
			// operand and then optionally recurses into itself, so `a || b || c` groups as `a ||
			// (b || c)`.
			return TreeNT((int)ETrxPegParser.Expression, () =>OrExpression());
		}
		public bool OrExpression()
		{
			return TreeAST((int)ETrxPegParser.OrExpression, () =>And(() =>AndExpression()&&S()&&Option(() =>And(() =>Char('|', '|')&&S()&&(OrExpression()||Fatal("<<OrExpression>> expected"))&&(S()))))); /* associativity = 'right' */
		}
		public bool AndExpression()
		{
			return TreeAST((int)ETrxPegParser.AndExpression, () =>And(() =>BinaryExpression()&&S()&&Option(() =>And(() =>Char('&', '&')&&S()&&(AndExpression()||Fatal("<<AndExpression>> expected"))&&(S()))))); /* associativity = 'right' */
		}
		public bool BinaryExpression()
		{
			return TreeAST((int)ETrxPegParser.BinaryExpression, () =>And(() =>Term()&&S()&&Option(() =>And(() =>RelationalOperator()&&S()&&(BinaryExpression()||Fatal("<<BinaryExpression>> expected"))&&(S()))))); /* associativity = 'right' */
		}
		public bool Term()
		{
			// BooleanLiteral is tried before DotId because "true" and "false" also match as
			// identifiers. NumericLiteral comes before DotId as well.
			return TreeAST((int)ETrxPegParser.Term, () =>NotExpression()||ParentizedTerm()||BooleanLiteral()||NumericLiteral()||DotId()||TemplatedStringExpression());
		}
		public bool NotExpression()
		{
			return TreeNT((int)ETrxPegParser.NotExpression, () =>And(() =>Char('!')&&S()&&Term()&&S()));
		}
		public bool ParentizedTerm()
		{
			return TreeNT((int)ETrxPegParser.ParentizedTerm, () =>And(() =>Char('(')&&S()&&Expression()&&S()&&Char(')')&&S()));
		}
		public bool TemplatedStringExpression()
		{
			// For "out/$m.Name$.cs": EscapedText reads "out/", then TemplateExpression reads
			// m.Name between the dollars, and EscapedText reads ".cs" before the closing quote. A
			// missing closing '$' or '"' is fatal.
			return TreeNT((int)ETrxPegParser.TemplatedStringExpression, () =>And(() =>Char('"')&&EscapedText()&&OptRepeat(() =>And(() =>Char('$')&&S()&&TemplateExpression()&&S()&&(Char('$')||Fatal("<<'$'>> expected"))&&EscapedText()))&&(Char('"')||Fatal("<<'\"'>> expected"))));
		}
		public bool EscapedText()
		{
			// Plain characters come from the ranges that leave out the quote, '$', the backslash
			// and char 0, with '#' added back. Those excluded characters can appear only as the
			// escapes \\, \$ and \". The final Peek requires the next character to be '$' or '"'
			// without consuming it, so a lone backslash makes the text fail.
			return TreeNT((int)ETrxPegParser.EscapedText, () =>And(() =>OptRepeat(() =>Char('\\', '\\')||Char('\\', '$')||Char('\\', '\"')||(In((char)1, '!','%','[',']',(char)65535)||OneOf("#")))&&(Peek(() =>Char('$'))||(Peek(() =>Char('\"'))))));
		}

		#region M2M Transformations

		public bool M2MTransformation()
		{
			// Keyword, result type, name, parameters, then a body of M2M rules. Every part after
			// the keyword is mandatory.
			return TreeNT((int)ETrxPegParser.M2MTransformation, () =>And(()
				=> Char("m2m_transformation")
					&& S()
					&& (TypeRef() || Fatal("<<TypeRef>> expected"))
					&& (S())
					&& (Id() || Fatal("<<Id>> expected"))
					&& (S())
					&& (Char('(') || Fatal("<<'('>> expected"))
					&& (S())
					&& Option(() => FormalParamList())
					&& (Char(')') || Fatal("<<')'>> expected"))
					&& (S())
					&& (Char('{') || Fatal("<<'{'>> expected"))
					&& (S())
					&& OptRepeat(() => M2MRule())
					&& (Char('}') || Fatal("<<'}'>> expected"))
					&& S()));
		}

		public bool M2MRule()
		{
			// For example `r: Target t << Source s where s.ok { ... }`. Without a colon, the label
			// alternative rewinds and FormalParam re-reads the identifier. After "<<", the source
			// parameter list is mandatory.
			return TreeNT((int)ETrxPegParser.M2MRule, () =>And(() 
				=> Option(() => M2MRuleLabel())
					&& FormalParam()
					&& S()
					&& Char('<', '<')
					&& (S())
					&& (FormalParamList() || Fatal("<<FormalParamList>> expected"))
					&& (S())
					&& Option(() => WhereClause())
					&& (Char('{') || Fatal("<<'{'>> expected"))
					&& (S())
					&& OptRepeat(() => M2MStatement())
					&& (Char('}') || Fatal("<<'}'>> expected"))
					&& S()));
		}

		public bool M2MRuleLabel()
		{
			return TreeNT((int)ETrxPegParser.M2MRuleLabel, () => And(() => Id() && S() && Char(':') && S()));
		}

		public bool WhereClause()
		{
			return TreeNT((int)ETrxPegParser.WhereClause, () => And(() => Char('w', 'h', 'e', 'r', 'e') && S() && Expression() && S()));
		}

		public bool M2MStatement()
		{
			// Order matters because ValueTransfer and M2MDeclarationStatement start with plain
			// identifiers. "return x;" must be tried as a return before "return" is read as a type
			// name.
			return TreeNT((int)ETrxPegParser.M2MStatement, () 
				=> M2MIfStatement()
				|| M2MReturnStatement()
				|| ValueTransfer()
				|| M2MDeclarationStatement()
				);
		}

		public bool M2MStatementList()
		{
			return TreeNT((int)ETrxPegParser.M2MStatementList, () =>And(() =>OptRepeat(() =>And(() =>M2MStatement()&&S()))&&S()));
		}

		public bool M2MDeclarationStatement()
		{
			// Declares one or more names of a type, as in "T a, b;". No initializer is allowed
			// here.
			return TreeNT((int)ETrxPegParser.M2MDeclarationStatement, () =>And(() =>TypeRef()&&S()&&IdCommaList()&&S()&&Char(';')&&S()));
		}

		public bool IdCommaList()
		{
			return TreeNT((int)ETrxPegParser.IdCommaList, () =>And(() =>Id()&&S()&&OptRepeat(() =>And(() =>Char(',')&&S()&&Id()&&S()))));
		}

		public bool M2MIfStatement()
		{
			return TreeNT((int)ETrxPegParser.M2MIfStatement, () =>And(() =>Char('i', 'f')&&S()&&Char('(')&&S()&&M2MRuleExpression()&&S()&&Char(')')&&S()&&Char('{')&&S()&&M2MStatementList()&&Char('}')&&S()&&Option(() =>M2MElsePart())));
		}

		public bool M2MElsePart()
		{
			return TreeNT((int)ETrxPegParser.M2MElsePart, () =>And(() =>Char('e', 'l', 's', 'e')&&S()&&Char('{')&&S()&&M2MStatementList()&&Char('}')&&S()));
		}

		public bool ValueTransfer()
		{
			return TreeNT((int)ETrxPegParser.ValueTransfer, () =>And(() =>DotId()&&S()&&Char('=')&&S()&&M2MRuleExpression()&&S()&&Char(';')&&S()));
		}

		public bool M2MRuleExpression()
		{
			// For a plain "x": CallExpression fails at the missing '(' and rewinds.
			// DeriveExpression reads x as a TypeRef but fails without '<<', and the or-chain
			// finally parses it.
			return TreeNT((int)ETrxPegParser.M2MRuleExpression, () =>CallExpression()||DeriveExpression()||M2MOrExpression());
		}

		public bool M2MOrExpression()
		{
			// Unlike the general expressions, the right operand recurses into M2MRuleExpression,
			// so a call or derive expression may follow the operator.
			return TreeAST((int)ETrxPegParser.M2MOrExpression, () =>And(() =>M2MAndExpression()&&S()&&Option(() =>And(() =>Char('|', '|')&&S()&&(M2MRuleExpression()||Fatal("<<M2MRuleExpression>> expected"))&&(S()))))); /* associativity = 'right' */
		}

		public bool M2MAndExpression()
		{
			return TreeAST((int)ETrxPegParser.M2MAndExpression, () =>And(() =>M2MBinaryExpression()&&S()&&Option(() =>And(() =>Char('&', '&')&&S()&&(M2MRuleExpression()||Fatal("<<M2MRuleExpression>> expected"))&&(S()))))); /* associativity = 'right' */
		}

		public bool M2MBinaryExpression()
		{
			return TreeAST((int)ETrxPegParser.M2MBinaryExpression, () =>And(() =>IndexedExpression()&&S()&&Option(() =>And(() =>RelationalOperator()&&S()&&(M2MRuleExpression()||Fatal("<<M2MRuleExpression>> expected"))&&(S()))))); /* associativity = 'right' */
		}

		public bool IndexedExpression()
		{
			// Any number of subscripts may follow a term, as in a[i][j]. Each index is a single
			// M2MTerm, not a full expression.
			return TreeAST((int)ETrxPegParser.IndexedExpression, () =>And(() =>M2MTerm()&&S()&&OptRepeat(() =>And(() =>Char('[')&&S()&&M2MTerm()&&S()&&(Char(']')||Fatal("<<']'>> expected"))&&S()))));
		}

		public bool M2MTerm()
		{
			// Null comes before DotId so "null" is a literal, and ListExpression comes before the
			// parenthesised form. DotId is last because most other forms could also start with a
			// name.
			return TreeAST((int)ETrxPegParser.M2MTerm, () 
				=> M2MNotExpression()
				|| ListExpression()
				|| Null()
				|| And(() => Char('(') && S() && M2MRuleExpression() && S() && Char(')') && S())
				|| BooleanLiteral()
				|| NumericLiteral()
				|| TemplatedStringExpression()
				|| DotId()
				);
		}

		public bool ListExpression()
		{
			// First tries a derived list like "[T << x]". On failure it rewinds to '[' and parses
			// a comma list of general expressions, where a missing ']' is fatal.
			return TreeNT((int)ETrxPegParser.ListExpression, () 
				=> And(() => Char('[') && S() && DeriveExpression() && S() && Char(']') && S())
				|| And(() => Char('[') && S() && ExpressionCommaList() && S() && (Char(']') || Fatal("<<']'>> expected")) && S()));
		}

		public bool M2MNotExpression()
		{
			return TreeNT((int)ETrxPegParser.M2MNotExpression, () =>And(() =>Char('!')&&S()&&M2MTerm()&&S()));
		}

		public bool CallExpression()
		{
			return TreeNT((int)ETrxPegParser.CallExpression, () =>And(() =>Id()&&S()&&Char('(')&&S()&&Option(() =>CallArguments())&&S()&&Char(')')&&S()));
		}

		public bool CallArguments()
		{
			return TreeNT((int)ETrxPegParser.CallArguments, () =>And(() =>CallArgument()&&S()&&OptRepeat(() =>And(() =>Char(',')&&S()&&CallArgument()&&S()))));
		}

		public bool CallArgument()
		{
			return TreeNT((int)ETrxPegParser.CallArgument, () =>M2MRuleExpression());
		}

		public bool M2MReturnStatement()
		{
			// The value list is optional, so a bare "return;" is accepted.
			return TreeNT((int)ETrxPegParser.M2MReturnStatement, () =>And(() =>Char('r', 'e', 't', 'u', 'r', 'n')&&S()&&Option(() =>M2MExpressionCommaList())&&Char(';')&&S()));
		}

		public bool M2MExpressionCommaList()
		{
			return TreeNT((int)ETrxPegParser.M2MExpressionCommaList, () =>And(() =>M2MRuleExpression()&&S()&&OptRepeat(() =>And(() =>Char(',')&&S()&&M2MRuleExpression()&&S()))));
		}

		public bool DeriveExpression()
		{
			// Type, '<<', an optional "forall", then a rule expression. If the forall branch
			// fails, the plain expression is tried from the same position.
			return TreeNT((int)ETrxPegParser.DeriveExpression, () =>And(() =>TypeRef()&&S()&&Char('<', '<')&&S()&&(And(() =>ForAllOp()&&S()&&(M2MRuleExpression()))||(M2MRuleExpression()))&&S()));
		}

		public bool ForAllOp()
		{
			return TreeNT((int)ETrxPegParser.ForAllOp, () =>Char('f', 'o', 'r', 'a', 'l', 'l'));
		}

		#endregion

		public bool RelationalOperator()
		{
			// Two-character operators come first so "<=" is not read as '<' followed by a stray
			// '='.
			return TreeNT((int)ETrxPegParser.RelationalOperator, () =>Char('=', '=')||Char('!', '=')||Char('<', '=')||Char('>', '=')||Char('<')||Char('>'));
		}
		public bool BooleanLiteral()
		{
			// Not followed by a name character, so "trueCount" is left to DotId.
			return TreeNT((int)ETrxPegParser.BooleanLiteral, () =>And(() =>(Char('t', 'r', 'u', 'e')||Char('f', 'a', 'l', 's', 'e'))&&Not(() =>In('A','Z','a','z','0','9')||OneOf("_"))));
		}
		public bool NumericLiteral()
		{
			// An optional sign followed by at least one digit, for example "-42". Decimal points
			// are not part of the literal.
			return TreeNT((int)ETrxPegParser.NumericLiteral, () =>And(() =>Option(() =>OneOf("+-"))&&PlusRepeat(() =>In('0','9'))));
		}
		public bool Id()
		{
			// Keywords are not excluded, which is why the ordered choices above try keyword rules
			// first.
			return TreeNT((int)ETrxPegParser.Id, () =>And(() =>(In('A','Z','a','z')||OneOf("_"))&&OptRepeat(() =>In('A','Z','a','z','0','9')||OneOf("_"))));
		}
		public bool StringLiteral()
		{
			// Has no escapes. The content ranges omit '"' and characters below the space, so a
			// literal cannot contain a quote.
			return TreeAST((int)ETrxPegParser.StringLiteral, () =>And(() =>Char('\"')&&string_content()&&Char('\"')));
		}
		public bool string_content()
		{
			return TreeNT((int)ETrxPegParser.string_content, () =>OptRepeat(() =>In(' ','!','#',(char)65535)));
		}
		public bool Null()
		{
			return TreeNT((int)ETrxPegParser.Null, () =>And(() =>Char('n', 'u', 'l', 'l')&&Not(() =>In('A','Z','a','z','0','9')||OneOf("_"))));
		}
		public bool S()
		{
			// Matches empty input, so it never fails and can be chained with && anywhere.
			return OptRepeat(() =>c_comment()||l_comment()||OneOf(" \n\r\t\v"));
		}
		public bool l_comment()
		{
			// A line comment ends with a newline character or at the end of the file.
			return And(() =>Char('/', '/')&&OptRepeat(() =>And(() =>Not(() =>OneOf("\n\r"))&&Any()))&&(OneOf("\n\r")||Not(() =>Any())));
		}
		public bool c_comment()
		{
			// An unterminated block comment is fatal instead of letting the input rewind.
			return And(() =>Char('/', '*')&&(And(() =>OptRepeat(() =>And(() =>Not(() =>Char('*', '/'))&&Any()))&&Char('*', '/'))||(Fatal("comment not closed before end of file"))));
		}
		public bool expect_file_end()
		{
			return Not(() =>Any())||Fatal("non-valid data before end of file");
		}

		/// <summary>
		/// Static and public, shared by every parser instance and returned by GetProperties.
		/// </summary>
		public static EncodingClass encodingClass = EncodingClass.unicode;
		public static UnicodeDetection unicodeDetection = UnicodeDetection.FirstCharIsAscii;

	} // class TrxPegParser

} // namespace Essential.Parser
