using System;

namespace Essential.Core
{
	/// <summary>
	/// Specifies the path of items from a typed self-object to the named elements
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ModelElementAttribute : Attribute
	{
		public ModelElementAttribute(string namedBy)
		{
			// An empty name is rejected too, with ArgumentNullException.
			if (String.IsNullOrEmpty(namedBy))
			{
				throw new ArgumentNullException("namedBy");
			}

			NamedBy = namedBy;
		}

		public string NamedBy {get; private set;}
	}
}
