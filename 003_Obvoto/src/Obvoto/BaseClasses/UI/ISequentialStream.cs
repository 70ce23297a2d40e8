/*
 * Declares two COM interop types. STGMEDIUM is laid out field by field for native code.
 * ISequentialStream is a COM interface whose Read and Write return HRESULT codes as ints because
 * of PreserveSig, rather than throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Obvoto.BaseClasses.UI
{
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct STGMEDIUM
    {
        public int tymed;
        public IntPtr unionmember;
        public IntPtr pUnkForRelease;
    }


    [ComImportAttribute()]
    [Guid("0c733a30-2a1c-11ce-ade5-00aa0044773d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISequentialStream
    {
        [PreserveSig]
        int Read(IntPtr pv, uint cb, out uint pcbRead);
        [PreserveSig]
        int Write(IntPtr pv, uint cb, out uint pcbWritten);
    }

}
