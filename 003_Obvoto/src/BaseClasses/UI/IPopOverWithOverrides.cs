/*
 * Interface with one call that keeps a popover from closing and one that allows it to close again.
 */
namespace BaseClasses.UI
{
    public interface IPopOverWithOverrides
    {
        void StopPopoverFromClosing();
        void AllowPopoverClosing();
    }
}
