/*
 * Wraps a native custom EVR presenter and feeds its frames into a WPF D3DImage.
 * InitializePresenter gets a class factory from the native DLL, creates the presenter through it
 * and registers this object for callbacks. When a frame is ready, OnNewSurfaceArrived or
 * OnApiNewSurfaceArrived posts work to the D3DImage's dispatcher. That work fetches a Direct3D9
 * surface, sets it as the back buffer and marks the whole image dirty. Frames are only pushed once
 * both an image is attached and the interface exists. The lock shared by all instances orders
 * image swaps against those posts.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Obvoto.BaseClasses
{		
	#region ObvotoCustomPresenter
	public class ObvotoCustomPresenter : IObvotoCustomPresenterCallback
	{
		#region Members
		/// <summary>
		/// CLSID handed to DllGetClassObject to pick the presenter class inside the native DLL.
		/// </summary>
		private static Guid m_clsidObvotoCP   = new Guid("C1F43C29-FE77-43FA-8027-14C628B8DEE2");

		private COM.IMFVideoPresenter m_Interface = null;
		protected D3DImage d3DImage = null;
		private bool useEffects = false;
		private ShaderParameters ckParameters;

		/// <summary>
		/// Static, so it serializes attaching and callback posting across all presenter instances.
		/// </summary>
		private static object presenterLockObject = new object();
		#endregion
				
		#region Properties
		private MFVideoNormalizedRect cropRect = new MFVideoNormalizedRect(0.0f, 0.0f, 1.0f, 1.0f);
		public MFVideoNormalizedRect CroppingRect
		{
			get {return cropRect;}
			set 
			{
				// Assigning an equal rectangle does nothing. A changed one re-runs the frame fetch
				// at once, so the new crop appears without waiting for the next frame.
				if(value.left != cropRect.left || value.right != cropRect.right || value.top != cropRect.top || value.bottom != cropRect.bottom)
				{
					cropRect = value;
					OnNewSurfaceArrived();
				}
			}
		}

		public ShaderParameters CKParameters
		{
			get { return ckParameters; }
			set { ckParameters = value; }
		}

		public COM.IMFVideoPresenter Interface
		{
			get{return m_Interface;}
		}
		
		public bool UseEffects
		{
			get { return useEffects; } 
			set { useEffects = value; } 
		}
		#endregion

		#region Methods

		#region Constructors and Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ObvotoCustomPresenter" /> class.
		/// </summary>
		public ObvotoCustomPresenter()
		{			
			Log.Instance.TraceIn();
			Log.Instance.TraceOut();
		}			
	
		/// <summary>
		/// Finalizes an instance of the <see cref="ObvotoCustomPresenter" /> class.
		/// </summary>
		~ObvotoCustomPresenter()
		{		
			Log.Instance.TraceIn();
			Dispose();
			Log.Instance.TraceOut();
		}	
		#endregion
		
		/// <summary>
		/// Initializes the presenter and may only be called when a device is available. For example, during a windows message
		/// </summary>
		public bool InitializePresenter()
		{
			Log.Instance.TraceIn();
			bool success = false;
			object classFactory = null;
			object instance = null;
			try
			{
				// A failing HRESULT from DllGetClassObject becomes an exception, which the catch
				// logs before returning false.
				Marshal.ThrowExceptionForHR(PresenterNativeMethods.GetEvrPresenterClassFactory(ref m_clsidObvotoCP, ref PresenterNativeMethods.m_iidClassFactory, out classFactory));

				COM.IClassFactory factory = (COM.IClassFactory)classFactory;
				// The IID of IMFVideoPresenter is passed as riid, so CreateInstance returns that
				// interface.
				Guid clsidPresenter = typeof(COM.IMFVideoPresenter).GUID;
				Marshal.ThrowExceptionForHR(factory.CreateInstance(null, ref clsidPresenter, out instance));
			
				m_Interface = (COM.IMFVideoPresenter)instance;

				if(m_Interface != null)
					success = true;
				
				// Register Callback
				((IObvotoCustomPresenter)(m_Interface)).RegisterCallback(this);
			}
			catch(Exception e)
			{
				Log.Instance.TraceLine(TraceLevel.Error, "Could not initialize presenter! Error: " + e.Message);
			}
			finally
			{
				// release factory
				 if (classFactory != null)
				 {
					 // The factory is released on both success and failure, while the created
					 // presenter stays referenced through m_Interface.
					 Marshal.FinalReleaseComObject(classFactory);
				 }
			}
			Log.Instance.TraceOut();
			return success;
		}
		
		/// <summary>
		/// Release a specific interface from the object..
		/// </summary>
		public void Dispose()
		{
			Log.Instance.TraceIn();
			
			if(m_Interface != null)
			{
				// After the runtime wrapper is released, clearing the field makes later frame
				// callbacks skip their work.
				Marshal.ReleaseComObject(m_Interface);
				m_Interface = null;
			}
			
			Log.Instance.TraceOut();
		}
		
		/// <summary>
		/// Attach a D3DImage object.
		/// </summary>
		/// <param name="d3DImage">The d3d image.</param>
		/// return void
		public void AttachD3DImage(D3DImage d3DImage)
		{
			Log.Instance.TraceIn();
			if(d3DImage != null)
            {
                Log.Instance.TraceLine(TraceLevel.Info, "Attaching D3DImage");
            }
			else
			{
				Log.Instance.TraceLine(TraceLevel.Info, "Detaching D3DImage");
			}
			lock(presenterLockObject)
			{
				// Swapping under the lock means a callback sees either the old image or the new
				// one when it decides whether to post.
				this.d3DImage = null;
				this.d3DImage = d3DImage; 
			}
			Log.Instance.TraceOut();
		}

		/// <summary>
		/// Callback for Obvoto-Presenter to notify that a new surface has arrived.
		/// </summary>
		public int OnNewSurfaceArrived()
		{
			lock(presenterLockObject)
			{
				if(d3DImage != null && m_Interface != null)
				{
					// D3DImage may only be touched on its dispatcher thread, so the work is queued
					// at Background priority. The lock covers only the queuing, and the fields are
					// read again when the delegate runs.
					d3DImage.Dispatcher.BeginInvoke(new Action(delegate{
					try
					{
						IObvotoCustomPresenter custom =  (IObvotoCustomPresenter)(m_Interface);
						// IsFrontBufferAvailable is false while the Direct3D device is
						// unavailable, and the frame is then skipped.
						if(custom != null && d3DImage != null && d3DImage.IsFrontBufferAvailable)
						{
							d3DImage.Lock();
							try
							{
							IntPtr surface;
							custom.GetBackBufferNoRef(out surface, ref cropRect, useEffects, CKParameters);
							if(surface != IntPtr.Zero)
							{
								// SetBackBuffer and AddDirtyRect must run between Lock and Unlock
								// on the D3DImage.
								d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface);
								d3DImage.AddDirtyRect(new Int32Rect(0, 0, d3DImage.PixelWidth, d3DImage.PixelHeight));
							}
							}
							finally
							{
								// Unlock and DoneWithBackBuffer run even when fetching or setting
								// the surface throws.
								d3DImage.Unlock();
								custom.DoneWithBackBuffer();
							}
						}
					}
					catch(Exception e)
				    {
					    Log.Instance.TraceLine(TraceLevel.Error, "OnNewSurfaceArrived() call failed! Error: " + e.Message);
					}
				
				}), DispatcherPriority.Background);
				}
			}
			// Always 0, the COM success code, whether or not work was queued.
			return 0;
		}

		public void OnApiNewSurfaceArrived(IntPtr overlay, PresenterGetPreviewFrameDelegate getPreviewFrame, PresenterReleasePreviewFrameDelegate releasePreviewFrame)
		{
			// Without both delegates a frame could be fetched but not released, so the call
			// returns without doing anything.
			if (getPreviewFrame==null) return;
			if (releasePreviewFrame==null) return;
			lock(presenterLockObject)
			{
				if(d3DImage != null && m_Interface != null)
				{
					d3DImage.Dispatcher.BeginInvoke(new Action(delegate {
					try
					{
						
						if(d3DImage != null)
						{
							if (d3DImage.IsFrontBufferAvailable)
							{
								d3DImage.Lock();
								try
								{
								IntPtr surface = IntPtr.Zero;
								// The same overlay handle goes to both delegates, and
								// releasePreviewFrame runs in the finally block after Unlock.
								getPreviewFrame(overlay, out surface);
								if(surface != IntPtr.Zero)
								{
									d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface);
									d3DImage.AddDirtyRect(new Int32Rect(0, 0, d3DImage.PixelWidth, d3DImage.PixelHeight));
								}
								}
								finally
								{
									d3DImage.Unlock();
									releasePreviewFrame(overlay);
								}
							}
						}
					}
					catch(Exception e)
				    {
					    Log.Instance.TraceLine(TraceLevel.Error, "OnApiNewSurfaceArrived() call failed! Error: " + e.Message);
					}
				}
				), DispatcherPriority.Background);
				}
			}
		}


		#endregion		
	}
	#endregion
	
	#region PresenterNativeMethods
	static class PresenterNativeMethods
	{
		/// <summary>
		/// The library is resolved by the standard search order, starting with the application folder.
		/// </summary>
		[DllImport("ObvotoCustomPresenter.dll", EntryPoint = "DllGetClassObject")]
		public extern static int GetEvrPresenterClassFactory(ref System.Guid clsid, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
		/// <summary>
		/// IID of IClassFactory, read from its Guid attribute and passed as riid to
		/// DllGetClassObject.
		/// </summary>
		public static Guid m_iidClassFactory = typeof(COM.IClassFactory).GUID;
	}
	#endregion
}
