/*
 * Managed declaration of the COM IEnumFORMATETC enumerator, used for walking the available data
 * formats.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Obvoto.BaseClasses.UI
{
    /// <summary>
    /// ComImport with this id binds to the native interface, whose methods map to vtable slots in
    /// declared order, so they must not be reordered.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("00000103-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumFORMATETC
    {
        /// <summary>
        /// PreserveSig returns the raw HRESULT as an int instead of throwing, so callers must check
        /// it; Next returns S_FALSE, 1, when fewer than celt formats were fetched.
        /// </summary>
        [PreserveSig]
        int Next([In, MarshalAs(UnmanagedType.U4)] int celt, [Out, MarshalAs(UnmanagedType.LPArray)] FORMATETC[] rgelt, [In, Out, MarshalAs(UnmanagedType.LPArray)] int[] pceltFetched);
        [PreserveSig]
        int Skip([In, MarshalAs(UnmanagedType.U4)] int celt);
        [PreserveSig]
        int Reset();
        [PreserveSig]
        int Clone([Out, MarshalAs(UnmanagedType.LPArray)] IEnumFORMATETC[] ppenum);
    }
}
