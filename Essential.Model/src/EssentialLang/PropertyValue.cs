/*
 * Holds one property value as an expression, a list of references or a list of nested instances,
 * and renders the expression as XML text or as .ess text. The flags show which kind is present,
 * and a set expression means the value is not treated as references.
 */
using System;
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public class PropertyValue : ModelElement, IPropertyValue
	{
		private List<IValueRef> refs = new List<IValueRef>();
		private List<Instance> instances = new List<Instance>();
        
		public bool ValueIsSimpleProperty
		{
			get { return this.Expression != null; }
		}

		public bool ValueAreReferences
		{
			get { return this.Expression == null && this.Refs != null && this.Refs.Count > 0; }
		}

		public bool ValueAreInstances
		{
			get { return this.Instances != null && this.Instances.Count > 0; }
		}

		public string ValueForXml
		{
			get
			{
				if (this.Expression == null)
				{
					return string.Empty;
				}
				return ProtectForXml(this.Expression.FullText);
			}
		}

		private static string ProtectForXml(string value)
		{
			if (value == null)
			{
				return null;
			}
			// The ampersand is replaced first so that the entities added by the later replacements
			// are not escaped twice; "a<b" becomes "a&lt;b".
			return value.Replace("&", "&amp;").Replace("<", "&lt;")
				.Replace(">", "&gt;").Replace("'", "&apos;")
				.Replace("\"", "&quot;");
		}

		/// <summary>
		/// A missing expression is written as null and strings are wrapped in double quotes as they
		/// are. A boolean becomes "true" only when its text equals "true" ignoring case, and
		/// "false" otherwise. Other literals pass through unchanged.
		/// </summary>
		public string ValueForEssential
		{
			get
			{
				if (Expression == null)
				{
					return "null";
				}
				if (Expression is StringLiteral)
				{
					return string.Format("\"{0}\"", Expression.FullText);
				}
				if (Expression is BoolLiteral)
				{
					return
						string.Format("{0}",
							("true".Equals(this.Expression.FullText, StringComparison.OrdinalIgnoreCase)
								? "true"
								: "false"));
				}
				return string.Format("{0}", Expression.FullText);
			}
		}

		public string Name { get; set; }
		public IExpression Expression { get; set; }
		public ICollection<IValueRef> Refs
		{
			get { return refs; }
		}
		public ICollection<Instance> Instances
		{
			get { return instances; }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			if (this.Expression != null)
			{
				this.Expression.Visit(action);
			}

			foreach (var valueRef in this.Refs)
			{
				valueRef.Visit(action);
			}

			foreach (Instance instance in this.instances)
			{
				instance.Visit(action);
			}
		}
	}
}
