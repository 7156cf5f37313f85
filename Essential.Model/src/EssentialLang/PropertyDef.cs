/*
 * Defines a property with an alias, a type, a composition flag, a cardinality and an opposite end.
 * Visit reaches the property first, then its type, cardinality and opposite, skipping any that are
 * null.
 */
using System;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	[ModelElement("Name")]
	public class PropertyDef : ModelElement, IProperty
	{
		public string Name { get; set; }
		public string Alias { get; set; }
		public IType Type { get; set; }
		public bool IsComposition { get; set; }
		public ICardinality Cardinality { get; set; }
		public IOppositeProperty Opposite { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			if (Type != null)
			{
				Type.Visit(action);
			}
			if (Cardinality != null)
			{
				Cardinality.Visit(action);
			}
			if (Opposite != null)
			{
				Opposite.Visit(action);
			}
		}
	}
}
