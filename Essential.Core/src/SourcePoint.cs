using System;

namespace Essential.Core
{
	/// <summary>
	/// Represents a single point specified by source file name, row, and column 
	/// </summary>
	public struct SourcePoint : IComparable, IComparable<SourcePoint>
	{
		/// <summary>
		/// None is recognised by its index, which the constructor compares against; Invalid and
		/// None both have line 0 and column 0.
		/// </summary>
		public static readonly SourcePoint None;
		public static readonly SourcePoint Invalid;
		public static readonly SourcePoint MinValue;
		public static readonly SourcePoint MaxValue;

		private readonly int index;
		private readonly int line;
		private readonly int column;

		/// <summary>
		/// Initializes a new instance of the <see cref="SourcePoint"/> structure using the specified line and column number.
		/// </summary>
		public SourcePoint(int line, int column)
			: this(-1, line, column, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SourcePoint"/> structure using the specified offset, line and column.
		/// </summary>
		public SourcePoint(int index, int line, int column)
			: this(index, line, column, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SourcePoint"/> structure using the specified offset, line and column.
		/// 
		/// This version avoids the validity checks and is intended for internal use only.
		/// </summary>
		private SourcePoint(int index, int line, int column, bool noChecks)
		{
			// A point whose index equals None's skips the check.
			if (!noChecks && index != None.index && !CanMakeValidSourcePoint(index, line, column))
			{
				throw new ArgumentException("Invalid source point");
			}
			this.index = index;
			this.line = line;
			this.column = column;
		}

		public int Column
		{
			get { return column; }
		}

		/// <summary>
		/// Gets the character offset.
		/// </summary>
		public int Index
		{
			get { return index; }
		}

		public bool IsValid
		{
			get { return CanMakeValidSourcePoint(index, line, column); }
		}

		/// <summary>
		/// Gets the 1-based line number.
		/// </summary>
		public int Line
		{
			get { return line; }
		}

		public static bool operator ==(SourcePoint left, SourcePoint right)
		{
			// Index is compared only when both points carry one (not -1); otherwise line and
			// column decide, so (-1,2,3) equals (5,2,3).
			if (left.index != -1 && right.index != -1)
			{
				return left.index == right.index && left.line == right.line && left.column == right.column;
			}
			return left.line == right.line && left.column == right.column;
		}

		public static bool operator !=(SourcePoint left, SourcePoint right)
		{
			if (left.index != -1 && right.index != -1)
			{
				return (left.index != right.index || left.line != right.line || left.column != right.column);
			}
			return left.line != right.line || left.column != right.column;
		}

		public static bool operator <(SourcePoint left, SourcePoint right)
		{
			if (left.index != -1 && right.index != -1)
			{
				// With both indexes known, only index orders the points and line and column are
				// ignored.
				return left.index < right.index;
			}
			return left.line < right.line || (left.line == right.line && left.column < right.column);
		}

		public static bool operator >(SourcePoint left, SourcePoint right)
		{
			if (left.index != -1 && right.index != -1)
			{
				return left.index > right.index;
			}
			return left.line > right.line || (left.line == right.line && left.column > right.column);
		}

		public static bool operator <=(SourcePoint left, SourcePoint right)
		{
			if (left.index != -1 && right.index != -1)
			{
				return left.index <= right.index;
			}
			return left.line < right.line || (left.line == right.line && left.column <= right.column);
		}

		public static bool operator >=(SourcePoint left, SourcePoint right)
		{
			if (left.index != -1 && right.index != -1)
			{
				return left.index >= right.index;
			}
			return left.line > right.line || (left.line == right.line && left.column >= right.column);
		}

		public static bool CanMakeValidSourcePoint(int index, int line, int column)
		{
			// Index -1 means no offset is known; lines and columns start at 1, so None and Invalid
			// fail this test.
			return index >= -1 && line >= 1 && column >= 1;
		}

		public static int Compare(SourcePoint left, SourcePoint right)
		{
			if (left < right)
			{
				return -1;
			}
			else if (left > right)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		public int CompareTo(object obj)
		{
			if (obj is SourcePoint)
			{
				var other = (SourcePoint)obj;
				return Compare(this, other);
			}
			else
			{
				// Non-SourcePoint objects, null included, always sort before this point.
				return 1;
			}
		}
		public int CompareTo(SourcePoint other)
		{
			return Compare(this, other);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is SourcePoint))
			{
				return false;
			}
			var other = (SourcePoint)obj;
			return this == other;
		}

		public override int GetHashCode()
		{
			// Only line and column are hashed, which matches the equality fallback that ignores
			// index. Example: line 2, column 3 gives (2<<16)^3 = 131075.
			return (line << 16) ^ column;
		}

		public override string ToString()
		{
			return "(" + line + "," + column + ")";
		}

		static SourcePoint()
		{
			// Built with checks off because line 0 and column 0 would not pass
			// CanMakeValidSourcePoint.
			None = new SourcePoint(16707566, 0, 0, true);
			Invalid = new SourcePoint(0, 0, 0, true);
			// Goes through the checked constructor; 0,1,1 passes validation.
			MinValue = new SourcePoint(0, 1, 1);
			MaxValue = new SourcePoint(int.MaxValue, int.MaxValue, int.MaxValue);
		}
	}
}
