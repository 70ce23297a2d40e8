using System;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Marks compiler-generated types as local to this assembly, so they do not clash with those in
/// other assemblies.
/// </summary>
internal sealed class EmbeddedAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedAttribute"/> class.
    /// </summary>
    public EmbeddedAttribute()
    {
    }
}
