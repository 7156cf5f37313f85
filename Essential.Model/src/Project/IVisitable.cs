/*
 * Visitor contract over project elements, with one method for each element kind and the visitor's
 * preferred root order.
 */
namespace Essential.Model.Project
{
	public interface IVisitable
	{
		void Accept(IVisitor visitor);
	}

	public interface IVisitor
	{
		ERootEvaluationOrder RootEvalOrder { get; }
		void Visit_EssentialProject(EssentialProject obj);
		void Visit_Property(Property obj);
		void Visit_Content(Content obj);
		void Visit_File(File obj);
	}
}
