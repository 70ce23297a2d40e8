using System;
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;

namespace Nicenis.Windows
{
    /// <summary>
    /// Bit values so several buttons can be combined; Mouse is all five, which is 31.
    /// </summary>
    [Flags]
    public enum DragInitiators
    {
        /// <summary>
        ///     A drag can be initiated by the left mouse button.
        /// </summary>
        MouseLeftButton = 1,

        /// <summary>
        ///     A drag can be initiated by the middle mouse button.
        /// </summary>
        MouseMiddleButton = 2,

        /// <summary>
        ///     A drag can be initiated by the right mouse button.
        /// </summary>
        MouseRightButton = 4,

        /// <summary>
        ///     A drag can be initiated by the first extended mouse button.
        /// </summary>
        MouseXButton1 = 8,

        /// <summary>
        ///     A drag can be initiated by the second extended mouse button.
        /// </summary>
        MouseXButton2 = 16,

        /// <summary>
        ///     A drag can be initiated by any mouse button.
        /// </summary>
        Mouse = MouseLeftButton | MouseMiddleButton | MouseRightButton | MouseXButton1 | MouseXButton2,

        /// <summary>
        ///     The default drag initiator, the left mouse button.
        /// </summary>
        Default = MouseLeftButton,

        /// <summary>
        ///     All drag initiators.
        /// </summary>
        All = Mouse
    }

    // This is needed for cases where `DragInitiator` is used as the return type for a function.
    public enum DragInitiator
    {
        /// <summary>
        /// Uses the same bit values as DragInitiators, so one value can be cast to the other and
        /// tested against a mask.
        /// </summary>
        MouseLeftButton = 1,
        MouseMiddleButton = 2,
        MouseRightButton = 4,
        MouseXButton1 = 8,
        MouseXButton2 = 16,
    }

    /// <summary>
    /// Lets a drag source build its data object only when a drag starts.
    /// </summary>
    public interface IDataObjectProvider
    {
        object GetDataObject();
    }

    /// <summary>
    /// Holds the settings read when a drag begins: allowed effects, data, and how the dragged
    /// visual looks.
    /// </summary>
    internal interface IDragSourceDraggedEventArgsContext
    {
        DragDropEffects AllowedEffects { get; }
        object Data { get; }

        bool IsAutoVisualFeedbackAllowed { get; }
        object VisualFeedback { get; }
        DataTemplate VisualFeedbackTemplate { get; }
        DataTemplateSelector VisualFeedbackTemplateSelector { get; }

        object VisualFeedbackDataContext { get; }
        /// <summary>
        /// The offset of the dragged visual from the pointer.
        /// </summary>
        Point VisualFeedbackOffset { get; }
        double VisualFeedbackOpacity { get; }
        Visibility VisualFeedbackVisibility { get; }

        /// <summary>
        /// Size limits for the dragged visual; they follow the usual WPF layout rules.
        /// </summary>
        double VisualFeedbackWidth { get; }
        double VisualFeedbackHeight { get; }
        double VisualFeedbackMinWidth { get; }
        double VisualFeedbackMinHeight { get; }
        double VisualFeedbackMaxWidth { get; }
        double VisualFeedbackMaxHeight { get; }
    }
}

namespace ControlCenter.Views
{
    /// <summary>
    /// dialogResult tells whether the popover was confirmed or dismissed.
    /// </summary>
    public delegate void PopoverWindowClosedDelegate(UIElement userControl, bool dialogResult);
}
