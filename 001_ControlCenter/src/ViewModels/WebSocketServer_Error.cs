/*
 * Negative error codes in one contiguous range, -31099 to -31097.
 */
namespace ControlCenter.ViewModels
{
    internal enum WebSocketServer_Error
    {
        Unknown = -31099,
        NoVersion = -31098,
        DeviceNotFound = -31097
    }
}
