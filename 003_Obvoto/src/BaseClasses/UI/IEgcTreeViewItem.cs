/*
 * Extends the TreeHelper.ITreeNode contract with a readable and writable selection flag.
 */
namespace BaseClasses.UI
{
    public interface IEgcTreeViewItem : TreeHelper.ITreeNode
    {
        bool IsSelected { get; set; }
    }
}
