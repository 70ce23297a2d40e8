namespace Obvoto.BaseClasses.WPF.Controls
{
    /// <summary>
    /// Models a <see cref="ToggleButton"/> which supports text-trimming.
    /// </summary>
    public class EGC_TrimmingTextToggleButton : EGC_TextToggleButton
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EGC_TrimmingTextToggleButton" /> class.
        /// </summary>
        public EGC_TrimmingTextToggleButton()
            : base()
        { }
    }
}
