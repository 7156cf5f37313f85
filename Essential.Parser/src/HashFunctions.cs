/*
 * Hashes a string by XOR-ing in each UTF-16 character and then multiplying, wrapping within 32
 * bits. Null gives 0, while an empty string gives the starting value.
 */
using System;

namespace Essential.Parser
{
	internal static class HashFunctions
	{
		internal static UInt32 ComputeStringHash (string s)
		{
			UInt32 result = 0;
			if (s != null)
			{
				result = 2166136261;
				for (int i = 0; i < s.Length; i++)
				{
					result = (((UInt32)s[i]) ^ result) * 16777619;
				}
			}
			return result;
		}

	}
}
