/*
 * Base for references to a namespace by name; visiting one reaches only the reference itself.
 */
using System;
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public abstract class NameSpaceRef : ModelElement
	{
		public string Namespace { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}
}
