/*
 * Wraps a Windows Forms RichTextBox so COM objects can be embedded at character positions and then
 * found by position. The control's rich edit OLE interface is requested once by a window message
 * to its handle and cached for later calls. Inserting builds an in-memory compound storage on an
 * HGlobal and pairs it with the control's client site and the object's IUnknown in a REOBJECT. It
 * then releases its own references after handing that REOBJECT to the control.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	/// <summary>
	///		Utiltity class for richEdit control
	/// </summary>
	class RichTextBoxHelper
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto, PreserveSig = false)]
		public static extern IRichEditOle SendMessage(IntPtr hWnd, int message, int wParam);

		[DllImport("ole32.dll")]
		public static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out ILockBytes ppLkbyt);

		[DllImport("ole32.dll")]
		static extern int StgCreateDocfileOnILockBytes(ILockBytes plkbyt, uint grfMode, uint reserved, out IStorage ppstgOpen);

		RichTextBox _richEdit;
		IRichEditOle _ole;

		public RichTextBoxHelper (RichTextBox richEdit)
		{
			_richEdit = richEdit;
		}

		IRichEditOle RichEditOle
		{
			get
			{
				// Reading Handle makes sure the control's window exists. The interface is
				// requested only on first use and reused after that.
				if(_ole == null)
				_ole = SendMessage (_richEdit.Handle, 1084, 0);

				return _ole;
			}
		}
		
		public void InsertObject(int index, object obj)
		{
			if(obj == null)
			return;

			// The class id comes from the object's managed type, so every object of the same type
			// gets the same id.
			Guid clsid = Marshal.GenerateGuidForType(obj.GetType());
			ILockBytes ppLkbyt;
			int SCODE = CreateILockBytesOnHGlobal(IntPtr.Zero, true, out ppLkbyt);
			IStorage ppstgOpen;
			
			SCODE = StgCreateDocfileOnILockBytes(ppLkbyt, (uint)(STGM.SHARE_EXCLUSIVE | STGM.CREATE | STGM.READWRITE), 0, out ppstgOpen);
			
			IOleClientSite clientSite;
			RichEditOle.GetClientSite(out clientSite);
			
			REOBJECT reObject = new REOBJECT();
			reObject.cp = index;
			reObject.clsid = clsid;
			reObject.pstg = ppstgOpen;
			reObject.poleobj = Marshal.GetIUnknownForObject(obj);
			reObject.polesite = clientSite;
			reObject.dvAspect = (uint)DVASPECT.CONTENT;
			reObject.dwFlags = 6;
			reObject.dwUser = 1;
			RichEditOle.InsertObject(reObject);
			
			Marshal.ReleaseComObject(ppLkbyt);
			Marshal.ReleaseComObject(clientSite);
			Marshal.ReleaseComObject(ppstgOpen);
			Marshal.Release(reObject.poleobj);
		}
		
		public int GetObjectGap()
		{
			// Counts objects sitting one after another from position 0, taken in index order. With
			// objects at 0, 1 and 3, the third one fails the check and the result is 2.
			int maxCP=0;
			for(int i=0;i<RichEditOle.GetObjectCount();i++)
			{
				REOBJECT reObject = new REOBJECT();
				int SCODE = RichEditOle.GetObject(i, reObject, GETOBJECTOPTIONS.REO_GETOBJ_NO_INTERFACES);
				if(reObject.cp != maxCP) break;
				maxCP++;
			}
			
			return maxCP;
		}

		public bool IsObject(int index)
		{
			for(int i=0;i<RichEditOle.GetObjectCount();i++)
			{
				REOBJECT reObject = new REOBJECT();
				int SCODE = RichEditOle.GetObject(i, reObject, GETOBJECTOPTIONS.REO_GETOBJ_NO_INTERFACES);
				if(reObject.cp == index) return true;
			}
			
			return false;
		}
		
		public int GetObjectIndex(int index)
		{
			for(int i=0;i<RichEditOle.GetObjectCount();i++)
			{
				REOBJECT reObject = new REOBJECT();
				int SCODE = RichEditOle.GetObject(i, reObject, GETOBJECTOPTIONS.REO_GETOBJ_NO_INTERFACES);
				if(reObject.cp == index) return i;
			}
			
			// A result of -1 means no embedded object sits at that character position.
			return -1;
		}
	}
}
