namespace ControlCenter.Models
{
    /// <summary>
    /// The numbers are fixed codes, not positions, so new members need their own explicit value.
    /// Unknown is -1 so it can't clash with one.
    /// </summary>
    public enum WiFiAccessoryType
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Obvoto Key Light/Key Light Mini.
        /// </summary>
        KeyLight = 53,
        /// <summary>
        /// Obvoto Eve Light Strip.
        /// </summary>
        EveLightStrip = 54,
        /// <summary>
        /// Obvoto Light Strip Prototyp.
        /// </summary>
        ObvotoLightStripPrototyp = 57,
        /// <summary>
        /// Obvoto Light Strip.
        /// </summary>
        ObvotoLightStrip = 70,
        /// <summary>
        /// Obvoto Key Light Air.
        /// </summary>
        KeyLightAir = 200
    }
}
