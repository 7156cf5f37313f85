/*
 * Models a reference to a named type. FullTypeName returns Name rather than
 * CalculatedFullTypeName, and Visit reaches only the reference itself.
 */
using System;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	public class RefType : ModelElement, IRefType
	{
		public string Name { get; set; }
		public string CalculatedFullTypeName { get; set; }

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}

		public string FullTypeName
		{
			get { return this.Name; }
		}

		public override string ToString()
		{
			return FullTypeName;
		}
	}
}
