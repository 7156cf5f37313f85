/*
 * Models a named namespace that holds definitions and an optional extends reference. Visit reaches
 * the namespace itself, then the reference, then each definition in list order.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	[ModelElement("Name")]
	public class NameSpace : ModelElement
	{
		private List<IDefinition> defs = new List<IDefinition>();

		public NameSpace()
		{ }

		public IList<Instance> GetInstances
		{
			get { return GetDefinitionOfType<Instance>(); }
		}

		/// <summary>
		/// Returns a new list of the definitions that are of type T, keeping their order; changes
		/// to that list do not affect Defs.
		/// </summary>
		public IList<T> GetDefinitionOfType<T>() where T : IDefinition
		{
			IList<T> result = new List<T>();

			foreach (IDefinition entry in Defs)
			{
				if (entry is T)
				{
					result.Add((T)entry);
				}
			}
			return result;
		}

		public string Name { get; set; }

		public ExtendsRef Extends { get; set; }

		public ICollection<IDefinition> Defs
		{
			get { return this.defs; }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			if (Extends != null)
			{
				Extends.Visit(action);
			}

			foreach (var item in Defs)
			{
				item.Visit(action);
			}
		}
	}
}
