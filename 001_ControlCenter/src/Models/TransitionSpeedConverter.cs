/*
 * Maps between TransitionSpeed values and device durations in milliseconds: 1, 1000, 5000 and
 * 10000 for Fast, Medium, Slow and VerySlow.
 */
namespace ControlCenter.Models
{
    public static class TransitionSpeedConverter
    {
        public static TransitionSpeed ToTransitionSpeed(int milliseconds)
        {
            // “fast”	1 millisecond
            // “medium”	1 second (1,000 milliseconds)
            // “slow”	5 seconds (5,000 milliseconds)
            // “very slow”	10 seconds (10,000 milliseconds)
            if (milliseconds == 1)
                return TransitionSpeed.Fast;

            if (milliseconds == 1000)
                return TransitionSpeed.Medium;

            if (milliseconds == 5000)
                return TransitionSpeed.Slow;

            if (milliseconds == 10000)
                return TransitionSpeed.VerySlow;

            // Any other duration, such as 2000 or 0, falls back to Medium rather than to the
            // closest speed.
            return TransitionSpeed.Medium;
        }

        public static int ToMilliseconds(TransitionSpeed transitionSpeed)
        {
            if (transitionSpeed == TransitionSpeed.Fast)
                return 1;

            if (transitionSpeed == TransitionSpeed.Medium)
                return 1000;

            if (transitionSpeed == TransitionSpeed.Slow)
                return 5000;

            if (transitionSpeed == TransitionSpeed.VerySlow)
                return 10000;
            
            // A speed outside the four handled values maps to 1000, the Medium duration, so this
            // method always returns one of the four known durations.
            return 1000;
        }
    }
}
