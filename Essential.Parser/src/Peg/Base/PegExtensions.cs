namespace Peg.Base
{
	/// <summary>
	/// Tree under construction: cur_ marks the node new nodes attach to, and addPolicy says whether
	/// they go in as its child or its sibling.
	/// </summary>
	internal struct PegTree
	{
		internal PegNode root_;
		internal PegNode cur_;
		internal AddPolicy addPolicy;

		internal enum AddPolicy
		{
			eAddAsChild,
			eAddAsSibling,
		}

	}


	public enum ECreatorPhase
	{
		eCreate,
		eCreationComplete,
		eCreateAndComplete,
	}

	/// <summary>
	/// Negative ids keep these special nodes apart from grammar rule ids, which are all positive.
	/// </summary>
	public enum ESpecialNodes
	{
		eFatal = -10001,
		eAnonymNTNode = -1000,
		eAnonymASTNode = -1001,
		eAnonymousNode = -100,
	};

	public enum EncodingClass
	{
		unicode,
		utf8,
		binary, // no unicode handling
		ascii // ascii and unicode (as a superset)
	}

	public enum UnicodeDetection
	{
		notApplicable, // don't modify line info in the node
		BOM,
		FirstCharIsAscii
	}
}
