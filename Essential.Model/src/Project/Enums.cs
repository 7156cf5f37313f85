/*
 * Enumerations for project property keys and for a visitor's root evaluation order.
 */
namespace Essential.Model.Project
{
	public enum EWellKnownProperties
	{
		OutputDir,
		Version
	}

	public enum ERootEvaluationOrder
	{
		PreOrder,
		PostOrder
	}
}
