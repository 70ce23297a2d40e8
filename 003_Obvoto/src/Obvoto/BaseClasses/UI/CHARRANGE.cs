/*
 * A pair of int bounds, a minimum and a maximum, laid out in declared order.
 */
namespace Obvoto.BaseClasses.UI
{
	public struct CHARRANGE
	{
		public int cpMin;
		public int cpMax;
	}
}
