/*
 * Enumerations describing scene change options, scene parameter kinds and transition speeds.
 */
using System;

namespace ControlCenter.Models
{
    /// <summary>
    /// Bit flags grouped by range: low bits give the source, middle bits what changed, high bits
    /// the link state; for example FromUi | ForColor is 1 + 128 = 129.
    /// </summary>
    [Flags]
    public enum SceneOptions
    {
        None = 0,
        FromUi = 1,
        FromDevice = 2,
        FromWebSocket = 4,
        ForScene = 64,
        ForColor = 128,
        ForBrightness = 256,
        ForIsOn = 512,
        IsLinked = 4096,
        IsNotLinked = 8192
    }

    public enum SceneParameterType
    {
        Unknown,
        ColorList,
        Color,
        IntEnum,
        Int,
        Hint,
        String,
        IntList
    }

    public enum TransitionSpeed
    {
        VerySlow,
        Slow,
        Medium,
        Fast
    }
}
