/*
 * Declares the COM interop types used to reach a native video presenter. They comprise the message
 * codes it accepts, the IClassFactory interface that creates it, the clock-state and presenter
 * interfaces it is used through, and the normalized crop rectangle it is handed. A class factory
 * from a native library creates an object, which is then cast to IMFVideoPresenter.
 * MFVideoNormalizedRect travels by reference into native calls as the crop region.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Obvoto.BaseClasses
{  
	public class COM
	{
		/// <summary>
		/// The numeric values are passed straight to ProcessMessage, so each must equal the native
		/// message code it stands for.
		/// </summary>
		[ComVisible(false)]
		public enum MFVP_MESSAGE_TYPE
		{
			MFVP_MESSAGE_FLUSH = 0x0,
			MFVP_MESSAGE_INVALIDATEMEDIATYPE = 0x1,
			MFVP_MESSAGE_PROCESSINPUTNOTIFY = 0x2,
			MFVP_MESSAGE_BEGINSTREAMING = 0x3,
			MFVP_MESSAGE_ENDSTREAMING = 0x4,
			MFVP_MESSAGE_ENDOFSTREAM = 0x5,
			MFVP_MESSAGE_STEP = 0x6,
			MFVP_MESSAGE_CANCELSTEP = 0x7
		};

		/// <summary>
		/// With InterfaceIsIUnknown, the declared methods fill the vtable after the three IUnknown
		/// slots, so their order must match the native interface exactly.
		/// </summary>
		[ComVisible(true), Guid("00000001-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity]
		public interface IClassFactory
		{
			/// <summary>
			/// PreserveSig hands the HRESULT back as an int instead of throwing, and callers pass
			/// it to Marshal.ThrowExceptionForHR.
			/// </summary>
			[PreserveSig]
			int CreateInstance([MarshalAs(UnmanagedType.IUnknown), In] Object pUnkOuter, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out Object ppvObject);
			[PreserveSig]
			int LockServer([MarshalAs(UnmanagedType.Bool), In] bool fLock);
		} //IClassFactory

		/// <summary>
		/// Specifies clock state change callback methods.
		///http://msdn.microsoft.com/en-us/library/ee826903(v=vs.85).aspx
		/// </summary>
		[ComVisible(true), Guid("F6696E82-74F7-4F3D-A178-8A5E09C3659F"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IMFClockStateSink
		{
			/// <summary>
			/// The hns-prefixed arguments follow the Media Foundation convention of 100-nanosecond
			/// units.
			/// </summary>
			[PreserveSig] int OnClockStart([In] long hnsSystemTime, [In] long llClockStartOffset);
			[PreserveSig] int OnClockStop([In] long hnsSystemTime);
			[PreserveSig] int OnClockPause([In] long hnsSystemTime);
			[PreserveSig] int OnClockRestart([In] long hnsSystemTime);
			[PreserveSig] int OnClockSetRate([In] long hnsSystemTime, [In] float flRate);
		} //IMFClockStateSink

		/// <summary>
		/// Specifies the rendering destination for video streams that are presented by the Enhanced Video Renderer (EVR). 
		/// http://msdn.microsoft.com/en-us/library/ms704544(v=vs.85).aspx
		/// </summary>
		[ComVisible(true), Guid("29AFF080-182A-4A5D-AF3B-448F3A6346CB"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IMFVideoPresenter : IMFClockStateSink
		{
			/// <summary>
			/// COM interop does not carry base-interface members into a derived interface's layout,
			/// so they are redeclared here to occupy the slots ahead of ProcessMessage.
			/// </summary>
			[PreserveSig] new void OnClockStart([In] long hnsSystemTime, [In] long llClockStartOffset); 
			[PreserveSig] new void OnClockStop([In] long hnsSystemTime); 
			[PreserveSig] new void OnClockPause([In] long hnsSystemTime); 
			[PreserveSig] new void OnClockRestart([In] long hnsSystemTime); 
			[PreserveSig] new void OnClockSetRate([In] long hnsSystemTime, [In] float flRate); 
			[PreserveSig] int ProcessMessage(MFVP_MESSAGE_TYPE eMessage, System.IntPtr ulParam); 
			[PreserveSig] int GetCurrentMediaType(out System.IntPtr ppMediaType); 
		} //IMFVideoPresenter
	}

	#region MFVideoNormalizedRect
	/// <summary>
	/// Coordinates are fractions of the frame, where (0, 0, 1, 1) covers all of it. Field order
	/// matters because the struct is marshaled by reference to native code.
	/// </summary>
	public struct MFVideoNormalizedRect
	{
		public float left;
		public float top;
		public float right;
		public float bottom;

		/// <summary>
		/// Initializes a new instance of the <see cref="MFVideoNormalizedRect" /> struct.
		/// </summary>
		public MFVideoNormalizedRect(float l, float t, float r, float b)
		{
			left   = l;
			top    = t;
			right  = r;
			bottom = b;
		} //MFVideoNormalizedRect
	} //MFVideoNormalizedRect
	#endregion
}
