/*
 * Transition direction and mode choices; StartToEnd and Crossfade are the zero defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace ControlCenter.Models
{
    public enum TransitionDirection { StartToEnd, EndToStart }

    public enum TransitionMode
    {
        Crossfade,
        Pulsating,
        None
    }
}
