/*
 * Extends a type definition with a namespace, a full name and a list of partial definitions. Visit
 * reaches the type itself, then its base references, then its own properties, then each partial
 * definition.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	public class CompositeTypeDef : TypeDef, ICompositeType
	{
		private List<ITypeDef> partialDefinitions = new List<ITypeDef>();

		public string Namespace { get; set; }
		public string FullQualifiedName { get; set; }

		public ICollection<ITypeDef> PartialDefinitions
		{
			get { return this.partialDefinitions; }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			foreach (var baseType in Inheritance)
			{
				baseType.Visit(action);
			}

			foreach (var property in TypeDefinitions)
			{
				property.Visit(action);
			}

			foreach (var partialDefinition in this.partialDefinitions)
			{
				partialDefinition.Visit(action);
			}
		}

		/// <summary>
		/// Searches only the properties of the partial definitions, in list order, and returns the
		/// first exact name match or null; the type's own TypeDefinitions are not searched.
		/// </summary>
		public IProperty GetDirectProperty(string property)
		{
			foreach (var typeDef in PartialDefinitions)
			{
				foreach (var current in typeDef.TypeDefinitions)
				{
					if (current.Name == property)
					{
						return current;
					}
				}
			}

			return null;
		}
	}
}
