using System;
using System.Collections.Generic;

namespace Obvoto.BaseClasses.HttpServer
{
    /* CaseInsensitiveComparer
     * 
     * Intended to be used with Dictionary<string, ???> or List<string> where we don't want to
     * differntiate between "TEST" and "test" when using .ContainsKey and other collection functions.
     * */
    public class CaseInsensitiveComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            // Both sides are lower-cased before comparing, so a null argument is not handled and
            // will throw.
            return x.ToLower().Equals(y.ToLower());
        }

        public int GetHashCode(string obj)
        {
            // Must hash the same lower-cased form that Equals compares, or keys that differ only
            // in case would land in different buckets.
            return obj.ToLower().GetHashCode();
        }
    }
}
