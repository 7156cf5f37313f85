/*
 * Defines the in-memory tree of a parsed transformation file. The root holds using declarations
 * and namespaces; namespaces hold transformations, model-to-model transformations and maps, and
 * these hold statements and expressions. Every node's Visit calls the action on the node itself
 * before its non-null children, in a fixed order, so one lambda given to the root reaches the
 * whole tree in pre-order. ResolveNamespaces relies on that walk to stamp each node's
 * ElementInfo.SearchSpace, so it has to run once the tree is fully built. Expressions turn
 * themselves back into text through FullText, and other members, such as Namespace.Name and the
 * Map indexer, use that text as names and keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Essential.Core;

namespace Essential.Model.Trx {
  /// <summary>
  /// Root of a .trx file. It is unnamed, so namespaces inside it are named from the top. Visit
  /// walks the file, then using declarations, then namespaces.
  /// </summary>
  public class TransformationFile : ModelElement, IModel
  {
    /// <summary>
    /// Source order is kept here, and ResolveNamespaces adds the used namespaces to the search
    /// space in this same order.
    /// </summary>
    private List<UsingDecl> usingDeclarations = new List<UsingDecl>();
    private List<Namespace> namespaces = new List<Namespace>();

    /// <summary>
    /// Returns the live list rather than a copy, so anything added through it is seen by Visit and
    /// by ResolveNamespaces.
    /// </summary>
    public ICollection<UsingDecl> UsingDeclarations {
      get { return usingDeclarations; }
    }

    public ICollection<Namespace> Namespaces {
      get { return namespaces; }
    }

    /// <summary>
    /// The file and its using declarations search "" and each used namespace once. Each namespace
    /// and everything inside it gets its own copy of that list plus its own name.
    /// </summary>
    public void ResolveNamespaces() {
      // The empty name comes first so that the top level is searched before any used namespace.
      // For example, "using A; using B; using A;" gives the list "", "A", "B".
      var searchSpace = new List<string> { "" };
      foreach (UsingDecl usingDecl in usingDeclarations) {
        // Ref is read without a null check, so every using declaration needs its Ref set before
        // this runs.
        AddOnce(searchSpace, usingDecl.Ref.FullText);
      }
      // The root keeps the same list object that the using declarations receive, not a copy of it.
      ElementInfo.SearchSpace = searchSpace;
      foreach (UsingDecl usingDecl in usingDeclarations) {
        // Every node under every using declaration shares this one list instance, so a later
        // change to it shows up in all of them.
        usingDecl.Visit(i => i.ElementInfo.SearchSpace = searchSpace);
      }
      foreach (Namespace nameSpace in namespaces) {
        // Each namespace gets a fresh copy, so its name does not leak into its sibling namespaces
        // or into the root's list.
        var nestedSearchSpace = new List<string>(searchSpace);
        // With "using A" and namespace N, the list becomes "", "A", "N". If N is already used,
        // AddOnce keeps only one entry for it.
        AddOnce(nestedSearchSpace, nameSpace.Name);
        // Visit reaches every transformation, statement and expression inside the namespace, and
        // each of them gets this same list instance.
        nameSpace.Visit(i => i.ElementInfo.SearchSpace = nestedSearchSpace);
      }
    }

    /// <summary>
    /// The membership test is a linear scan with ordinal string equality, which is cheap for the
    /// few names a file holds.
    /// </summary>
    private static void AddOnce(List<string> searchSpace, string name) {
      if (!searchSpace.Contains(name)) {
        searchSpace.Add(name);
      }
    }

    #region Visitable Members

    /// <summary>
    /// Pre-order walk: the file first, then all using declarations, then all namespaces, each in
    /// list order.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (UsingDecl usingDecl in usingDeclarations) {
        usingDecl.Visit(action);
      }
      foreach (Namespace nameSpace in namespaces) {
        nameSpace.Visit(action);
      }
    }

    #endregion
  }

  public class UsingDecl : ModelElement
  {
    public Expression Ref { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Ref != null) {
        Ref.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// The name is read from the dotted name expression, so a namespace A.B is named "A.B".
  /// Transformations, model-to-model transformations and maps share one list in source order.
  /// </summary>
  [ModelElement("Name")]
  public class Namespace : ModelElement
  {
    /// <summary>
    /// One list holds all three kinds of definition, so their source order is kept across kinds.
    /// </summary>
    private List<ITransformationDef> transformations = new List<ITransformationDef>();

    public Expression NameExpression { get; set; }

    /// <summary>
    /// The name is recomputed from the expression on every read, and it is null when no name
    /// expression is set.
    /// </summary>
    public string Name {
      get { return NameExpression == null ? null : NameExpression.FullText; }
    }

    public ICollection<ITransformationDef> Transformations {
      get { return transformations; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (NameExpression != null) {
        NameExpression.Visit(action);
      }
      foreach (ITransformationDef transformation in transformations) {
        transformation.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// A map takes no parameters; FormalParams stays empty and exists for ITransformationDef.
  /// </summary>
  [ModelElement("Name")]
  public class Map : ModelElement, ITransformationDef
  {
    private List<MapItem> mapItems = new List<MapItem>();
    private List<FormalParam> formalParams = new List<FormalParam>();

    public string Name { get; set; }

    public ICollection<MapItem> MapItems {
      get { return mapItems; }
    }

    /// <summary>
    /// Optional; when it is null, the indexer returns null for a key that is not in the map.
    /// </summary>
    public Expression DefaultValue { get; set; }

    public ICollection<FormalParam> FormalParams {
      get { return formalParams; }
    }

    /// <summary>
    /// The first item whose key text equals the key gives its value text; an unknown key gives the
    /// default's text, or null when there is no default.
    /// </summary>
    [DesignOnlyMember]
    public string this[string key] {
      // Keys are compared ordinally, so case matters. With items a→1 and a→2, this["a"] gives "1",
      // and this["A"] falls through to the default. Every item checked before a match needs its
      // Key set.
      get {
        foreach (MapItem mapItem in mapItems) {
          if (string.Equals(mapItem.Key.FullText, key, StringComparison.Ordinal)) {
            return mapItem.Value.FullText;
          }
        }
        return DefaultValue == null ? null : DefaultValue.FullText;
      }
    }

    #region Visitable Members

    /// <summary>
    /// Name is a plain string and is not visited; only the items and then the default value are.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (MapItem mapItem in mapItems) {
        mapItem.Visit(action);
      }
      if (DefaultValue != null) {
        DefaultValue.Visit(action);
      }
    }

    #endregion
  }

  public class MapItem : ModelElement
  {
    /// <summary>
    /// Its FullText is the text the indexer compares with the requested key.
    /// </summary>
    public Expression Key { get; set; }
    public Expression Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Key != null) {
        Key.Visit(action);
      }
      if (Value != null) {
        Value.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Parameters are visited before statements, so scope searches meet them first.
  /// </summary>
  [ModelElement("Name")]
  public class Transformation : ModelElement, ITransformationDef
  {
    private List<FormalParam> formalParams = new List<FormalParam>();
    private List<Statement> statements = new List<Statement>();

    public string Name { get; set; }

    public ICollection<FormalParam> FormalParams {
      get { return formalParams; }
    }

    public ICollection<Statement> Statements {
      get { return statements; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (FormalParam formalParam in formalParams) {
        formalParam.Visit(action);
      }
      foreach (Statement statement in statements) {
        statement.Visit(action);
      }
    }

    #endregion
  }

  public class FormalParam : ModelElement
  {
    /// <summary>
    /// Only Type is visited; the parameter's Name is a plain string, not a node.
    /// </summary>
    public TypeExpression Type { get; set; }
    public string Name { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Type != null) {
        Type.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Ref is the dotted "Group.Template" name; Parameters are bound to the template by position.
  /// </summary>
  public class TemplateCallRef : ModelElement
  {
    /// <summary>
    /// Kept in call order, since parameters are bound to the template by position.
    /// </summary>
    private List<Expression> parameters = new List<Expression>();

    public Expression Ref { get; set; }

    public ICollection<Expression> Parameters {
      get { return parameters; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Ref != null) {
        Ref.Visit(action);
      }
      foreach (Expression parameter in parameters) {
        parameter.Visit(action);
      }
    }

    #endregion
  }

  public class EvaluatorModifier : ModelElement
  {
    /// <summary>
    /// The modifier's name, written before "=" when TemplateExpression rebuilds its text.
    /// </summary>
    public string Modifier { get; set; }
    /// <summary>
    /// TemplateExpression.FullText reads this without a null check, so it must be set before that
    /// text is asked for.
    /// </summary>
    public Expression Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Value != null) {
        Value.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Abstract base of the statements in a transformation body. M2MStatement also derives from it,
  /// so model-to-model statements are Statements too.
  /// </summary>
  public abstract class Statement : ModelElement
  {
  }

  public class DeclarationStatement : Statement
  {
    public TypeExpression Type { get; set; }
    /// <summary>
    /// Plain string, so the declared name is not reached by Visit; only Type and InitExpression
    /// are.
    /// </summary>
    public string Name { get; set; }
    public Expression InitExpression { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Type != null) {
        Type.Visit(action);
      }
      if (InitExpression != null) {
        InitExpression.Visit(action);
      }
    }

    #endregion
  }

  public class TransformationCallStatement : Statement
  {
    private List<Expression> parameters = new List<Expression>();

    /// <summary>
    /// The called transformation is held by name as a string and is not a visited node.
    /// </summary>
    public string TrxName { get; set; }

    public ICollection<Expression> Parameters {
      // TransformationCallExpression.FullText joins these with ", " in list order.
      get { return parameters; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (Expression parameter in parameters) {
        parameter.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Variable is the name of the variable to write, not an expression.
  /// </summary>
  public class SerializeModelStatement : Statement
  {
    public string Variable { get; set; }
    public Expression File { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (File != null) {
        File.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Append is set for "&gt;&gt;" and GenOnlyOnce for "|&gt;"; neither means overwrite.
  /// </summary>
  public class ApplyTemplateStatement : Statement
  {
    public TemplateCallRef TemplateCall { get; set; }
    public bool Append { get; set; }
    public bool GenOnlyOnce { get; set; }
    public Expression File { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (TemplateCall != null) {
        TemplateCall.Visit(action);
      }
      if (File != null) {
        File.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// The loop is visited before its body, so the iterator is in scope for the body statements.
  /// </summary>
  public class ForeachStatement : Statement
  {
    private List<Statement> statements = new List<Statement>();

    /// <summary>
    /// Visit order is the type, then the collection expression, then the body statements.
    /// </summary>
    public TypeExpression Type { get; set; }
    /// <summary>
    /// Plain string and not visited, so the iterator name is found only through this property.
    /// </summary>
    public string Iterator { get; set; }
    public Expression CollectionExpression { get; set; }

    public ICollection<Statement> Statements {
      get { return statements; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Type != null) {
        Type.Visit(action);
      }
      if (CollectionExpression != null) {
        CollectionExpression.Visit(action);
      }
      foreach (Statement statement in statements) {
        statement.Visit(action);
      }
    }

    #endregion
  }

  public class IfStatement : Statement
  {
    private List<Statement> thenStatements = new List<Statement>();
    private List<Statement> elseStatements = new List<Statement>();

    public Expression Condition { get; set; }

    public ICollection<Statement> ThenStatements {
      get { return thenStatements; }
    }

    public ICollection<Statement> ElseStatements {
      get { return elseStatements; }
    }

    #region Visitable Members

    /// <summary>
    /// The condition first, then every then-statement, then every else-statement.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Condition != null) {
        Condition.Visit(action);
      }
      foreach (Statement statement in thenStatements) {
        statement.Visit(action);
      }
      foreach (Statement statement in elseStatements) {
        statement.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// The main rule is the one whose target type is ReturnType.
  /// </summary>
  [ModelElement("Name")]
  public class M2MTransformation : ModelElement, ITransformationDef
  {
    private List<FormalParam> formalParams = new List<FormalParam>();
    private List<M2MRule> rules = new List<M2MRule>();

    /// <summary>
    /// Visited before the parameters and rules, so a walk meets the return type first.
    /// </summary>
    public TypeExpression ReturnType { get; set; }
    public string Name { get; set; }

    public ICollection<FormalParam> FormalParams {
      get { return formalParams; }
    }

    public ICollection<M2MRule> Rules {
      get { return rules; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (ReturnType != null) {
        ReturnType.Visit(action);
      }
      foreach (FormalParam formalParam in formalParams) {
        formalParam.Visit(action);
      }
      foreach (M2MRule rule in rules) {
        rule.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// The label in Name is optional, so a rule is not a named element.
  /// </summary>
  public class M2MRule : ModelElement
  {
    private List<FormalParam> inputParams = new List<FormalParam>();
    private List<M2MStatement> statements = new List<M2MStatement>();

    public string Name { get; set; }
    /// <summary>
    /// Visited first, ahead of the input parameters, the where clause and the statements.
    /// </summary>
    public FormalParam Target { get; set; }

    public ICollection<FormalParam> InputParams {
      get { return inputParams; }
    }

    /// <summary>
    /// Optional; when it is null, Visit skips it.
    /// </summary>
    public Expression WhereClause { get; set; }

    public ICollection<M2MStatement> Statements {
      get { return statements; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Target != null) {
        Target.Visit(action);
      }
      foreach (FormalParam inputParam in inputParams) {
        inputParam.Visit(action);
      }
      if (WhereClause != null) {
        WhereClause.Visit(action);
      }
      foreach (M2MStatement statement in statements) {
        statement.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Base of the statements allowed inside a rule body; being a Statement, it can also sit wherever
  /// Statements are expected.
  /// </summary>
  public abstract class M2MStatement : Statement
  {
  }

  /// <summary>
  /// Declares one or more variables of the same type; the names are plain strings.
  /// </summary>
  public class M2MDeclarationStatement : M2MStatement
  {
    private List<string> variables = new List<string>();

    /// <summary>
    /// Visit reaches only this type; the declared names are strings and are not visited.
    /// </summary>
    public TypeExpression Type { get; set; }

    public ICollection<string> Variables {
      get { return variables; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Type != null) {
        Type.Visit(action);
      }
    }

    #endregion
  }

  public class ValueTransferStatement : M2MStatement
  {
    /// <summary>
    /// An expression, so a dotted target path is visited like any other expression.
    /// </summary>
    public Expression Target { get; set; }
    public Expression Expression { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Target != null) {
        Target.Visit(action);
      }
      if (Expression != null) {
        Expression.Visit(action);
      }
    }

    #endregion
  }

  public class M2MReturnStatement : M2MStatement
  {
    private List<Expression> expressionList = new List<Expression>();

    /// <summary>
    /// Kept in source order and visited in that order.
    /// </summary>
    public ICollection<Expression> ExpressionList {
      get { return expressionList; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (Expression expression in expressionList) {
        expression.Visit(action);
      }
    }

    #endregion
  }

  public class M2MIfStatement : M2MStatement
  {
    private List<M2MStatement> thenStatements = new List<M2MStatement>();
    private List<M2MStatement> elseStatements = new List<M2MStatement>();

    public Expression Condition { get; set; }

    public ICollection<M2MStatement> ThenStatements {
      get { return thenStatements; }
    }

    public ICollection<M2MStatement> ElseStatements {
      get { return elseStatements; }
    }

    #region Visitable Members

    /// <summary>
    /// The condition first, then the then-branch, then the else-branch, as in IfStatement.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Condition != null) {
        Condition.Visit(action);
      }
      foreach (M2MStatement statement in thenStatements) {
        statement.Visit(action);
      }
      foreach (M2MStatement statement in elseStatements) {
        statement.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// FullText is the expression's source-like text. Type caches the resolved type name and is
  /// null until a checker or executor sets it.
  /// </summary>
  public abstract class Expression : ModelElement
  {
    /// <summary>
    /// Each concrete expression builds this text from its own parts; it is recomputed on every
    /// read.
    /// </summary>
    public abstract string FullText { get; }

    /// <summary>
    /// A plain string that any code may overwrite; it is not part of FullText or of Visit.
    /// </summary>
    public string Type { get; set; }
  }

  public abstract class TypeExpression : Expression
  {
  }

  public class SimpleTypeRefExpression : TypeExpression
  {
    public string TypeName { get; set; }

    /// <summary>
    /// The type name alone, with no extra formatting.
    /// </summary>
    public override string FullText {
      get { return TypeName; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class TerminalExpression : Expression
  {
    public string Value { get; set; }

    public override string FullText {
      get { return Value; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  /// <summary>
  /// Dotted names nest to the right: a.b.c is Left a with Right b.c, and FullText gives back
  /// "a.b.c".
  /// </summary>
  public class DotIdExpression : Expression
  {
    public Expression Left { get; set; }
    public Expression Right { get; set; }

    public override string FullText {
      // Requires both sides to be set. For a.b.c this is "a" + "." + "b.c", where the right side
      // gives "b.c" in the same way.
      get { return Left.FullText + "." + Right.FullText; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Left != null) {
        Left.Visit(action);
      }
      if (Right != null) {
        Right.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Also used for and, or and not; Right is null when Operator is "!".
  /// </summary>
  public class RelationalExpression : Expression
  {
    public string Operator { get; set; }
    public Expression Left { get; set; }
    public Expression Right { get; set; }

    public override string FullText {
      get {
        if (Right == null) {
          // Unary form with no space: operator "!" and operand x give "!x".
          return Operator + Left.FullText;
        }
        // Binary form with spaces around the operator: a, "==" and b give "a == b".
        return Left.FullText + " " + Operator + " " + Right.FullText;
      }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Left != null) {
        Left.Visit(action);
      }
      if (Right != null) {
        Right.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Value is the raw text between the quotes; escapes are left for the executors to undo.
  /// </summary>
  public class StringLiteral : Expression
  {
    public string Value { get; set; }

    public override string FullText {
      get { return Value; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class NumericLiteral : Expression
  {
    public string Value { get; set; }

    public decimal DecimalValue {
      // Parsed again on every read with the invariant culture, so "1.5" means one and a half
      // whatever the machine's locale. decimal.Parse throws when Value is not a number.
      get { return decimal.Parse(Value, CultureInfo.InvariantCulture); }
    }

    public override string FullText {
      get { return Value; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class BoolLiteral : Expression
  {
    public bool Value { get; set; }

    public override string FullText {
      // Always lower case, in the same form as the literal is written.
      get { return Value ? "true" : "false"; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class NullLiteral : Expression
  {
    public override string FullText {
      // A constant; a NullLiteral has no parts to visit.
      get { return "null"; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  /// <summary>
  /// Text parts are StringLiterals and embedded parts are TemplateExpressions, interleaved in
  /// source order.
  /// </summary>
  public class TemplatedStringExpresion : Expression
  {
    private List<Expression> chunks = new List<Expression>();

    public ICollection<Expression> Chunks {
      get { return chunks; }
    }

    public override string FullText {
      // The chunks are joined with no separator and wrapped in quotes. A text chunk "Hi " followed
      // by a template expression over name gives "\"Hi $name$\"".
      get { return "\"" + string.Concat(chunks.Select(c => c.FullText)) + "\""; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (Expression chunk in chunks) {
        chunk.Visit(action);
      }
    }

    #endregion
  }

  public class TemplateExpression : Expression
  {
    private List<EvaluatorModifier> modifiers = new List<EvaluatorModifier>();

    public Expression Expression { get; set; }

    public ICollection<EvaluatorModifier> Modifiers {
      get { return modifiers; }
    }

    public override string FullText {
      get {
        // An expression a.b with one modifier m whose value is v gives "$a.b;m=\"v\"$". Expression
        // and every modifier's Value must be set.
        return "$" + Expression.FullText
          + string.Concat(modifiers.Select(m => ";" + m.Modifier + "=\"" + m.Value.FullText + "\"")) + "$";
      }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Expression != null) {
        Expression.Visit(action);
      }
      foreach (EvaluatorModifier modifier in modifiers) {
        modifier.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// A transformation call used as a value, as in an initialiser.
  /// </summary>
  public class TransformationCallExpression : Expression
  {
    public TransformationCallStatement Statement { get; set; }

    public override string FullText {
      // A call to f with parameters a and b gives "f(a, b)". Statement must be set.
      get { return Statement.TrxName + "(" + string.Join(", ", Statement.Parameters.Select(p => p.FullText)) + ")"; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Statement != null) {
        Statement.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Either Expression is set (a single source) or ExpressionList holds the items.
  /// </summary>
  public class ListBuilderExpression : Expression
  {
    private List<Expression> expressionList = new List<Expression>();

    public Expression Expression { get; set; }

    public ICollection<Expression> ExpressionList {
      get { return expressionList; }
    }

    public override string FullText {
      get {
        // When Expression is set, it wins and the list is ignored in the text; Visit, however,
        // still walks both.
        if (Expression != null) {
          return "[" + Expression.FullText + "]";
        }
        return "[" + string.Join(", ", expressionList.Select(e => e.FullText)) + "]";
      }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Expression != null) {
        Expression.Visit(action);
      }
      foreach (Expression expression in expressionList) {
        expression.Visit(action);
      }
    }

    #endregion
  }

  public class CallExpression : Expression
  {
    private List<Expression> arguments = new List<Expression>();

    public string FunctionName { get; set; }

    public ICollection<Expression> Arguments {
      get { return arguments; }
    }

    public override string FullText {
      // FunctionName is a plain string and is not visited; only the arguments are.
      get { return FunctionName + "(" + string.Join(", ", arguments.Select(a => a.FullText)) + ")"; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (Expression argument in arguments) {
        argument.Visit(action);
      }
    }

    #endregion
  }

  public class DeriveExpression : Expression
  {
    public TypeExpression ReturnType { get; set; }
    public Expression Expression { get; set; }

    public override string FullText {
      // Built as the type, then " << ", then the source. Both parts must be set.
      get { return ReturnType.FullText + " << " + Expression.FullText; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (ReturnType != null) {
        ReturnType.Visit(action);
      }
      if (Expression != null) {
        Expression.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Kept apart from DeriveExpression, since the executors test for DeriveExpression first.
  /// </summary>
  public class ForAllDeriveExpression : Expression
  {
    public TypeExpression ReturnType { get; set; }
    public Expression Expression { get; set; }

    public override string FullText {
      // The same as DeriveExpression with "forall " added before the source, which keeps the two
      // forms apart in text.
      get { return ReturnType.FullText + " << forall " + Expression.FullText; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (ReturnType != null) {
        ReturnType.Visit(action);
      }
      if (Expression != null) {
        Expression.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Object evaluates to a map name and Key to the key looked up in it; x[i][j] nests to the left.
  /// </summary>
  public class IndexedExpression : Expression
  {
    public Expression Object { get; set; }
    public Expression Key { get; set; }

    public override string FullText {
      // For x[i][j], Object is x[i] and Key is j, which gives "x[i]" + "[" + "j" + "]".
      get { return Object.FullText + "[" + Key.FullText + "]"; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Object != null) {
        Object.Visit(action);
      }
      if (Key != null) {
        Key.Visit(action);
      }
    }

    #endregion
  }

}
