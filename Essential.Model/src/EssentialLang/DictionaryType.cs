/*
 * Models a dictionary type built from a key type and a value type, and both must be set before
 * Visit or FullTypeName is used.
 */
using System;
using System.Globalization;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	public class DictionaryType : ModelElement, IType
	{
		public IType KeyType { get; set; }
		public IType ValueType { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			KeyType.Visit(action);
			ValueType.Visit(action);
		}

		public string FullTypeName
		{
			// A key "string" and a value "int" give "Dictionary<string, int>".
			get { return string.Format(CultureInfo.InvariantCulture, "Dictionary<{0}, {1}>", KeyType.FullTypeName, ValueType.FullTypeName); }
		}

		public override string ToString()
		{
			return FullTypeName;
		}
	}
}
