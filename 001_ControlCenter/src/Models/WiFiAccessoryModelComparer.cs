/*
 * Two accessory models count as equal when their UniqueID strings match by ordinal comparison; a
 * null model equals one whose UniqueID is null.
 */
using System;
using System.Collections.Generic;

namespace ControlCenter.Models
{
    public class WiFiAccessoryModelComparer : IEqualityComparer<WiFiAccessoryModel>
    {
        public bool Equals(WiFiAccessoryModel x, WiFiAccessoryModel y)
        {
            return EqualityComparer<string>.Default.Equals(x?.UniqueID, y?.UniqueID);
        }

        public int GetHashCode(WiFiAccessoryModel obj)
        {
            return EqualityComparer<string>.Default.GetHashCode(obj?.UniqueID);
        }
    }
}
