/*
 * Contract for a named property value held as an expression, as references or as nested instances.
 */
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public interface IPropertyValue : IModelElement
	{
		string Name { get; set; }
		IExpression Expression { get; set; }
		ICollection<IValueRef> Refs { get; }
		ICollection<Instance> Instances { get; }
	}
}
