/*
 * Order matters: codes 1 and 2 give (17*31+1)*31+2 = 16370.
 */
namespace BaseClasses
{
	public static class HashCodeHelper
	{
		// Based on: https://stackoverflow.com/a/263416/328397
		public static int CombineHashCodes(params int[] hashCodes)
		{
			int hash = 17;
			
			foreach (int hashCode in hashCodes)
			{
				hash = hash * 31 + hashCode;
			}
			
			return hash;
		}
	}
}
