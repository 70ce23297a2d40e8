/*
 * Managed copy of the COM FORMATETC struct, which describes a data format for exchange.
 */
using System;
using System.Runtime.InteropServices;

namespace Obvoto.BaseClasses.UI
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order, so they line up with the native struct
    /// when marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi), ComVisible(false)]
    public struct FORMATETC
    {
        // Fields
        public CLIPFORMAT cfFormat;
        public IntPtr ptd;
        public DVASPECT dwAspect;
        public int lindex;
        public TYMED tymed;
    }
}
