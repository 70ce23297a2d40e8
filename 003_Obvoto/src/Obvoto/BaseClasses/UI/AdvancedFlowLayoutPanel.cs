/*
 * FlowLayoutPanel subclass whose constructor creates a SignatureCheck, then turns on double
 * buffering with all painting done in WM_PAINT.
 */
namespace Obvoto.BaseClasses.UI
{
	using System.Windows.Forms;
	using Obvoto.BaseClasses.Signature;

	public class AdvancedFlowLayoutPanel : System.Windows.Forms.FlowLayoutPanel
	{
		public AdvancedFlowLayoutPanel()
		{
			SignatureCheck signature = new SignatureCheck();

			this.DoubleBuffered = true;
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}
	}
}
