/*
 * Provides the panel that AdvancedTreeView draws its rows on. It exposes the panel to the scroll
 * bar through IScrollPanel by forwarding each interface member to the panel's own Control
 * properties and events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
	public class AdvancedTreeViewScrollPanel : AdvancedFlowLayoutPanel, IScrollPanel
	{
        /// <summary>
        /// Wrapping is always reported as off and cannot be turned on through this type.
        /// </summary>
        public new bool WrapContents
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public Control Control
        {
            get
            {
                return this;
            }
        }

		/// <summary>
		/// The explicit interface members read and write the inherited Control members directly, so
		/// the scroll bar's moves and resizes act on this panel itself.
		/// </summary>
		bool IScrollPanel.Created
		{
			get
			{
				return this.Created;
			}
		}

		bool IScrollPanel.Visible
		{
			get
			{
				return this.Visible;
			}
			set
			{
				this.Visible = value;
			}
		}

		/// <summary>
		/// Both offsets are fixed at zero and ignore assignments.
		/// </summary>
		public int OffsetLeft
		{
            get
            {
                return 0;
            }
            set
            {
            }
        }

		public int OffsetRight
		{
			get
			{
                return 0;
			}
            set
            {
            }
		}

		Point IScrollPanel.Location
		{
			get
			{
				return this.Location;
			}
			set
			{
				this.Location = value;
			}
		}

		Size IScrollPanel.Size
		{
			get
			{
				return this.Size;
			}
			set
			{
				this.Size = value;
			}
		}

		event EventHandler IScrollPanel.SizeChanged
		{
			add
			{
				this.SizeChanged += value;
			}
			remove
			{
				this.SizeChanged -= value;
			}
		}

		event EventHandler IScrollPanel.LocationChanged
		{
			add
			{
				this.LocationChanged += value;
			}
			remove
			{
				this.LocationChanged -= value;
			}
		}

		public void AddControl(Control control)
		{
			Controls.Add(control);
		}

		public void RemoveControl(Control control)
		{
			Controls.Remove(control);
		}

		public void RemoveAllControls()
		{
			Controls.Clear();
		}
	}
}
