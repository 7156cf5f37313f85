/*
 * Contract for a named transformation definition and its formal parameters.
 */
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Model.Trx
{
	public interface ITransformationDef : IModelElement
	{
		string Name { get; set; }
		ICollection<FormalParam> FormalParams { get; }
	}
}
