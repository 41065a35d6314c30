/*
 * Turns the speed setting into one factor for end-of-round timing: real-time pauses are divided by
 * it and rates are multiplied by it.
 */
using SFQoL;
using UnityEngine;

namespace FasterTransitions
{
    internal static class Speed
    {
        // Network matches and the companion mod's rounds mode keep the game's normal speed.
        public static float Current
        {
            get
            {
                if (MatchmakingHandler.IsNetworkMatch || Compat.Rounds) return 1f;
                return Mathf.Clamp(Plugin.SpeedSetting.Value, 1f, 3f);
            }
        }

        // A real-time pause that scales with the setting.
        public static float Wait(float seconds) { return seconds / Current; }

        // A rate measured at the game's normal speed, so it has to be scaled with it.
        public static float Rate(float rate) { return rate * Current; }
    }
}
