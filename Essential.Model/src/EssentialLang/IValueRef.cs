/*
 * Contract for a model element that holds a reference as a string.
 */
using Essential.Core;

namespace Essential.Model.EssentialLang
{
	public interface IValueRef : IModelElement
	{
		string Ref { get; set; }
	}
    
}
