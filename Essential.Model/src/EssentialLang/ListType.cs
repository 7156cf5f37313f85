/*
 * Models a list type over one element type, which must be set before Visit or FullTypeName is
 * used.
 */
using System;
using System.Globalization;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	public class ListType : ModelElement, IType
	{
		public IType ValueType { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
			ValueType.Visit(action);
		}

		public string FullTypeName
		{
			// A value type "int" gives "List<int>".
			get { return string.Format(CultureInfo.InvariantCulture, "List<{0}>", ValueType.FullTypeName); }
		}

		public override string ToString()
		{
			return FullTypeName;
		}
	}
}
