/*
 * Models the named opposite end of a property, with an optional cardinality that Visit reaches
 * only when it is set.
 */
using System;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	[ModelElement("Name")]
	public class OppositeProperty : ModelElement, IOppositeProperty
	{
		public string Name { get; set; }
		public ICardinality Cardinality { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			if (Cardinality != null)
			{
				this.Cardinality.Visit(action);
			}
		}
	}
}
