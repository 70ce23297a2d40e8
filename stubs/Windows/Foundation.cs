// Stand-in for Windows.Foundation and Windows.Foundation.Metadata (WinRT): the event delegate type
// and the API presence check that ControlCenter calls.
using System;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        /// <summary>True when the named type of this stand-in has a public property of that name.</summary>
        public static bool IsPropertyPresent(string typeName, string propertyName)
        {
            return typeof(ApiInformation).Assembly.GetType(typeName)?.GetProperty(propertyName) != null;
        }
    }
}
