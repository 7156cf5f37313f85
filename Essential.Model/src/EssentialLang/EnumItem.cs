/*
 * Models one enumeration entry, identified by its key, with a numeric order.
 */
using System;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	[ModelElement("Key")]
	public class EnumItem : ModelElement, IEnumItem
	{
		public string Key { get; set; }
		public long Order { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}
}
