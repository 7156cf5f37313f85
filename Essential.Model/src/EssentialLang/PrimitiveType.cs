/*
 * Models a primitive type by its name alone; its full type name and its text are both that name
 * unchanged.
 */
using System;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	public class PrimitiveType : ModelElement, IType
	{
		public string Name { get; set; }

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
