/*
 * Attribute carrying an array of nullability flag bytes, attachable once to a class, property,
 * field, event, parameter, return value or generic parameter, and not inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute :  Attribute
    {
        // The latter may be `byte` or `byte[]`
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single byte is wrapped in a one-element array so both constructors fill the same
        /// field.
        /// </summary>
        public NullableAttribute(byte value) => NullableFlags = new byte[] { value };
        public NullableAttribute(byte[] value) => NullableFlags = value;
    }
}
