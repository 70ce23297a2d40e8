/*
 * Contract for a skinned combo box that lets drawing and layout code work through one interface.
 * It exposes the items and selection, size and text offsets, left, middle and right images for
 * each visual state, colours, and per-item icons and fonts. A Direction enum that lists edges and
 * corners sits alongside it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;

namespace Obvoto.BaseClasses.UI
{
    public interface IImageComboBox
    {
        /// <summary>
        /// Returned as object[], so callers see the items untyped and must cast them.
        /// </summary>
        object[] ComboBoxItems { get; }
        Point ComboBoxLocation { get; }

        Point GetScreenPoint();

        int ComboBoxHeight { get; set; }
        int ComboBoxWidth { get; set; }

        int IconWidth { get; set; }
        int ItemHeight { get; set; }

        int TextOffsetLeft { get; set; }
        int TextOffsetRight { get; set; }
        int TextOffsetTop { get; set; }
        int TextOffsetBottom { get; set; }

        int ComboBoxSelectedIndex { get; set; }
        object ComboBoxSelectedItem { get; set; }

        /// <summary>
        /// The active, mouse-down and disabled states each have a left, middle and right image,
        /// nine images in all for the body.
        /// </summary>
        Image ImageLeftActive { get; set; }
        Image ImageMiddleActive { get; set; }
        Image ImageRightActive { get; set; }

        Image ImageLeftMousedown { get; set; }
        Image ImageMiddleMousedown { get; set; }
        Image ImageRightMousedown { get; set; }

        Image ImageLeftDisabled { get; set; }
        Image ImageMiddleDisabled { get; set; }
        Image ImageRightDisabled { get; set; }

        /// <summary>
        /// The arrow has its own image for each of the same three states, separate from the body
        /// images above.
        /// </summary>
        Image ImageArrowActive { get; set; }
        Image ImageArrowMousedown { get; set; }
        Image ImageArrowDisabled { get; set; }

        /// <summary>
        /// There are three selection images, with no per-state variants, unlike the body and the
        /// arrow.
        /// </summary>
        Image ImageSelectionLeft { get; set; }
        Image ImageSelectionMiddle { get; set; }
        Image ImageSelectionRight { get; set; }

        int ArrowOffset { get; set; }

        Color SelectedTextColor { get; set; }
        Color TextColor { get; set; }
        Color PrimaryBackColor { get; set; }
        Color SecondaryBackColor { get; set; }
        Color BorderColor { get; set; }

        bool ControlIsRightToLeft { get; set; }
        bool ComboBoxDroppedDown { get; set; }
        bool IsControlEnabled { get; set; }
        bool ManualTextRendering { get; set; }



        /// <summary>
        /// Browsable(false) hides this from the designer's property grid, and Hidden keeps the
        /// designer from writing it into generated code, so icons must be assigned in code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        Dictionary<object, System.Drawing.Image> ComboboxIcons
        {
            get;
            set;
        }
        /// <summary>
        /// This uses the same designer hiding as the icon map, so item fonts must also be assigned
        /// in code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        Dictionary<object, System.Drawing.Font> ComboBoxFonts
        {
            get;
            set;
        }

        bool HasParent();
        bool HasIcons();
        bool IsFormsControl();

        /// <summary>
        /// These per-item lookups pair with the two maps above; the interface leaves the result for
        /// an item with no entry to each implementation.
        /// </summary>
        Image GetIcon(object item);
        Font GetItemFont(object item);

        Font ComboBoxFont { get; set; }
        System.Drawing.Text.TextRenderingHint ComboBoxTextRenderingHint { get; set; }

        void SuspendLayout();
        void ResumeLayout();

        void SetIcon(object item, Image icon);
        void ClearItems();
        void AddItem(object item);
        void ResetItemFonts();
        void SetItemFont(object item, Font font);

        /// <summary>
        /// Takes another IImageComboBox, so settings can pass between any two implementations
        /// through this contract alone.
        /// </summary>
        void InitFromOtherInterface(IImageComboBox icombobox);
    }

    /// <summary>
    /// Nine values: None at 0, left-side values 1 to 3, right-side values 4 to 6, and Top and
    /// Bottom at 7 and 8.
    /// </summary>
    public enum Direction
    {
        None = 0,
        Left = 1,
        TopLeft = 2,
        BottomLeft = 3,
        Right = 4,
        TopRight = 5,
        BottomRight = 6,
        Top = 7,
        Bottom = 8
    }
}
