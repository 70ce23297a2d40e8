/*
 * Frame rates in frames per second as named double constants, including the fractional rates
 * 23.97, 29.97 and 59.94.
 */
namespace BaseClasses
{
    public static class FrameRates
    {
        public const double FPS_23_97 = 23.97;
        public const double FPS_24 = 24;
        public const double FPS_25 = 25;
        public const double FPS_29_97 = 29.97;
        public const double FPS_30 = 30;
        public const double FPS_50 = 50;
        public const double FPS_59_94 = 59.94;
        public const double FPS_60 = 60;
        public const double FPS_144 = 144;
    }
}
