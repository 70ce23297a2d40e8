/*
 * Managed declaration of the COM IAdviseSink interface, which receives notices of data, view,
 * rename, save and close events.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;

namespace Obvoto.BaseClasses.UI
{
    /// <summary>
    /// The Guid is the COM interface id, and InterfaceIsIUnknown makes calls go by vtable slot, so
    /// these methods must keep this order and these signatures.
    /// </summary>
    [ComVisible(true), Guid("0000010F-0000-0000-C000-000000000046"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAdviseSink
    {
        void OnDataChange([In] ref FORMATETC pFormatetc, [In] ref STGMEDIUM pStgmed);
        void OnViewChange([In, MarshalAs(UnmanagedType.U4)] int dwAspect, [In, MarshalAs(UnmanagedType.I4)] int lindex);
        void OnRename([In, MarshalAs(UnmanagedType.Interface)] object pmk);
        void OnSave();
        void OnClose();
    }
}
