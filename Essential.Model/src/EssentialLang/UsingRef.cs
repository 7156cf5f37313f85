/*
 * A namespace reference subtype with no members beyond those of NameSpaceRef.
 */
namespace Essential.Model.EssentialLang
{
	public class UsingRef : NameSpaceRef
	{
	}
}
