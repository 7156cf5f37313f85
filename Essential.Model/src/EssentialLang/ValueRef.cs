/*
 * Implements a value reference as a plain string, and visiting it reaches only the reference
 * itself.
 */
using System;
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public class ValueRef : ModelElement , IValueRef
	{
		public string Ref { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}
}
