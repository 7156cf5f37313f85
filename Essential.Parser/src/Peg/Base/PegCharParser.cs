// A small replacement written for this project: it stands in for the outside PEG parser runtime the
// generated parsers (EssentialPegParser, TrxPegParser, StringTemplatePegParser) were made for, and
// offers only what those parsers and the AST builders call.
using System;
using System.IO;
using System.Linq;

namespace Peg.Base
{
	/// <summary>
	/// Start (inclusive) and end (exclusive) character offsets of a match.
	/// </summary>
	public struct PegBegEnd
	{
		public int posBeg_;
		public int posEnd_;

		public string GetAsString(string src)
		{
			return src.Substring(posBeg_, posEnd_ - posBeg_);
		}
	}

	/// <summary>
	/// A node of the parse tree: children are reached through child_ and then next_, in source order.
	/// </summary>
	public class PegNode
	{
		public PegNode parent_;
		public PegNode child_;
		public PegNode next_;
		public int id_;
		public PegBegEnd match_;

		public PegNode(PegNode parent, int id)
		{
			parent_ = parent;
			id_ = id;
		}

		public virtual string GetAsString(string src)
		{
			return match_.GetAsString(src);
		}
	}

	/// <summary>
	/// Thrown by Fatal after the error line is written; it ends the parse.
	/// </summary>
	public class PegException : Exception
	{
		public PegException()
			: base("Fatal parsing error")
		{
		}
	}

	/// <summary>
	/// A set of literals matched longest first.
	/// </summary>
	public sealed class OptimizedLiterals
	{
		internal readonly string[] literals_;

		public OptimizedLiterals(string[] literals)
		{
			literals_ = literals.OrderByDescending(s => s.Length).ToArray();
		}
	}

	/// <summary>
	/// Base of the generated parsers: matches over a string and builds the PegNode tree.
	/// Every combinator that fails leaves position and tree as they were before it ran.
	/// </summary>
	public class PegCharParser
	{
		public delegate bool Matcher();

		private struct State
		{
			internal int pos;
			internal PegNode cur;
			internal PegTree.AddPolicy policy;
		}

		private string src_;
		private int pos_;
		private TextWriter errOut_;
		internal PegTree tree;

		public PegCharParser()
			: this("", Console.Error)
		{
		}

		public PegCharParser(string src, TextWriter errOut)
		{
			src_ = src ?? "";
			pos_ = 0;
			errOut_ = errOut ?? Console.Error;
		}

		public PegNode GetRoot()
		{
			return tree.root_;
		}

		public virtual string GetRuleNameFromId(int id)
		{
			if (Enum.IsDefined(typeof(ESpecialNodes), id))
				return ((ESpecialNodes)id).ToString();
			return id.ToString();
		}

		public virtual void GetProperties(out EncodingClass encoding, out UnicodeDetection detection)
		{
			encoding = EncodingClass.ascii;
			detection = UnicodeDetection.notApplicable;
		}

		#region tree building
		private State Save()
		{
			return new State { pos = pos_, cur = tree.cur_, policy = tree.addPolicy };
		}

		/// <summary>
		/// Puts back the position and drops every node added since the state was saved: those hang
		/// off the saved node's child_ (add as child) or next_ (add as sibling).
		/// </summary>
		private void Restore(State s)
		{
			pos_ = s.pos;
			tree.cur_ = s.cur;
			tree.addPolicy = s.policy;
			if (s.cur == null)
				tree.root_ = null;
			else if (s.policy == PegTree.AddPolicy.eAddAsChild)
				s.cur.child_ = null;
			else
				s.cur.next_ = null;
		}

		private PegNode AddNode(int id)
		{
			PegNode node;
			if (tree.root_ == null)
			{
				node = new PegNode(null, id);
				tree.root_ = node;
			}
			else if (tree.addPolicy == PegTree.AddPolicy.eAddAsChild)
			{
				node = new PegNode(tree.cur_, id);
				tree.cur_.child_ = node;
			}
			else
			{
				node = new PegNode(tree.cur_.parent_, id);
				tree.cur_.next_ = node;
			}
			node.match_.posBeg_ = pos_;
			tree.cur_ = node;
			tree.addPolicy = PegTree.AddPolicy.eAddAsChild;
			return node;
		}

		private PegNode Tree(int ruleId, Matcher m)
		{
			State saved = Save();
			PegNode node = AddNode(ruleId);
			if (!m())
			{
				Restore(saved);
				return null;
			}
			node.match_.posEnd_ = pos_;
			tree.cur_ = node;
			tree.addPolicy = PegTree.AddPolicy.eAddAsSibling;
			return node;
		}

		public bool TreeNT(int ruleId, Matcher m)
		{
			return Tree(ruleId, m) != null;
		}

		/// <summary>
		/// Like TreeNT, but a node with exactly one child is replaced by that child.
		/// </summary>
		public bool TreeAST(int ruleId, Matcher m)
		{
			PegNode node = Tree(ruleId, m);
			if (node == null)
				return false;
			PegNode child = node.child_;
			PegNode parent = node.parent_;
			if (child == null || child.next_ != null || parent == null)
				return true;
			if (parent.child_ == node)
				parent.child_ = child;
			else
			{
				PegNode prev = parent.child_;
				while (prev.next_ != node)
					prev = prev.next_;
				prev.next_ = child;
			}
			child.parent_ = parent;
			child.next_ = node.next_;
			tree.cur_ = child;
			return true;
		}
		#endregion

		#region combinators
		public bool And(Matcher m)
		{
			State saved = Save();
			if (m())
				return true;
			Restore(saved);
			return false;
		}

		public bool Option(Matcher m)
		{
			And(m);
			return true;
		}

		public bool OptRepeat(Matcher m)
		{
			int before = pos_;
			while (And(m) && pos_ != before)
				before = pos_;
			return true;
		}

		public bool PlusRepeat(Matcher m)
		{
			if (!And(m))
				return false;
			return OptRepeat(m);
		}

		public bool ForRepeat(int min, int max, Matcher m)
		{
			State saved = Save();
			int count = 0;
			while (count < max && And(m))
				count++;
			if (count >= min)
				return true;
			Restore(saved);
			return false;
		}

		public bool Not(Matcher m)
		{
			State saved = Save();
			bool matched = m();
			Restore(saved);
			return !matched;
		}

		public bool Peek(Matcher m)
		{
			State saved = Save();
			bool matched = m();
			Restore(saved);
			return matched;
		}
		#endregion

		#region terminals
		public bool Any()
		{
			if (pos_ >= src_.Length)
				return false;
			pos_++;
			return true;
		}

		public bool Char(char c1)
		{
			if (pos_ < src_.Length && src_[pos_] == c1)
			{
				pos_++;
				return true;
			}
			return false;
		}

		public bool Char(params char[] chars)
		{
			return Char(new string(chars));
		}

		public bool Char(string s)
		{
			if (pos_ + s.Length > src_.Length || string.CompareOrdinal(src_, pos_, s, 0, s.Length) != 0)
				return false;
			pos_ += s.Length;
			return true;
		}

		/// <summary>
		/// Takes pairs of bounds: one char inside any of the ranges lo..hi.
		/// </summary>
		public bool In(params char[] ranges)
		{
			if (pos_ >= src_.Length)
				return false;
			char c = src_[pos_];
			for (int i = 0; i + 1 < ranges.Length; i += 2)
			{
				if (c >= ranges[i] && c <= ranges[i + 1])
				{
					pos_++;
					return true;
				}
			}
			return false;
		}

		public bool OneOf(string set)
		{
			if (pos_ < src_.Length && set.IndexOf(src_[pos_]) >= 0)
			{
				pos_++;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The longest literal found at the position wins; no word boundary is checked.
		/// </summary>
		public bool OneOfLiterals(OptimizedLiterals litAlt)
		{
			foreach (string lit in litAlt.literals_)
			{
				if (Char(lit))
					return true;
			}
			return false;
		}
		#endregion

		#region errors
		/// <summary>
		/// Writes "&lt;line,col&gt;FATAL:msg" (1-based, at the current position) and throws
		/// PegException; the bool return only lets it stand in boolean expressions.
		/// </summary>
		public bool Fatal(string msg)
		{
			int lineStart = pos_ == 0 ? 0 : src_.LastIndexOf('\n', pos_ - 1) + 1;
			int line = 1;
			for (int i = 0; i < lineStart; i++)
			{
				if (src_[i] == '\n')
					line++;
			}
			errOut_.WriteLine("<{0},{1}>FATAL:{2}", line, pos_ - lineStart + 1, msg);
			throw new PegException();
		}
		#endregion
	}
}
