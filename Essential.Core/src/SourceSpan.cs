/*
 * Represents a stretch of source text as a start and an end SourcePoint. Equality, Compare and
 * Contains all rely on SourcePoint's operators. Those compare by Index when both points have an
 * index other than -1, and otherwise by line and column.
 */
using System;

namespace Essential.Core
{
	/// <summary>
	/// Represents a span of source text
	/// </summary>
	public struct SourceSpan
	{
		public static readonly SourceSpan Invalid;
		public static readonly SourceSpan MaxValue;
		public static readonly SourceSpan MinValue;
		public static readonly SourceSpan None;
		private readonly SourcePoint end;
		private readonly SourcePoint start;

		/// <summary>
		/// No check is made that start precedes end or that either point is valid.
		/// </summary>
		public SourceSpan(SourcePoint start, SourcePoint end)
		{
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// Gets end source point
		/// </summary>
		public SourcePoint End
		{
			get { return end; }
		}

		public bool IsValid
		{
			get { return start.IsValid && end.IsValid; }
		}

		/// <summary>
		/// Gets the length of the span
		/// </summary>
		public int Length
		{
			get
			{
				// Uses character offsets only: start index 10 and end index 25 give 15. Points
				// built from line and column alone have index -1, so the two cancel and Length is
				// 0.
				return end.Index - start.Index;
			}
		}

		/// <summary>
		/// Gets start source point
		/// </summary>
		public SourcePoint Start
		{
			get { return start; }
		}

		public static bool operator ==(SourceSpan left, SourceSpan right)
		{
			return left.Start == right.Start && left.End == right.End;
		}

		public static bool operator !=(SourceSpan left, SourceSpan right)
		{
			return left.Start != right.Start || left.End != right.End;
		}

		/// <summary>
		/// Compares two spans to determine their relative location
		/// </summary>
		public static SpanOverlap Compare(SourceSpan left, SourceSpan right)
		{
			// The order of tests matters: equality first, then the disjoint cases, then nesting.
			// Touching spans count as disjoint, so [0,5] against [5,9] gives Before, while [0,5]
			// against [0,9] gives Contained.
			if (left.Start == right.Start && left.End == right.End)
			{
				return SpanOverlap.Equals;
			}

			if (left.End <= right.Start)
			{
				// left < right
				return SpanOverlap.Before;
			}

			if (right.End <= left.Start)
			{
				// left > right
				return SpanOverlap.After;
			}

			if (left.Start <= right.Start && left.End >= right.End)
			{
				return SpanOverlap.Contains;
			}

			if (right.Start <= left.Start && right.End >= left.End)
			{
				return SpanOverlap.Contained;
			}

			return SpanOverlap.Overlap;
		}

		/// <summary>
		/// Determines if this Span contains the specified location
		/// </summary>
		public bool Contains(SourcePoint point)
		{
			// Inclusive at both ends, so a point equal to start or end counts as inside.
			return this.start <= point && this.end >= point;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is SourceSpan))
			{
				return false;
			}
			var span = (SourceSpan) obj;
			return this.start == span.start && this.end == span.end;
		}

		public override int GetHashCode()
		{
			// Uses only lines and columns, which every equality mode of SourcePoint requires to
			// match, so equal spans hash alike.
			return (this.start.Column ^ (this.end.Column << 7)) ^ (this.start.Line << 14) ^ (this.end.Line << 0x17);
		}

		public override string ToString()
		{
			return this.start.ToString() + " - " + this.end.ToString();
		}

		static SourceSpan()
		{
			Invalid = new SourceSpan(SourcePoint.Invalid, SourcePoint.Invalid);
			MaxValue = new SourceSpan(SourcePoint.MaxValue, SourcePoint.MaxValue);
			MinValue = new SourceSpan(SourcePoint.MinValue, SourcePoint.MinValue);
			None = new SourceSpan(SourcePoint.None, SourcePoint.None);
		}
	}
}
