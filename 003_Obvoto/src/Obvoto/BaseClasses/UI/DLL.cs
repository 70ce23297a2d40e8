namespace Obvoto.BaseClasses.UI
{
	/// <summary>Window message numbers of the Windows API that the controls handle in WndProc.</summary>
	public static class DLL
	{
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_LBUTTONUP = 0x0202;
		public const int WM_LBUTTONDBLCLK = 0x0203;
	}
}
