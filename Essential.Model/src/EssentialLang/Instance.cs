/*
 * Models a named instance whose properties are PropertyValue entries built by AddProperty from
 * plain .NET values. References and nested instances are appended to an existing entry of the same
 * name when that entry already holds the same kind. Scalar values replace any entry of that name
 * with a new literal expression. The enclosing NameSpace is found by walking parent links, and it
 * supplies the qualified instance name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	[ModelElement("Name")]
	public class Instance : ModelElement, IDefinition
	{
		private List<IPropertyValue> properties = new List<IPropertyValue>();

		/// <summary>
		/// Walks ElementInfo.ParentElement upward and returns the nearest enclosing NameSpace, or
		/// null when there is no element info or no namespace ancestor.
		/// </summary>
		public NameSpace NameSpace
		{
			get
			{
				if (ElementInfo==null)
				{
					return null;
				}

				IModelElement parent = ElementInfo.ParentElement;
                
				while ( parent != null && !( parent is NameSpace ) )
				{
					parent = parent.ElementInfo.ParentElement;
				}

				return parent as NameSpace;
			}
		}


		public string FullQualifiedInstanceName
		{
			get
			{
				if (this.NameSpace != null)
				{
					// An instance named "Cart" in namespace "Shop" gives "Shop.Cart"; without a
					// namespace only the name is returned.
					return string.Format("{0}.{1}", NameSpace.Name, Name);
				}
				return Name;
			}
		}

		/// <summary>
		/// Dispatches on the runtime type of value. A null or unsupported value, such as a double,
		/// ends in NotImplementedException after any existing property of that name has been
		/// removed.
		/// </summary>
		public void AddProperty(string propertyName, object value)
		{
			if (value is IValueRef)
			{
				AddPropertyRef(propertyName, (IValueRef)value);
			}
			else if (value is Instance)
			{
				AddPropertyInstance(propertyName, (Instance)value);
			}
			else if (value is IList<IValueRef>)
			{
				AddPropertyRefs(propertyName, (IList<IValueRef>)value);
			}
			else if (value is IList<Instance>)
			{
				AddPropertyInstances(propertyName, (IList<Instance>)value);
			}
			else
			{
				// A scalar replaces the old value: the first existing entry with this name is
				// removed before the new one is added.
				RemoveProperty(propertyName);
				IExpression expression = null;
				if (value is string)
				{
					expression = new StringLiteral
						{
							Value = Convert.ToString(value)
						};
				}
				else if (value is bool)
				{
					// Convert.ToString of a bool gives "True" or "False", and
					// PropertyValue.ValueForEssential writes it back in lower case.
					expression = new BoolLiteral()
						{
							Value = Convert.ToString(value)
						};
				}
				else if (value is DateTime)
				{
					// Stored as XML date-time text in whole seconds, as the .ess date syntax has them,
					// with its zone: Z for universal time, the offset for local time.
					expression = new DateTimeLiteral();
					((DateTimeLiteral)expression).Value =
						((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
				}
				else if ( value is char )
				{
					expression = new CharLiteral
					{
							Value = Convert.ToString(value)
					};
				}
				else if (value is long || value is int || value is short || value is decimal)
				{
					// With the invariant culture, 1.5m is stored as "1.5" whatever the current
					// culture is.
					expression = new NumericLiteral()
						{
							Value = Convert.ToString(value, CultureInfo.InvariantCulture)
						};
				}
				else
				{
					throw new NotImplementedException();
				}

				Properties.Add(new PropertyValue()
					{
						Name = propertyName,
						Expression = expression
					});
			}
		}

		/// <summary>
		/// Appends to the first entry with this name only if that entry already holds references;
		/// otherwise a new entry is created and added.
		/// </summary>
		private void AddPropertyRef(string propertyName, IValueRef valueRef)
		{
			PropertyValue property = LocateExistingPropertyRef(propertyName);
			if (property == null)
			{
				property = new PropertyValue();
				property.Name = propertyName;
				Properties.Add(property);
			}
			property.Refs.Add(valueRef);
		}
        
		private void AddPropertyRefs(string propertyName, IList<IValueRef> refs)
		{
			PropertyValue property = LocateExistingPropertyRef(propertyName);
			if (property == null)
			{
				property = new PropertyValue();
				property.Name = propertyName;
				Properties.Add(property);
			}
			if (refs != null)
			{
				foreach (IValueRef valueRef in refs)
				{
					property.Refs.Add(valueRef);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as AddPropertyRef but for nested instances, and reuses an entry
		/// only when it already holds instances.
		/// </summary>
		private void AddPropertyInstance(string propertyName, Instance instance)
		{
			PropertyValue property = LocateExistingPropertyList(propertyName);
			if (property == null)
			{
				property = new PropertyValue();
				property.Name = propertyName;
				Properties.Add(property);
			}

			property.Instances.Add(instance);
		}

		private void AddPropertyInstances(string propertyName, IList<Instance> instanceList)
		{
			PropertyValue property = LocateExistingPropertyList(propertyName);
			if (property == null)
			{
				property = new PropertyValue();
				property.Name = propertyName;
				Properties.Add(property);
			}
			if (instanceList != null)
			{
				foreach (Instance instance in instanceList)
				{
					property.Instances.Add(instance);
				}
			}
		}
        
		/// <summary>
		/// Only the first entry with the name is checked, and it is returned only if it holds at
		/// least one instance, so an empty or scalar entry yields null.
		/// </summary>
		private PropertyValue LocateExistingPropertyList(string propertyName)
		{
			PropertyValue result = null;
			foreach (IPropertyValue propertyValue in Properties)
			{
				if (propertyValue.Name.Equals(propertyName))
				{
					result = (PropertyValue)propertyValue;
					break;
				}
			}

			if (result != null && result.ValueAreInstances)
			{
				return result;
			}

			return null;
		}
		private PropertyValue LocateExistingPropertyRef(string propertyName)
		{
			PropertyValue result = null;
			foreach (IPropertyValue propertyValue in Properties)
			{
				if (propertyValue.Name.Equals(propertyName))
				{
					result = (PropertyValue)propertyValue;
					break;
				}
			}

			if (result != null && result.ValueAreReferences)
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Removes only the first entry whose name matches exactly.
		/// </summary>
		private void RemoveProperty(string propertyName)

		{
			IPropertyValue target = null;
			foreach (IPropertyValue propertyValue in Properties)
			{
				if (propertyValue.Name.Equals(propertyName))
				{
					target = propertyValue;
					break;
				}
			}
			if (target != null)
			{
				Properties.Remove(target);
			}
		}

		public string Name { get; set; }
		public IType Type { get; set; }
		public ICollection<IPropertyValue> Properties
		{
			get { return this.properties; }
		}

		/// <summary>
		/// The Type is passed to the action directly rather than visited, so its nested elements
		/// are not reached; each property value is then visited in turn.
		/// </summary>
		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			action(this.Type);
			foreach (var propertyValue in Properties)
			{
				propertyValue.Visit(action);
			}
		}

		public string FullQualifiedTypeName { get; set; }
	}
}
