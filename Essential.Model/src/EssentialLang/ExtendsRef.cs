/*
 * A namespace reference kind, used as the type of NameSpace.Extends.
 */
namespace Essential.Model.EssentialLang
{
	public class ExtendsRef : NameSpaceRef
	{
	}
}
