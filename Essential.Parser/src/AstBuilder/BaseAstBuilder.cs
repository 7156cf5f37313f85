using System.Collections.Generic;
using Essential.Core;
using Peg.Base;

namespace Essential.Parser.AstBuilder
{
	/// <summary>
	/// Shared helpers of the AST builders: spans and text of parse nodes, and collections built
	/// from a node's direct children.
	/// </summary>
	public abstract class BaseAstBuilder
	{
		private readonly List<int> lineStarts = new List<int> { 0 };

		protected BaseAstBuilder(string filename, string sourceData)
		{
			Source = sourceData ?? "";
			for (int i = 0; i < Source.Length; i++)
			{
				if (Source[i] == '\n')
					lineStarts.Add(i + 1);
			}
		}

		protected string Source { get; private set; }

		public abstract IModelElement BuildTree(PegNode node);

		/// <summary>
		/// Sets the element's span from the node's match: 1-based line and column, end exclusive.
		/// </summary>
		protected void BuildSpan(IModelElement element, PegNode node)
		{
			element.Span = new SourceSpan(MakePoint(node.match_.posBeg_), MakePoint(node.match_.posEnd_));
		}

		private SourcePoint MakePoint(int index)
		{
			int line = lineStarts.BinarySearch(index);
			if (line < 0)
				line = ~line - 1;
			return new SourcePoint(index, line + 1, index - lineStarts[line] + 1);
		}

		protected string BuildString(PegNode node)
		{
			return node == null ? null : node.GetAsString(Source);
		}

		/// <summary>
		/// First direct child with the given id, or null.
		/// </summary>
		public static PegNode LocateChildNodeOfType(PegNode parent, int id)
		{
			for (PegNode child = parent == null ? null : parent.child_; child != null; child = child.next_)
			{
				if (child.id_ == id)
					return child;
			}
			return null;
		}

		/// <summary>
		/// Builds the direct children with the given id; a null result (e.g. a comment action) is
		/// left out.
		/// </summary>
		protected void BuildChildrenCollection<T>(ICollection<T> col, PegNode parent, int id)
		{
			for (PegNode child = parent == null ? null : parent.child_; child != null; child = child.next_)
			{
				if (child.id_ == id)
					AddBuilt(col, child);
			}
		}

		protected void BuildChildrenCollection(ICollection<string> col, PegNode parent, int id)
		{
			for (PegNode child = parent == null ? null : parent.child_; child != null; child = child.next_)
			{
				if (child.id_ == id)
					col.Add(BuildString(child));
			}
		}

		protected void BuildChildrenCollection<T>(ICollection<T> col, PegNode parent)
		{
			BuildSiblingsCollection(col, parent == null ? null : parent.child_);
		}

		protected void BuildSiblingsCollection<T>(ICollection<T> col, PegNode first)
		{
			for (PegNode node = first; node != null; node = node.next_)
				AddBuilt(col, node);
		}

		protected IEnumerable<string> BuildChildrenAsString(PegNode parent)
		{
			var result = new List<string>();
			for (PegNode child = parent == null ? null : parent.child_; child != null; child = child.next_)
				result.Add(BuildString(child));
			return result;
		}

		private void AddBuilt<T>(ICollection<T> col, PegNode node)
		{
			object built = BuildTree(node);
			if (built != null)
				col.Add((T)built);
		}
	}
}
