/*
 * Lists four screen edges plus None as task bar positions.
 */
namespace ControlCenter.Configuration
{
    public enum TaskBarLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }
}
