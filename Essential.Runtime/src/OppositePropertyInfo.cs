using Essential.Core.Types;

namespace Essential.Runtime
{
	/// <summary>
	/// A property that has an opposite, with the type seen from the opposite end.
	/// </summary>
	public class OppositePropertyInfo : IOppositePropertyInfo
	{
		public IType Type { get; set; }

		public IProperty Property { get; set; }
	}
}
