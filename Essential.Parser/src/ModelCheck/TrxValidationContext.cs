/*
 * Resolves names and infers expression types while transformation models are validated. Lookups
 * that go to the resource locator take a namespace search list built from the element's ancestors.
 * Scope lookups climb the ElementInfo.ParentElement chain to the enclosing transformation or rule,
 * then scan its GetAll() sequence only up to the queried element. ResolveTypeOfExpression records
 * each inferred type in the expression's Type property. Dotted paths are resolved member by member
 * against composite types from the CompositeTypeProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Essential.Core;
using Essential.Model.Trx;
using Essential.Core.Types;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using BoolLiteral = Essential.Model.Trx.BoolLiteral;
using StringLiteral = Essential.Model.Trx.StringLiteral;
using NumericLiteral = Essential.Model.Trx.NumericLiteral;

namespace Essential.Parser.ModelCheck
{
    /// <summary>
    /// Validation context for transformation files: the base class supplies the model, error
    /// reporter and resource locator, and this class adds the source file path and the lookup
    /// helpers that model checks call.
    /// </summary>
    public class TrxValidationContext: ValidationContext
    {
        /// <summary>
        /// Set from the constructor argument; it stays writable afterwards.
        /// </summary>
        public string FilePath { get; set; }

        [CLSCompliant(false)]
        public TrxValidationContext(string filePath, IModel model, IErrorReporter errorReporter, IResourceLocator resourceLocator)
            : base(model, errorReporter, resourceLocator)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Returns namespace prefixes to try when resolving a name, innermost first. Example: an
        /// element inside namespace A, in a file with "using B", gives ["", "A", "B"]. Duplicates
        /// are kept, and a null item gives just [""].
        /// </summary>
        private static IList<string> SearchNamespacesFor(IModelElement item)
        {
            var namespaces = new List<string>();
            // The empty prefix comes first, so a name can also match without any namespace
            // qualifier.
            namespaces.Add(""); //default namespace
            //search through the parents elements of the current one to find type declarations
            while (item != null)
            {
                var ns = item as Namespace;
                var f = item as TransformationFile;
                if (ns != null)
                {
                    namespaces.Add(ns.Name);
                }
                else if (f != null)
                {
                    foreach (UsingDecl decl in f.UsingDeclarations)
                    {
                        namespaces.Add(decl.Ref.FullText);
                    }
                }
                // A missing ElementInfo ends the walk here instead of throwing, unlike the
                // LocateParent helpers further down.
                item = item.ElementInfo == null ? null : item.ElementInfo.ParentElement;
            }
            return namespaces;
        }

        /// <summary>
        /// Built on the first call, then shared by every instance of this class.
        /// </summary>
        private static IList<ITransformationDef> _predefinedTransformations;
        /// <summary>
        /// Builds the built-in transformations Clone(inDir: string, outDir: string) and
        /// Expand(inDir: string, outDir: string, config: object). Sub-transformation calls to these
        /// names then resolve without any declaration in the model.
        /// </summary>
        private static IList<ITransformationDef> GetPredefinedTransformations()
        {
            if (_predefinedTransformations == null)
            {
                _predefinedTransformations = new List<ITransformationDef>();
                //Clone transformation
                var cloneTransf = new Transformation
                                      {
                                          Name = "Clone"
                                      };
                var cloneInDirParam = new FormalParam
                                          {
                                              Name = "inDir", Type= new SimpleTypeRefExpression { TypeName="string"}
                                          };
                var cloneOutDirParam = new FormalParam
                                           {
                                               Name = "outDir", Type = new SimpleTypeRefExpression { TypeName = "string" }
                                           };
                cloneTransf.FormalParams.Add(cloneInDirParam);
                cloneTransf.FormalParams.Add(cloneOutDirParam);
                _predefinedTransformations.Add(cloneTransf);

                //Expand transformation
                var expandTransf = new Transformation
                                       {
                                           Name = "Expand"
                                       };
                var expandInDirParam = new FormalParam
                                           {
                                               Name = "inDir", Type = new SimpleTypeRefExpression { TypeName = "string" }
                                           };
                var expandOutDirParam = new FormalParam
                                            {
                                                Name = "outDir", Type = new SimpleTypeRefExpression { TypeName = "string" }
                                            };
                // Declared as object, so AreTypeCompatibleForAssignation accepts any argument type
                // for config.
                var expandConfigParam = new FormalParam
                {
                    Name = "config", Type = new SimpleTypeRefExpression { TypeName = "object" }
                };
                expandTransf.FormalParams.Add(expandInDirParam);
                expandTransf.FormalParams.Add(expandOutDirParam);
                expandTransf.FormalParams.Add(expandConfigParam);
                _predefinedTransformations.Add(expandTransf);
            }
            return _predefinedTransformations;
        }

        /// <summary>
        /// Merges three sources into a dictionary keyed by Name, in this order: the current model,
        /// the resource locator, then the built-ins. A later source replaces an earlier entry with
        /// the same name, so a user transformation named Clone is replaced by the built-in one.
        /// Returns an empty list when nothing matches.
        /// </summary>
        public IList<ITransformationDef> LocateSubTransformation(string trxName, IModelElement item)
        {
            var found = new Dictionary<string, ITransformationDef>();
            foreach(var trx in LocateTransformation(trxName, item))
            {
                found[trx.Name] = trx;
            }
            foreach(var trx in ResourceLocator.LocateModelElementByName<ITransformationDef>(trxName, SearchNamespacesFor(item)))
            {
                found[trx.Name] = trx;
            }
            // Only built-ins whose name equals trxName are added; the other two sources are
            // already filtered by their lookups.
            foreach(var trx in GetPredefinedTransformations())
            {
                if (trxName == trx.Name)
                {
                    found[trx.Name] = trx;
                }
            }
            return found.Values.ToList();
        }

        /// <summary>
        /// Scans every element under the model root of fromElement and yields at most one
        /// transformation, the first whose Name equals trxName. fromElement.ElementInfo must not be
        /// null, and a null trxName throws on Equals.
        /// </summary>
        private IEnumerable<ITransformationDef> LocateTransformation(string trxName, IModelElement fromElement)
        {
            foreach (var modelElement in GetAll<ITransformationDef>(fromElement.ElementInfo.ModelRoot))
            {
                if (trxName.Equals(modelElement.Name))
                {
                    yield return modelElement;
                    // Stops after the first match, so duplicate names in the same model yield a
                    // single result.
                    break;
                }
            }
        }

        /// <summary>
        /// Filters the flattened element sequence of the root by runtime type and casts each match.
        /// </summary>
        private IEnumerable<T> GetAll<T>(IModelElement rootModelElement) where T: IModelElement
        {
            foreach (var item in rootModelElement.GetAll())
            {
                if (item is T)
                {
                    yield return (T)item;
                }
            }
        }

        public IList<STTemplate> LocateStTemplate(string stTemplateRef)
        {
            // Only the empty prefix is searched, so the template reference is not qualified by the
            // caller's namespaces or using declarations.
            return ResourceLocator.LocateModelElementByName<STTemplate>(stTemplateRef, new[] { "" });
        }

        public IList<TypeDef> LocateTypeDef(string typeName, IModelElement currentItem)
        {
            // Type names are searched with the caller's namespace prefixes, as built by
            // SearchNamespacesFor.
            return ResourceLocator.LocateModelElementByName<TypeDef>(typeName, SearchNamespacesFor(currentItem));
        }

        public IList<NameSpace> LocateEssNamespace(string ns)
        {
            // Looks up Essential language namespaces by name, as opposed to the transformation
            // Namespace type used by LocateTrxNamespace.
            return ResourceLocator.LocateModelElement<NameSpace>(ns);
        }

        public IList<Namespace> LocateTrxNamespace(string ns)
        {
            return ResourceLocator.LocateModelElement<Namespace>(ns);
        }

        internal IList<Instance> LocateInstanceFromReference(string reference, IModelElement currentItem)
        {
            // Looks up instances with the namespace prefixes of currentItem; callers treat only a
            // single result as a match.
            return ResourceLocator.LocateModelElementByName<Instance>(reference, SearchNamespacesFor(currentItem));
        }

        /// <summary>
        /// Checks run in order: a null expected type accepts anything, even a null actual type. A
        /// null actual type is rejected, and "object" accepts anything. Otherwise the two names
        /// must be equal strings, so "int" against "long" is rejected with no widening.
        /// </summary>
        internal static bool AreTypeCompatibleForAssignation(string expectedType, string actualType)
        {
            if (expectedType == null)
            {
                return true;//no constraint on expected type.
            }
            if (actualType == null)
            {
                //can't determine actualType
                return false;
            }
            if (expectedType.Equals("object"))
            {
                return true;//if expected type is object then actual type is ignored
            }
            return expectedType.Equals(actualType);
        }

        /// <summary>
        /// Returns the cached exp.Type when it is set; otherwise dispatches on the node kind and
        /// writes the result back into exp.Type. A null result is not cached, so a later call
        /// repeats the lookup. An unknown node kind throws NotImplementedException carrying the
        /// node's type name.
        /// </summary>
        public string ResolveTypeOfExpression(Expression exp)
        {
            if (!string.IsNullOrEmpty(exp.Type))
            {
                return exp.Type;
            }
            var terminalExp = exp as TerminalExpression;
            if (terminalExp != null)
            {
                // The terminal lookup order is M2M variable, declared variable, formal parameter,
                // then foreach iterator.
                exp.Type = ResolveTypeOfTerminalExpression(terminalExp);
                return exp.Type;
            }
            var dotExp = exp as DotIdExpression;
            if (dotExp != null)
            {
                //Search for the dot expression as a whole:
                var instances = LocateInstanceFromReference(exp.FullText, exp);
                if (instances != null && instances.Count == 1)
                {
                    exp.Type = instances.First().Type.FullTypeName;
                    return exp.Type;
                }
                //Search if the expression can be an enum item
                var enumName = IsEnumItem(dotExp);
                if (enumName != null)
                {
                    exp.Type = enumName;
                    return exp.Type;
                }
                //Not found, so search the parts:
                var leftType = ResolveTypeOfExpression(dotExp.Left);
                // rTermExp stays null unless Right is terminal or dotted, and then nothing is
                // cached and null is returned.
                Expression rTermExp = null;
                var rTerm = dotExp.Right as TerminalExpression;
                var rDot = dotExp.Right as DotIdExpression;
                if (rTerm != null)
                {
                    rTermExp = rTerm;
                }
                else if (rDot != null)
                {
                    rTermExp = rDot;
                }
                // The whole right path is resolved against the left type; the result is stored on
                // the right-hand part, and the recursive call then returns that cached value. For
                // a.b.c the result lands on b.c, whose type is that of c.
                var rightType = GetTypeOfPropertyInType(leftType, dotExp.Right, exp);
                if (!string.IsNullOrEmpty(rightType) && rTermExp != null)
                {
                    rTermExp.Type = rightType;
                    return ResolveTypeOfExpression(rTermExp);
                }
                // Reached when the member path cannot be resolved; exp.Type stays unset.
                return null;
            }
            if (exp is BoolLiteral)
            {
                exp.Type = "bool";
                return exp.Type;
            }
            if (exp is StringLiteral)
            {
                {
                    exp.Type = "string";
                    return exp.Type;
                }
            }
            if (exp is NumericLiteral)
            {
                {
                    // Every numeric literal gets type "int", whatever its value.
                    exp.Type = "int";
                    return exp.Type;
                }
            }
            var typeRefExp = exp as SimpleTypeRefExpression;
            if (typeRefExp != null)
            {
                // A type reference's type is the referenced type name itself.
                exp.Type = typeRefExp.TypeName;
                return exp.Type;
            }
            throw new NotImplementedException(exp.GetType().FullName);
        }

        /// <summary>
        /// Returns the enum name text when Left names exactly one EnumDef that has a key equal to
        /// Right's full text; otherwise null. For a.b.c the key tried is "b.c".
        /// </summary>
        private string IsEnumItem(DotIdExpression dotExp)
        {
            var enums = ResourceLocator.LocateModelElementByName<EnumDef>(dotExp.Left.FullText, SearchNamespacesFor(dotExp));
            if (enums.Count == 1 && EnumContainsItem(enums[0], dotExp.Right.FullText))
            {
                return dotExp.Left.FullText;
            }
            return null;
        }

        /// <summary>
        /// Keys are compared with ordinal, case-sensitive string equality.
        /// </summary>
        private static bool EnumContainsItem(EnumDef enumDef, string value)
        {
            foreach (IEnumItem item in enumDef.Items)
            {
                if (item.Key.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks a property path one member at a time. Example: with leftType Person and path
        /// address.city, it finds the type of address in Person, say Address, then the type of city
        /// in Address. Node kinds other than terminal and dotted give null.
        /// </summary>
        private string GetTypeOfPropertyInType(string leftType, Expression propPath, IModelElement fromItem)
        {
            var term = propPath as TerminalExpression;
            if (term != null)
            {
                return GetTypeOfPropertyInType(leftType, term.FullText, fromItem);
            }
            var dotExp = propPath as DotIdExpression;
            if (dotExp != null)
            {
                var left = dotExp.Left as TerminalExpression;
                // Any null intermediate type makes each later step return null, so one unresolved
                // member nulls the whole path.
                var leftPropertyType = GetTypeOfPropertyInType(leftType, left, fromItem);
                return GetTypeOfPropertyInType(leftPropertyType, dotExp.Right, fromItem);
            }
            return null;
        }

        /// <summary>
        /// Finds the type of one member. Null or primitive owner types have no members, and the
        /// owner name must match exactly one TypeDef. Declared members are checked first. After
        /// that come the opposite-property entries the provider returns for the composite type's
        /// name, matched by the opposite's name and answered with the entry's type.
        /// </summary>
        private string GetTypeOfPropertyInType(string leftType, string candidateMember, IModelElement fromItem)
        {
            if (leftType == null || IsPrimitiveType(leftType))
            {
                return null;
            }
            var defList = ResourceLocator.LocateModelElementByName<TypeDef>(leftType, SearchNamespacesFor(fromItem));
            if (defList != null && defList.Count == 1)
            {
                // The composite type is fetched by the TypeDef's fully qualified name, so the
                // short name typed by the user is not used past this point.
                var compositeType = ResourceLocator.CompositeTypeProvider.GetType(defList.First().ElementInfo.FullQualifiedName, true);
                if (compositeType == null)
                {
                    return null;
                }
                foreach (var p in compositeType.TypeDefinitions)
                {
                    if (p.Name.Equals(candidateMember))
                    {
                        return p.Type.FullTypeName;
                    }
                }
                foreach(var op in ResourceLocator.CompositeTypeProvider.GetOppositeProperties(compositeType.Name))
                {
                    if (op.Property.Opposite.Name.Equals(candidateMember))
                    {
                        return op.Type.FullTypeName;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Seven names count as primitive; any other name, such as "object", goes on to the TypeDef
        /// lookup in the caller.
        /// </summary>
        private static bool IsPrimitiveType(string leftType)
        {
            switch (leftType)
            {
                case "bool":
                case "string":
                case "time":
                case "date":
                case "long":
                case "int":
                case "char":
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// The first match wins, so an M2M variable hides a variable, parameter or iterator of the
        /// same name. The declared type's source text is returned without further resolution.
        /// </summary>
        private static string ResolveTypeOfTerminalExpression(TerminalExpression exp)
        {
            var m2mVarDecl = LocateM2MVarInScope(exp.FullText, exp);
            if (m2mVarDecl != null)
            {
                return m2mVarDecl.Type.FullText;
            }
            var varDecl = LocateVarInScope(exp.FullText, exp);
            if (varDecl != null)
            {
                return varDecl.Type.FullText;
            }
            var fParam = LocateFormalParamInScope(exp.FullText, exp);
            if (fParam != null)
            {
                return fParam.Type.FullText;
            }
            var foreachIter = LocateIteratorInScope(exp.FullText, exp);
            if (foreachIter != null)
            {
                return foreachIter.Type.FullText;
            }
            return null;
        }

        /// <summary>
        /// Non-caching variant. A plain token is looked up as a variable, formal parameter or
        /// iterator, but not as an M2M variable. Dotted text returns its last segment, so
        /// "order.customer" yields "customer". Anything else, including a plain token found in no
        /// scope, falls through to the instance lookup.
        /// </summary>
        public string ResolveTypeOfExpression2(Expression expression)
        {
            // >>>> if lvalue is a variable
            if (IsSimpleToken(expression.FullText))
            {
                var varDecl = LocateVarInScope(expression.FullText, expression);
                if (varDecl != null)
                    return varDecl.Type.FullText;
                var fParam = LocateFormalParamInScope(expression.FullText, expression);
                if (fParam != null)
                    return fParam.Type.FullText;
                var foreachIter = LocateIteratorInScope(expression.FullText, expression);
                if (foreachIter != null)
                    return foreachIter.Type.FullText;
            }
                // >>>> if lvalue contains at least one dot
            else if (IsDottedExpression(expression.FullText))
            {
                string[] tokens = expression.FullText.Split('.');
                return tokens[tokens.Length - 1];
            }

            var instances = LocateInstanceFromReference(expression.FullText, expression);
            if (instances != null && instances.Count == 1)
            {
                return instances.First().Type.FullTypeName;
            }

            return null;
        }

        /// <summary>
        /// True when the text has no dot, space or '(': "foo" is true, while "a.b" and "f(x)" are
        /// false. An empty string counts as simple.
        /// </summary>
        private static bool IsSimpleToken(string value)
        {
            var tokens = value.Split('.');
            if (tokens.Length != 1)
            {
                return false;
            }
            return !(value.Contains(' ') || value.Contains('('));
        }

        /// <summary>
        /// True when every dot-separated segment is simple: "a.b.c" is true and "a.f(x)" is false.
        /// Empty segments, as in "a..b", pass.
        /// </summary>
        private static bool IsDottedExpression(string value)
        {
            string[] tokens = value.Split('.');
            foreach (var token in tokens)
            {
                if (!IsSimpleToken(token))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans the enclosing M2M transformation's elements in GetAll order and returns the first
        /// M2MDeclarationStatement that lists varName. Only declarations reached before fromPoint
        /// count, and outside an M2M transformation the result is null.
        /// </summary>
        private static M2MDeclarationStatement LocateM2MVarInScope(string varName, IModelElement fromPoint)
        {
            var m2mTrans = LocateParentM2MTransformation(fromPoint);
            if (m2mTrans == null)
            {
                return null;
            }
            foreach (var modelElement in m2mTrans.GetAll())
            {
                // Compared by reference; every later element in the sequence is treated as out of
                // scope for this use.
                if (modelElement == fromPoint)
                {
                    //no need to continue, because we are reached our initial point:
                    return null;
                }
                var varDecl = modelElement as M2MDeclarationStatement;
                if (varDecl != null)
                {
                    foreach (var v in varDecl.Variables)
                    {
                        if (v == varName)
                        {
                            return varDecl;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same before-the-use scan as LocateM2MVarInScope, inside the enclosing Transformation,
        /// matching DeclarationStatement.Name.
        /// </summary>
        private static DeclarationStatement LocateVarInScope(string varName, IModelElement fromPoint)
        {
            var trans = LocateParentTransformation(fromPoint);
            if (trans == null)
            {
                return null;
            }
            foreach (var modelElement in trans.GetAll())
            {
                if (modelElement == fromPoint)
                {
                    //no need to continue, because we are reached our initial point:
                    return null;
                }
                var varDecl = modelElement as DeclarationStatement;
                if (varDecl != null && varDecl.Name == varName)
                {
                    return varDecl;
                }
            }
            return null;
        }

        /// <summary>
        /// Precedence: the enclosing rule's input params, then the rule's Target, then the
        /// enclosing M2M transformation's params, then the enclosing Transformation's params. A
        /// rule input named x therefore hides a transformation parameter x.
        /// </summary>
        private static FormalParam LocateFormalParamInScope(string paramName, IModelElement fromPoint)
        {
            var rule = LocateParentRule(fromPoint);
            if (rule != null)
            {
                foreach (var param in rule.InputParams)
                {
                    if (param.Name == paramName)
                    {
                        return param;
                    }
                }
                if (rule.Target.Name == paramName)
                {
                    return rule.Target;
                }
            }
            var m2mTrans = LocateParentM2MTransformation(fromPoint);
            if (m2mTrans != null)
            {
                foreach (var param in m2mTrans.FormalParams)
                {
                    if (param.Name == paramName)
                    {
                        return param;
                    }
                }
            }
            var trans = LocateParentTransformation(fromPoint);
            if (trans == null)
            {
                return null;
            }
            foreach (var param in trans.FormalParams)
            {
                if (param.Name == paramName)
                {
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first foreach statement reached before fromPoint in GetAll order whose
        /// Iterator name equals iteratorName.
        /// </summary>
        private static ForeachStatement LocateIteratorInScope(string iteratorName, IModelElement fromPoint)
        {
            var trans = LocateParentTransformation(fromPoint);
            if (trans == null)
            {
                return null;
            }
            foreach (var modelElement in trans.GetAll())
            {
                if (modelElement == fromPoint)
                {
                    //no need to continue, because we are reached our initial point:
                    return null;
                }
                var foreach_ = modelElement as ForeachStatement;
                if (foreach_ != null && foreach_.Iterator == iteratorName)
                {
                    return foreach_;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns fromPoint itself or its nearest Transformation ancestor, or null. Every element
        /// visited must have a non-null ElementInfo.
        /// </summary>
        private static Transformation LocateParentTransformation(IModelElement fromPoint)
        {
            while (fromPoint != null)
            {
                var trans = fromPoint as Transformation;
                if (trans != null)
                {
                    return trans;
                }
                fromPoint = fromPoint.ElementInfo.ParentElement;
            }
            return null;
        }

        /// <summary>
        /// Nearest M2MTransformation ancestor, fromPoint included, with the same non-null
        /// ElementInfo requirement.
        /// </summary>
        private static M2MTransformation LocateParentM2MTransformation(IModelElement fromPoint)
        {
            while (fromPoint != null)
            {
                var trans = fromPoint as M2MTransformation;
                if (trans != null)
                {
                    return trans;
                }
                fromPoint = fromPoint.ElementInfo.ParentElement;
            }
            return null;
        }

        /// <summary>
        /// Nearest M2MRule ancestor, fromPoint included; null when the element is not inside a
        /// rule.
        /// </summary>
        private static M2MRule LocateParentRule(IModelElement fromPoint)
        {
            while (fromPoint != null)
            {
                var rule = fromPoint as M2MRule;
                if (rule != null)
                {
                    return rule;
                }
                fromPoint = fromPoint.ElementInfo.ParentElement;
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty collection, when fromPoint has no enclosing M2M
        /// transformation.
        /// </summary>
        internal static ICollection<M2MRule> GetRulesInTransformation(IModelElement fromPoint)
        {
            var m2mTrans = LocateParentM2MTransformation(fromPoint);
            if (null == m2mTrans)
            {
                return null;
            }
            return m2mTrans.Rules;
        }

        /// <summary>
        /// True only when exactly one EnumDef matches across the search prefixes; zero or several
        /// matches give false.
        /// </summary>
        internal bool IsEnumDef(string type, IModelElement fromPoint)
        {
            IList<EnumDef> enumDefs = ResourceLocator.LocateModelElementByName<EnumDef>(type, SearchNamespacesFor(fromPoint));
            if (enumDefs == null)
            {
                return false;
            }
            return enumDefs.Count == 1;
        }

        /// <summary>
        /// Looks only among the transformations of the Namespace that directly contains the
        /// enclosing M2M transformation. Returns false if that parent is not a Namespace, or if no
        /// Map there has this exact name.
        /// </summary>
        internal bool IsMapInScope(string mapName, IModelElement fromPoint)
        {
            var m2mTrans = LocateParentM2MTransformation(fromPoint);
            if (null == m2mTrans)
            {
                return false;
            }
            var parentNamespace = m2mTrans.ElementInfo.ParentElement as Namespace;
            if (parentNamespace == null || parentNamespace.Transformations == null)
            {
                return false;
            }
            foreach (var trx in parentNamespace.Transformations)
            {
                if (trx is Map && ((Map)trx).Name == mapName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
