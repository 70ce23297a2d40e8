/*
 * COM interop declarations for a native presenter: managed code reads its version, registers a
 * callback object that is notified of new surfaces, and requests a back-buffer surface with
 * cropping and effect settings. DoneWithBackBuffer is the call paired with that request.
 * ShaderParameters carries the chroma-key settings passed along with it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// An IUnknown-based vtable follows declaration order, so methods must stay in the native
	/// order; PreserveSig makes each one return its HRESULT instead of throwing.
	/// </summary>
	[ComImport]
	[Guid("6C97A490-64ED-4F93-B452-452108EE502C")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IObvotoCustomPresenter
    {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Version(out string version);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RegisterCallback(IObvotoCustomPresenterCallback pCallback);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetBackBufferNoRef(out IntPtr pSurface,
            // crop region in "normalized coords" (0.0-1.0) whole image -> (0,0),(1,1)
            ref MFVideoNormalizedRect pCroppingRect,
		    bool useEffects,
		    ShaderParameters ckparamters);	// chromakey shader uniforms


		[MethodImpl(MethodImplOptions.PreserveSig)]
		int DoneWithBackBuffer();
	}


	/// <summary>
	/// An object implementing this interface is passed to RegisterCallback so the native side can
	/// call OnNewSurfaceArrived.
	/// </summary>
	[ComImport]
	[Guid("B4D1AEDB-D3F7-400D-BA93-9C1C2DFF8A61")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IObvotoCustomPresenterCallback
    {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int OnNewSurfaceArrived();
	}

    /// <summary>
    /// Structs get sequential layout by default, and each MarshalAs Bool field marshals as a
    /// four-byte BOOL, so field order and types must match the native struct.
    /// </summary>
    public struct ShaderParameters
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool UseChromaKey;
        public VECTOR_4F ChromaKey;
        public float Tolerance;
        public float Feather;
        public float ChromaCorrect;
        public float DeltaCScale;
        [MarshalAs(UnmanagedType.Bool)]
        public bool NoTransparency;
    }
}
