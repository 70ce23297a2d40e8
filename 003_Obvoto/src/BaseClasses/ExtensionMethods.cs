/*
 * Small helpers for lists, time spans and dictionaries: dropping duplicates, replacing values,
 * subtracting without going below zero, and finding a key by its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BaseClasses
{
	public static class ExtensionMethods
	{
		/// <summary>
		/// Returns a new list that keeps the first occurrence of each value in original order.
		/// Every item is checked against all items kept so far.
		/// </summary>
		public static IList<T> RemoveDoubleOccurences<T>(this IList<T> list, Func<T, T, bool> equalityComparer = null)
		{
			// if there is a equals comparer use it, otherwise use the objects equals
			equalityComparer = equalityComparer ?? ((x,y)=>x == null ? y == null : x.Equals(y));

			var retVal = new List<T>();
			foreach (var item in list)
				if (!retVal.Any(t2 => equalityComparer(t2, item)))
					retVal.Add(item);
			return retVal;
		}
		
		public static void Replace<T>(this IList<T> list, T toReplace, T replaceBy)
		{
			int index = -1;
			// Each occurrence is swapped in place, so it keeps its index.
			while((index = list.IndexOf(toReplace)) != -1) {
				list.RemoveAt(index);
				list.Insert(index, replaceBy);
			}
		}
		
		public static TimeSpan SubtractSafe(this TimeSpan subtractFrom, TimeSpan subtractThis)
		{
			var result = subtractFrom.Subtract(subtractThis);
			// Example: 3 s minus 5 s gives zero instead of minus 2 s.
			if(result > TimeSpan.Zero)
				return result;
				
			return TimeSpan.Zero;
		}
		
		public static TKey GetKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value)
		{
			// Single throws unless exactly one entry holds the value.
			var list = dictionary.Single(kvp => kvp.Value.Equals(value));
			return list.Key;
		}
	}
}
