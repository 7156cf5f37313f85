/*
 * Holds a named enumeration as a model element; Visit passes the enum itself to the action before
 * passing the action on to each item.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	/// <summary>
	/// Enumeration definition; visiting walks its items in insertion order.
	/// </summary>
	[ModelElement("Name")]
	public class EnumDef : ModelElement, IEnumDef
	{
		private List<IEnumItem> items = new List<IEnumItem>();
		public string Name { get; set; }

		public ICollection<IEnumItem> Items
		{
			// Returns the backing list itself, so items added through Items are the ones Visit
			// walks.
			get { return this.items; }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			foreach (var item in Items)
			{
				item.Visit(action);
			}
		}
	}
}
