/*
 * A recursive-descent PEG grammar for Essential source text, built on PegCharParser. Each rule
 * method tries to match at the current input position and returns true or false, wrapping its body
 * in TreeNT or TreeAST with an EEssentialPegParser id so that a node is recorded under that rule.
 * EssentialSpec is the entry rule, and it calls down through namespaces, definitions, properties,
 * instances and literals. S is called between tokens to skip whitespace and comments. Where a
 * construct has been started and a required part is missing, Fatal is called instead of simply
 * failing, so the error is reported rather than left for another alternative to retry.
 */
namespace Essential.Parser
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Peg.Base;

    internal class EssentialPegParser : PegCharParser
    {
        /// <summary>
        /// These are static, so the values are shared by every parser instance, and GetProperties
        /// hands them to the base class.
        /// </summary>
        public static EncodingClass encodingClass = EncodingClass.unicode;
        public static UnicodeDetection unicodeDetection = UnicodeDetection.FirstCharIsAscii;
        /// <summary>
        /// These are plain prefix literals with no word-boundary check; TypeRef checks that no
        /// name character follows, so a type name such as "integerKind" is read as a Name.
        /// </summary>
        internal static OptimizedLiterals optimizedLiterals0 = new OptimizedLiterals(new string[] { "string", "bool", "int", "long", "char", "datetime", "date", "time", "decimal" });

        public EssentialPegParser() : base() { }  // default constructor
        public EssentialPegParser(string src, TextWriter FerrOut) : base(src, FerrOut) { }  // constructor for use with stream compiler: newEssentialPegParser(src, FerrOut)

        /// <summary>
        /// The id is cast to the enum. If no member has that value, ToString yields the number as
        /// digits, for example "57"; TryParse then succeeds and the base class name is used
        /// instead. Any exception falls back to the base class as well.
        /// </summary>
        public override string GetRuleNameFromId(int id)
        {
            try
            {
                EEssentialPegParser eResult = (EEssentialPegParser)id;
                string name = eResult.ToString();

                int dummy;
                if (int.TryParse(name, out dummy))
                    return base.GetRuleNameFromId(id);
                return name;
            }
            catch (Exception)
            {
                return base.GetRuleNameFromId(id);
            }
        }
        public override void GetProperties(out EncodingClass encoding, out UnicodeDetection detection)
        {
            encoding = encodingClass;
            detection = unicodeDetection;
        }
        
        /// <summary>
        /// Using declarations are matched only before the first namespace, because the UsingDec
        /// repetition ends before the NamespaceDef repetition starts. expect_file_end rejects any
        /// text left after the last namespace.
        /// </summary>
        public  bool EssentialSpec() 
        {
            return TreeNT((int)EEssentialPegParser.EssentialSpec, () => { return And(() => { return  S() && OptRepeat(() => {return UsingDec();}) && OptRepeat(() => {return  NamespaceDef();}) && S() && expect_file_end();}); });
        }
        public  bool UsingDec() 
        {
            // Once "using" has matched, a missing name is Fatal. A missing semicolon only makes
            // this rule fail.
            return TreeNT((int)EEssentialPegParser.UsingDec, () => { return And(()=>{return  Char('u','s','i','n','g') && S() && (FullQualifiedName()? true:Fatal("<<FullQualifiedName>> expected")) && Char(';') && S();}); });
        }
        public  bool NamespaceDef() 
        {
            // The optional Extends clause sits between the namespace name and the opening brace.
            return TreeNT((int)EEssentialPegParser.NamespaceDef, () => { return And(()=>{return  Char("namespace") && S() && (FullQualifiedName()? true:Fatal("<<FullQualifiedName>> expected")) && S() && Option(() => {return  Extends();}) && Char('{') && S() && OptRepeat(() => {return  DefItem();}) && S() && Char('}') && S();}); });
        }
        public  bool Extends() 
        {
            return TreeNT((int)EEssentialPegParser.Extends, () => { return And(() => { return Char('e','x','t','e','n','d','s') && S() && FullQualifiedName() && S();}); });
        }
        public  bool DefItem() 
        {
            // The order of the choices matters. "class Foo {" would also match Instance, with
            // "class" as TypeRefName and "Foo" as Name, so TypeDef and EnumDef must be tried
            // first.
            return TreeNT((int)EEssentialPegParser.DefItem, () => { return EnumDef() || TypeDef() || Instance();}); 
        }
        public  bool TypeDef() 
        {
            // The optional "abstract" comes before "class". The class name is required, and the
            // properties repeat until the closing brace.
            return TreeNT((int)EEssentialPegParser.TypeDef, () => { return And(() =>{return  Option(() => {return Abstract();}) && Char('c','l','a','s','s') && S() && (Name()? true:Fatal("<<Name>> expected")) && S() && Option(() => {return  Inheritance();}) && Char('{') && S() && OptRepeat(() => {return  PropertyDef();}) && Char('}') && S();}); });
        }
        public  bool Abstract() 
        {
            return TreeNT((int)EEssentialPegParser.Abstract, () => { return And(()=>{return  Char("abstract") && S();}); });
        }
        public  bool Inheritance() 
        {
            // Accepts one or more comma-separated base names, for example ": A.B, C".
            return TreeNT((int)EEssentialPegParser.Inheritance, () => { return And(()=>{return  Char(':') && S() && FullQualifiedName() && S() && OptRepeat(() => {return And(()=>{return  Char(',') && S() && FullQualifiedName();});}) && S();}); });
        }
        public  bool PropertyDef() 
        {
            // For example, "composition List<Foo> * items opposite ? owner;" is read as
            // Composition, then TypeRef as a ListType, then Cardinality '*', then Name "items",
            // then an OppositeDef with cardinality '?' and name "owner".
            return TreeNT((int)EEssentialPegParser.PropertyDef, () => { return And(()=>{return  Option(() => {return Composition();}) && TypeRef() && S() && Option(() => {return Cardinality();}) && S() && (Name()? true:Fatal("<<Name>> expected")) && S() && Option(() => {return OppositeDef();}) && S() && Char(';') && S();}); });
        }
        public  bool Composition() 
        {
            return TreeNT((int)EEssentialPegParser.Composition, () => { return And(()=>{return  Char("composition") && S();}); });
        }
        public  bool OppositeDef() 
        {
            return TreeNT((int)EEssentialPegParser.OppositeDef, () => { return And(()=>{return  Char("opposite") && S() && Option(() => {return Cardinality();}) && S() && Name() && S();}); });
        }
        public  bool Cardinality() 
        {
            // The single-character forms are tried first. Ranges such as "1..*" or "0:5" fall
            // through to CardinalityToken.
            return TreeNT((int)EEssentialPegParser.Cardinality, () => { return Char('?')|| Char('+')|| Char('*')|| CardinalityToken();}); 
        }
        public  bool CardinalityToken() 
        {
            // For "1..*", Integer reads 1, then ".." is matched and '*' stands for the open upper
            // bound. Because Integer accepts a sign, a bound like "-1" also parses.
            return TreeNT((int)EEssentialPegParser.CardinalityToken, () => { return And(()=>{return  Integer() && S() && (Char(':') || Char('.','.')) && S() && (Integer() || Char('*')) && S();});});
        }
        public  bool TypeRef() 
        {
            // The order of the choices matters. Generic forms come first, then the fixed keywords
            // when no name character follows them, and Name is the fallback for user types.
            return TreeNT((int)EEssentialPegParser.TypeRef, () => { return  ListType()|| DicType()|| And(() => { return PrimitiveType() && Not(() => { return In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_"); }); })|| Name();}); 
        }
        public  bool ListType() 
        {
            // The inner TypeRef is recursive, so "List<List<int>>" nests. Once "List<" has
            // matched, a missing element type is Fatal.
            return TreeNT((int)EEssentialPegParser.ListType, () => { return And(()=>{return  Char('L','i','s','t','<') && S() && (TypeRef()? true:Fatal("<<TypeRef>> expected")) && S() && Char('>') && S();}); });
        }
        public  bool DicType() 
        {
            // Once "Dictionary<" has matched, the key type, the comma and the value type are all
            // required, and any one of them missing is Fatal.
            return TreeNT((int)EEssentialPegParser.DicType, () => { return And(()=>{return  Char("Dictionary<") && S() && (TypeRef()? true:Fatal("<<TypeRef>> expected")) && S() && (Char(',')? true:Fatal("<<','>> expected")) && S() && (TypeRef()? true:Fatal("<<TypeRef>> expected")) && S() && Char('>') && S();}); });
        }

        //EnumDef <- 'enum' S Name S '{' S EnumItems? '}' S; 
        public  bool EnumDef() 
        {
            // EnumItems is optional, so "enum E { }" is accepted. A missing closing brace is
            // Fatal.
            return TreeNT((int)EEssentialPegParser.EnumDef, () => { return And(()=>{return  Char('e','n','u','m') && S() && Name() && S() && Char('{') && S() && Option(() => {return EnumItems();}) && (Char('}')? true:Fatal("<<'}'>> expected")) && S();}); });
        }

        //EnumItems = EnumItem S (',' S EnumItem S)* ;
        public  bool EnumItems() 
        {
            // A comma must be followed by another item, so a trailing comma is Fatal.
            return TreeNT((int)EEssentialPegParser.EnumItems, () => { return And(()=>{return  EnumItem() && S() && OptRepeat(()=>{return And(()=>{return  Char(',') && S() && (EnumItem()? true:Fatal("<<EnumItem>> expected")) && S();});});});}); 
        }
        public  bool EnumItem() 
        {
            return TreeNT((int)EEssentialPegParser.EnumItem, () =>{ return Ident();}); 
        }
        public  bool Instance() 
        {
            // For example, "Person p { Age = 3; }" is read as TypeRefName "Person", Name "p", and
            // one PropValue. After the two names, a missing '{' is Fatal.
            return TreeNT((int)EEssentialPegParser.Instance, () => { return And(()=>{return  TypeRefName() && S() && Name() && S() && (Char('{')? true:Fatal("<<'{'>> expected")) && S() && OptRepeat(() => {return PropValue();}) && S() && Char('}') && S();}); });
        }
        public  bool PropValue() 
        {
            // The second alternative is reached only when the assignment form fails. For "int
            // Age;", Name reads "int", '=' fails, PropertyDef then matches, and Fatal reports that
            // a property definition is not allowed inside an instance.
            return TreeNT((int)EEssentialPegParser.PropValue, () => { return And(()=>{return  Name() && S() && Char('=') && S() && (PropValueExpression()? true:Fatal("<<PropValueExpression>> expected")) && S() && Char(';') && S();}) || And(() =>{return PropertyDef() && Fatal("Property definition not allowed here.");}); }); 
         }
        public  bool PropValueExpression() 
        {
            // Literals are tried first and lists next. A bare name such as "other.item" falls
            // through to ValueRef.
            return TreeAST((int)EEssentialPegParser.PropValueExpression, () =>{ return Literal()|| ValueList()|| ValueRef();});
        }
        public  bool Literal() 
        {
            // The order of the choices matters: DecimalLiteral must come before Integer, or "1.5"
            // would match Integer as "1" and leave ".5" unparsed. A char literal is a single
            // character or escape between single quotes. A bool literal must not be followed by a
            // name character, so "trueFriend" is left to ValueRef.
            return TreeAST((int)EEssentialPegParser.Literal, () => { return StringLiteral()|| And(() => { return BoolLiteral() && Not(() => { return In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_"); }); })|| DecimalLiteral()|| Integer()|| And(() => {return OneOf("'")&& CharLiteral()&& OneOf("'");})|| TimeData(); }); 
         }
        public  bool TimeData() 
        {
            // DateTimeLiteral must come before DateLiteral. Otherwise a date followed by 'T' would
            // match only the date part, and the missing closing '#' at the 'T' would be Fatal.
            return TreeAST((int)EEssentialPegParser.TimeData, () => {return And(() => {return  Char('#') &&
                                                                                   (DateTimeLiteral()||DateLiteral()||
                                                                                     And(()=>{return TimeLiteral()&&Option(()=>{return TimeZone();});})) 
                                                                                   && (Char('#')?true: Fatal("# symbol expected."));});});
         }
        public  bool ValueList() 
        {
            // Both the brackets and empty content are allowed, so "[]" parses. Instances are tried
            // before references. "[a, b]" fails Instance at the comma, because a second name is
            // expected there, and so it is read as references.
            return TreeAST((int)EEssentialPegParser.ValueList, () => {return And(() => {return  Char('[') && S() && Option(()=>{return SubInstacesList()||ValueRefList();}) && S() && Char(']') && S();}); });
         }
        public  bool ValueRefList() 
        {
            // After each comma another reference is required, otherwise the parse is Fatal.
            return TreeNT((int)EEssentialPegParser.ValueRefList, () => { return And(()=>{return  ValueRef() && S() && OptRepeat(()=>{return And(()=>{return Char(',') && S() && (ValueRef()? true:Fatal("<<ValueRef>> expected")) && S();});});});}); 
        }
        public  bool ValueRef() 
        {
            return TreeNT((int)EEssentialPegParser.ValueRef, () =>{ return FullQualifiedName();}); 
        }
        public  bool SubInstacesList() 
        {
            // Instances are comma-separated, and each comma must be followed by a complete
            // Instance.
            return TreeNT((int)EEssentialPegParser.SubInstacesList, () => { return And(()=>{return  Instance() && S() && OptRepeat(()=>{return And(()=>{return Char(',') && S() && (Instance()? true:Fatal("<<Instance>> expected")) && S();});});});}); 
        }
        public  bool DateTimeLiteral() 
        {
            // After the 'T' separator a time is required. The time zone is optional.
            return TreeNT((int)EEssentialPegParser.DateTimeLiteral, () => { return And(() => {return  DateLiteral() && Char('T') && (TimeLiteral()? true:Fatal("<<TimeLiteral>> expected")) && Option(()=>{return TimeZone();});}); });
        }
        public  bool DateLiteral() 
        {
            // The year has one to four digits, and the month and day have one or two. In the
            // two-digit forms only the first digit is limited, to 0–1 for the month and 0–3 for
            // the day. The two-digit form is tried first so that both digits are consumed.
            return TreeNT((int)EEssentialPegParser.DateLiteral, () => {return And(() => {return  ForRepeat(1, 4, () => {return And(() => {return In('0', '9');});}) && Char('-') && (And(() => {return In('0', '1') && In('0', '9');}) || In('0', '9')) && Char('-') && (And(() => {return In('0', '3') && In('0', '9');}) || In('0', '9'));});});
        }
        public  bool TimeLiteral() 
        {
            // The hour's first digit is limited to 0–2, and the first digit of the minutes and
            // seconds to 0–5. Single-digit parts are accepted, so "1:2:3" matches.
            return TreeNT((int)EEssentialPegParser.TimeLiteral, () => { return And(()=>{return  (And(()=>{ return  In('0', '2') && In('0', '9'); }) || In('0', '9')) && Char(':') && (And(()=>{ return  In('0', '5') && In('0', '9'); }) || In('0', '9')) && Char(':') && (And(()=>{ return  In('0', '5') && In('0', '9'); }) || In('0', '9')); });});
        }
        public  bool TimeZone() 
        {
            // Either 'Z', or a sign followed by a one- or two-digit hour, a colon and exactly two
            // minute digits, for example "+05:30".
            return TreeNT((int)EEssentialPegParser.TimeZone, () => { return Char('Z') || And(()=>{return  OneOf("+-") && (And(()=>{ return  In('0', '2') && In('0', '9'); }) || In('0', '9')) && Char(':') && And(()=>{ return  In('0', '5') && In('0', '9'); });}); });
        }
        public  bool CharLiteral() 
        {
            // A backslash counts as an escape only before n, r, b or t. Anything else matches as
            // one arbitrary character, and Literal supplies the surrounding quotes.
            return TreeNT((int)EEssentialPegParser.CharLiteral, () => {return  (And(() => {return OneOf("\\") && OneOf("nrbt");})) || Any(); });
        }
        public  bool BoolLiteral() 
        {
            return TreeNT((int)EEssentialPegParser.BoolLiteral, () => {return  Char('t', 'r', 'u', 'e') || Char('f', 'a', 'l', 's', 'e'); });
        }
        public  bool Integer() 
        {
            // An optional sign followed by at least one digit.
            return TreeNT((int)EEssentialPegParser.Integer, () => {return And( () => { return Option(() => { return Char('+') || Char('-'); }) && PlusRepeat(() => { return In('0', '9'); });}); });
        }
        public  bool DecimalLiteral() 
        {
            // Digits are required on both sides of the dot, so "1." and ".5" do not match here.
            return TreeNT((int)EEssentialPegParser.DecimalLiteral, () => { return And(() => { return Option(() => { return Char('+') || Char('-'); }) && PlusRepeat(() => { return In('0', '9'); }) && Char('.') && PlusRepeat(() => { return In('0', '9'); });}); });
        }

        public  bool FullQualifiedName() 
        {
            // A dot must be followed by a Name, or the parse is Fatal. For example, "A.B.C" reads
            // as three Names.
            return TreeNT((int)EEssentialPegParser.FullQualifiedName, () => { return And(() => {return Name() && OptRepeat(() => {return And(() => {return Char('.') && (Name() || Fatal("<<Name>> expected"));});});});}); 
        }
        public  bool PrimitiveType() 
        {
            return TreeNT((int)EEssentialPegParser.PrimitiveType, () => { return OneOfLiterals(optimizedLiterals0);});
        }
        public  bool StringLiteral() 
        {
            // There is no escape handling. The content stops at the first double quote, so a
            // string cannot contain one.
            return TreeAST((int)EEssentialPegParser.StringLiteral, () => {return  And(() => {return Char('"') && string_content() && Char('"');});});}
        public  bool string_content() 
        {
            // The two ranges cover every character from space upward except the double quote. A
            // line break or other control character ends the content, and the closing-quote check
            // then fails.
            return TreeNT((int)EEssentialPegParser.string_content, () => {return  OptRepeat(()=>{return In(' ', '!', '#', '\uFFFF');});});
        }
        public  bool S() 
        {
            // This rule never fails, because zero repetitions are allowed. It is not wrapped in a
            // tree call, so skipped text leaves no node.
            return (OptRepeat(() => { return c_comment() || l_comment() || OneOf(" \n\r\t\v"); })); 
        }
        public  bool expect_file_end() 
        {
            // Not(Any) succeeds only when no input remains. Any leftover text is reported as
            // Fatal.
            return (Not(() => { return Any(); }) || Fatal("non-valid data before end of file")); 
        }
        public  bool l_comment() 
        {
            // The comment ends with a line break or at the end of the file.
            return And(() => { return Char('/', '/') && OptRepeat(() => { return (And(() => { return Not(() => { return OneOf("\n\r"); }) && Any(); })); }) && (OneOf("\n\r") || Not(() => { return Any(); })); });
        }
        public  bool c_comment() 
        {
            return (And(() => { return Char('/', '*') && (And(() => { return OptRepeat(() => { return (And(() => { return Not(() => { return Char('*', '/'); }) && Any(); })); }) && Char('*', '/'); }) || Fatal("comment not closed before end of file")); })); 
        }
        
        public  bool Ident() 
        {
            // An identifier starts with a letter or underscore and continues with letters, digits
            // or underscores. "_x1" matches, while "1x" does not.
            return TreeNT((int)EEssentialPegParser.Ident, () => { return And(() => {return (In('A', 'Z', 'a', 'z') || OneOf("_")) && OptRepeat(() => { return In('A', 'Z', 'a', 'z', '0', '9') || OneOf("_"); });});}); 
        }
        public  bool Name() 
        {
            // Name and TypeRefName both match only Ident, but they record different rule ids, so
            // the tree can tell an instance's type name apart from its own name.
            return TreeNT((int)EEssentialPegParser.Name, () =>{ return Ident();}); 
        }
        public  bool TypeRefName() 
        {
            return TreeNT((int)EEssentialPegParser.TypeRefName, () =>{ return Ident();}); 
        }
    }
}
