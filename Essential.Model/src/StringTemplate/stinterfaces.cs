using Essential.Core;

namespace Essential.Model.StringTemplate {
  /// <summary>
  /// Marker for the items a template body holds: text chunks and actions.
  /// </summary>
  public interface ITemplateContent : IModelElement
  {
  }

  public interface ISTAction : ITemplateContent
  {
  }

  /// <summary>
  /// Marker for the expressions used inside actions; these are not template content.
  /// </summary>
  public interface ISTExpression : IModelElement
  {
  }

}
