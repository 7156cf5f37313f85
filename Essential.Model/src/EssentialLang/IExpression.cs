/*
 * Model element for an expression that exposes its whole source text.
 */
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public interface IExpression : IModelElement
	{
		string FullText { get; }
	}
}
