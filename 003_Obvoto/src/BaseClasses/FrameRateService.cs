using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BaseClasses
{
	public static class FrameRateService
	{	
		private static IList<double> allFrameRates;
		
		#region Properties

		/// <summary>
		/// Built lazily from every public static field of FrameRates, each of which must be a double
		/// or the cast throws, and sorted ascending.
		/// </summary>
		public static IList<double> AllFrameRates => allFrameRates ?? (allFrameRates = typeof(FrameRates)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Select(fieldInfo => (double)fieldInfo.GetValue(null))
			.OrderBy(o => o)
			.ToList());

		#endregion

		#region Methods

		public static bool IsSmooth(double frameRate)
		{
			// True for whole rates, for example 30.0 is smooth and 29.97 is crooked.
			return frameRate % 1 == 0;
		}

		public static bool IsCrooked(double frameRate)
		{
			return !IsSmooth(frameRate);
		}

		public static bool HasNeighbor(double frameRate, out double neighbor)
		{
			// A neighbour lies strictly within 0.1 but is not equal; SingleOrDefault throws if
			// there are two.
			neighbor = AllFrameRates.SingleOrDefault(fr => (Math.Abs(fr - frameRate) is var diff) && (0 < diff) && (diff < 0.1));

			// A result of 0 means none, so a real neighbour at 0.0 would be missed.
			return neighbor != 0;
		}
		#endregion
	}
}
