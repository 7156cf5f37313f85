/*
 * Holds the object tree for a parsed template group. An STGroup owns definitions, which are either
 * maps of key/value items or templates with parameters and content; actions and expressions nest
 * beneath those. Every node overrides Visit to call the action on itself first and then recurse
 * into its children. One Visit call on the group therefore walks the whole tree depth-first in
 * pre-order. ResolveNamespaces gives all elements of the group one shared search-space list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Essential.Core;

namespace Essential.Model.StringTemplate {
  [ModelElement("Name")]
  public class STGroup : ModelElement, IModel
  {
    private List<string> interfaces = new List<string>();
    /// <summary>
    /// Holds maps and templates together in the order they were added; GetTemplates and GetMaps
    /// filter this list by runtime type.
    /// </summary>
    private List<STDefinition> definitions = new List<STDefinition>();

    public string Name { get; set; }
    public string SuperTemplate { get; set; }

    /// <summary>
    /// Yields the templates lazily in definition order; a group with only maps yields nothing.
    /// </summary>
    public IEnumerable<STTemplate> GetTemplates() {
      foreach (var def in definitions) {
        if (def is STTemplate) {
          yield return (STTemplate)def;
        }
      }
    }

    public IEnumerable<STMap> GetMaps() {
      foreach (var def in definitions) {
        if (def is STMap) {
          yield return (STMap)def;
        }
      }
    }

    /// <summary>
    /// Every element returned by GetAll receives the same list instance, so changing one element's
    /// SearchSpace list changes it for all of them; for a group named Core the list is "", Core,
    /// and a null Name is added as null.
    /// </summary>
    public void ResolveNamespaces() {
      var searchSpace = new List<string> { "", Name };
      GetAll().ToList().ForEach(i => i.ElementInfo.SearchSpace = searchSpace);
    }

    public ICollection<string> Interfaces {
      get { return interfaces; }
    }

    public ICollection<STDefinition> Definitions {
      get { return definitions; }
    }

    #region Visitable Members

    /// <summary>
    /// Pre-order: the group is passed to the action before any definition, and definitions are
    /// visited in list order; Interfaces and SuperTemplate are not visited.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (STDefinition def in definitions) {
        def.Visit(action);
      }
    }

    #endregion
  }

  /// <summary>
  /// Base of STMap and STTemplate, which lets STGroup keep both in one Definitions list.
  /// </summary>
  [ModelElement("Name")]
  public abstract class STDefinition : ModelElement
  {
    public string Name { get; set; }
  }

  public class STMap : STDefinition
  {
    private List<STMapItem> mapItems = new List<STMapItem>();

    public ICollection<STMapItem> MapItems {
      get { return mapItems; }
    }

    /// <summary>
    /// Stored apart from MapItems and not visited, so a walk over the tree never reaches it.
    /// </summary>
    public string DefaultValue { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (STMapItem mapItem in mapItems) {
        mapItem.Visit(action);
      }
    }

    #endregion
  }

  [ModelElement("Key")]
  public class STMapItem : ModelElement
  {
    public string Key { get; set; }
    public string Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class STTemplate : STDefinition
  {
    private List<Parameter> parameters = new List<Parameter>();
    private List<ITemplateContent> content = new List<ITemplateContent>();

    public ICollection<Parameter> Parameters {
      get { return parameters; }
    }

    public ICollection<ITemplateContent> Content {
      get { return content; }
    }

    #region Visitable Members

    /// <summary>
    /// Parameters are visited before content, each in list order, so an action sees the whole
    /// signature before the body.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      foreach (Parameter parameter in parameters) {
        parameter.Visit(action);
      }
      foreach (ITemplateContent itemContent in content) {
        itemContent.Visit(action);
      }
    }

    #endregion
  }

  [ModelElement("Name")]
  public class Parameter : ModelElement
  {
    public string Name { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  /// <summary>
  /// Plain text between actions; Visit only reports this node.
  /// </summary>
  public class TemplateChunk : ModelElement , ITemplateContent
  {
    public string Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class STActionResolve : ModelElement, ISTAction
  {
    private List<STModifier> modifiers = new List<STModifier>();

    public ISTExpression Expression { get; set; }

    public ICollection<STModifier> Modifiers {
      get { return modifiers; }
    }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      // Expression is optional; a null one is skipped and the walk moves on to the modifiers.
      if (Expression != null) {
        Expression.Visit(action);
      }
      foreach (STModifier modifier in modifiers) {
        modifier.Visit(action);
      }
    }

    #endregion
  }

  public class STActionApplyTemplate : ModelElement, ISTAction
  {
    private List<ParamValue> parameterValues = new List<ParamValue>();
    private List<STModifier> modifiers = new List<STModifier>();

    public ISTExpression Property { get; set; }

    public ISTExpression Template { get; set; }

    public ICollection<ParamValue> ParameterValues {
      get { return parameterValues; }
    }

    public ICollection<STModifier> Modifiers {
      get { return modifiers; }
    }

    #region Visitable Members

    /// <summary>
    /// Order is Property, Template, parameter values, then modifiers; a null Property or Template
    /// is skipped.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Property != null) {
        Property.Visit(action);
      }
      if (Template != null) {
        Template.Visit(action);
      }
      foreach (ParamValue paramValue in parameterValues) {
        paramValue.Visit(action);
      }
      foreach (STModifier modifier in modifiers) {
        modifier.Visit(action);
      }
    }

    #endregion
  }

  public class STIfAction : ModelElement, ISTAction
  {
    public ISTExpression Condition { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      // Condition is not null-checked, so it must be set before Visit is called or a
      // NullReferenceException is thrown.
      Condition.Visit(action);
    }

    #endregion
  }

  public class STElseAction : ModelElement, ISTAction
  {
    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class STElseIfAction : ModelElement, ISTAction
  {
    public ISTExpression Condition { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      // As in STIfAction, Condition must be non-null when Visit runs.
      Condition.Visit(action);
    }

    #endregion
  }

  public class STEndIfAction : ModelElement, ISTAction
  {
    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class ParamValue : ModelElement
  {
    public string ParameterName { get; set; }

    public ISTExpression ExpressionValue { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      // ExpressionValue must be set before Visit; there is no null guard.
      ExpressionValue.Visit(action);
    }

    #endregion
  }

  public class BinaryOperator : ModelElement, ISTExpression
  {
    public string Operator { get; set; }
    public ISTExpression Left { get; set; }
    public ISTExpression Right { get; set; }

    #region Visitable Members

    /// <summary>
    /// Left is visited before Right, so for a.b the action sees the operator node, then a, then b;
    /// a missing side is skipped.
    /// </summary>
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

  public class UnaryOperator : ModelElement, ISTExpression
  {
    public string Operator { get; set; }
    public ISTExpression Expression { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Expression != null) {
        Expression.Visit(action);
      }
    }

    #endregion
  }

  public class DotExpression : BinaryOperator
  {
    /// <summary>
    /// Only fixes Operator to "."; traversal and children come from BinaryOperator.
    /// </summary>
    public DotExpression()
    {
      Operator = ".";
    }
  }

  public class DotEvalExpression : ModelElement, ISTExpression
  {
    public ISTExpression Object { get; set; }
    public ISTExpression Expression { get; set; }

    #region Visitable Members

    /// <summary>
    /// Object is walked before Expression, matching their left-to-right order.
    /// </summary>
    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Object != null) {
        Object.Visit(action);
      }
      if (Expression != null) {
        Expression.Visit(action);
      }
    }

    #endregion
  }

  public class EvalExpression : ModelElement, ISTExpression
  {
    public ISTExpression Expression { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      if (Expression != null) {
        Expression.Visit(action);
      }
    }

    #endregion
  }

  public class AssignExpression : ModelElement, ISTExpression
  {
    public string Param { get; set; }
    public ISTExpression Expression { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
      // Expression must be non-null when Visit runs.
      Expression.Visit(action);
    }

    #endregion
  }

  public class TermExpression : ModelElement, ISTExpression
  {
    /// <summary>
    /// Value keeps the raw text; nothing here parses or checks it.
    /// </summary>
    public string Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class NumberExpression : ModelElement, ISTExpression
  {
    /// <summary>
    /// The number is kept as text, so no range or format check happens in this class.
    /// </summary>
    public string Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class StringLiteralExpression : ModelElement, ISTExpression
  {
    public string Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  public class BooleanTermExpression : ModelElement, ISTExpression
  {
    public bool Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

  /// <summary>
  /// Key/value pair held by actions; it has no children, so Visit calls the action once.
  /// </summary>
  public class STModifier : ModelElement
  {
    public string Key { get; set; }

    public string Value { get; set; }

    #region Visitable Members

    public override void Visit(Action<IModelElement> action)
    {
      action(this);
    }

    #endregion
  }

}
