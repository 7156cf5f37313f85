/*
 * Holds a cardinality as two raw strings and derives from them numeric bounds, a validity check
 * and the optional and univalued flags. Every derived property reads the strings again on each
 * access, so a change to MinCard or MaxCard takes effect at once.
 */
using System;
using System.Globalization;
using Essential.Core;
using Essential.Core.Types;

namespace Essential.Model.EssentialLang
{
	public class Cardinality : ModelElement, ICardinality
	{
		public string MinCard { get; set; }
		public string MaxCard { get; set; }

		/// <summary>
		/// Parses MinCard. A negative number is raised to 0 and text that does not parse gives -1,
		/// so "-3" yields 0 and "n" yields -1.
		/// </summary>
		public int MinimunCardinality
		{
			get
			{
				int result = -1;
				if (int.TryParse(MinCard, out result))
				{
					return result >= 0 ? result : 0;
				}

				return -1;
			}
		}

		public int MaximunCardinality
		{
			get
			{
				int result = -1;
				if (int.TryParse(MaxCard, out result))
				{
					return result >= 0 ? result : 0;
				}
				// The text "*" marks an unbounded maximum and maps to int.MaxValue.
				if ("*" == MaxCard)
				{
					return int.MaxValue;
				}
				return -1;
			}
		}

		public bool IsValid
		{
			get
			{
				int minimun;
				if (!int.TryParse(MinCard, out minimun))
				{
					return false;
				}
				int maximun;
				if (!int.TryParse(MaxCard, out maximun))
				{
					if (!"*".Equals(MaxCard))
					{
						return false;
					}
					maximun = Int32.MaxValue;
				}
				// Because "*" counts as int.MaxValue, "0".."*" is valid while "2".."1" is not.
				return minimun >= 0 && minimun <= maximun;
			}
		}

		public bool IsOptional
		{
			// The match is exact, so "00" does not count as optional.
			get { return "0".Equals(MinCard, StringComparison.OrdinalIgnoreCase); }
		}

		public bool IsCompulsory
		{
			get { return !IsOptional; }
		}

		public bool IsUnivalued
		{
			get { return "1".Equals(MaxCard, StringComparison.OrdinalIgnoreCase); }
		}

		public bool IsMultipleValued
		{
			get { return !IsUnivalued; }
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", MinCard, MaxCard);
		}

		public bool IsUndefined
		{
			get { return MinCard == "-1" && MaxCard == "-1"; }
		}

		public override void Visit(Action<IModelElement> action)
		{
			action(this);
		}
	}
}
