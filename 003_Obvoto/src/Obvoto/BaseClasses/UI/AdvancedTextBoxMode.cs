/*
 * Two text box modes; RichTextBox is given the next value, 1, implicitly.
 */
namespace Obvoto.BaseClasses.UI
{
    public enum AdvancedTextBoxMode
    {
        TextBox = 0,
        RichTextBox
    }
}
