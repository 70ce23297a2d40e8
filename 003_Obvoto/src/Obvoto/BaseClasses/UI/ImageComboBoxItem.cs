/*
 * Items of this kind supply two read-only strings, Text and DropDownText.
 */
namespace Obvoto.BaseClasses.UI
{
    public interface ImageComboBoxItem
    {
        string Text { get; }
        string DropDownText { get; }
    }
}
