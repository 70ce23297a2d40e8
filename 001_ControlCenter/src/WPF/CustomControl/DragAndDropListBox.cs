using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlCenter.WPF.CustomControl
{
    public class DragAndDropListBox : ListBox
    {
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register(nameof(DropCommand), typeof(ICommand), typeof(DragAndDropListBox));

        public ICommand DropCommand
        {
            get => (ICommand)GetValue(DropCommandProperty);
            set => SetValue(DropCommandProperty, value);
        }

        /// <summary>
        /// Drag handlers are added only when the new style sets AllowDrop and has no Drop
        /// EventSetter. The derived style does contain a Drop setter, so assigning it below
        /// re-enters this method and stops there instead of looping.
        /// </summary>
        protected override void OnItemContainerStyleChanged(Style oldItemContainerStyle, Style newItemContainerStyle)
        {
            base.OnItemContainerStyleChanged(oldItemContainerStyle, newItemContainerStyle);
            if (newItemContainerStyle is not null)
            {
                if (!newItemContainerStyle.Setters.Any(s => s is EventSetter e && e.Event == DropEvent))
                {
                    if (newItemContainerStyle.Setters.Any(s => s is Setter e && e.Property == AllowDropProperty))
                    {
                        // A new style based on the given one is built rather than changing it,
                        // because a style already in use is sealed and cannot take more setters.
                        var style = new Style(typeof(ListBoxItem), newItemContainerStyle);
                        var dragEnterSetter = new EventSetter(DragEnterEvent, new DragEventHandler(OnDragEnter));
                        var dragLeaveSetter = new EventSetter(DragLeaveEvent, new DragEventHandler(OnDragLeave));
                        var dropSetter = new EventSetter(DropEvent, new DragEventHandler(OnDrop));
                        style.Setters.Add(dragEnterSetter);
                        style.Setters.Add(dragLeaveSetter);
                        style.Setters.Add(dropSetter);
                        ItemContainerStyle = style;
                    }
                }
            }
        }

        private Point? _dragStart;

        /// <summary>
        /// The drag source for the drops below: a press on an item and a move beyond the system's
        /// drag distance drag that item's data. Without a DropCommand nothing is dragged.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragStart is not Point start || e.LeftButton != MouseButtonState.Pressed || DropCommand == null)
            {
                return;
            }
            var offset = e.GetPosition(this) - start;
            if (System.Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _dragStart = null;
            if (ContainerFromElement((DependencyObject)e.OriginalSource) is ListBoxItem item)
            {
                DragDrop.DoDragDrop(item, item.DataContext, DragDropEffects.Move);
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                // Only the first data format is read. If the dragged object is not an item of this
                // list, IndexOf gives -1, and that -1 is passed on unchanged.
                var format = e.Data.GetFormats().FirstOrDefault();
                var draggedItem = e.Data.GetData(format);
                var targetItem = item.DataContext;
                var draggedIndex = Items.IndexOf(draggedItem);
                var targetIndex = Items.IndexOf(targetItem);
                // The parameter is a (dragged index, target index) tuple. For example, dragging
                // item 0 onto item 3 sends (0, 3).
                DropCommand?.Execute((draggedIndex, targetIndex));
                // The drop clears the highlight itself rather than leaving it to DragLeave.
                SetIsDraggedOver(item, false);
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                SetIsDraggedOver(item, true);
            }
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                SetIsDraggedOver(item, false);
            }
        }

        /// <summary>
        /// The property is read-only attached, so only this class can set it. Item styles can
        /// trigger on it to mark the item under the cursor.
        /// </summary>
        private static readonly DependencyPropertyKey IsDraggedOverPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("IsDraggedOver", typeof(bool), typeof(DragAndDropListBox),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsDraggedOverProperty = IsDraggedOverPropertyKey.DependencyProperty;

        public static bool GetIsDraggedOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDraggedOverProperty);
        }

        private static void SetIsDraggedOver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDraggedOverPropertyKey, value);
        }
    }
}
