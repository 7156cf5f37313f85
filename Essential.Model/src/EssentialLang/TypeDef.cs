/*
 * Models a named type, possibly abstract, with its base type references and its property
 * definitions. Visit reaches the type, then each base reference, then each property, in list
 * order.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	[ModelElement("Name")]
	public class TypeDef : ModelElement, ITypeDef
	{
		private List<IRefType> inheritance = new List<IRefType>();
		private List<IProperty> typeDefinitions = new List<IProperty>();
        
		/// <summary>
		/// Returns the first property whose name matches exactly under ordinal comparison, or null
		/// when none does.
		/// </summary>
		public IProperty GetTypeDefition(string name)
		{
			foreach (IProperty property in this.TypeDefinitions)
			{
				if (property.Name.Equals(name))
				{
					return property;
				}
			}

			return null;
		}

		public string Name { get; set; }
		public bool Abstract { get; set; }

		public ICollection<IRefType> Inheritance
		{
			get { return inheritance; }
		}
		public ICollection<IProperty> TypeDefinitions
		{
			get { return typeDefinitions; }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			foreach (var baseType in this.inheritance)
			{
				baseType.Visit(action);
			}

			foreach (var property in this.typeDefinitions)
			{
				property.Visit(action);
			}
		}
	}
}
