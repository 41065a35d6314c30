/*
 * Stand-in for the companion mod that src/SFQoL/Compat.cs looks for, not that mod: a plug-in whose
 * assembly also holds its rounds mode, its card pick and its bot input device, with the members
 * that Compat reads. The tests load it as the loader does and set its state.
 */
using BepInEx;
using InControl;

namespace StickRounds
{
    [BepInPlugin("stickfight.stickrounds", "Stick Rounds", "1.0.0")]
    public class RoundsPlugin : BaseUnityPlugin { }

    public static class RoundsMode
    {
        public static bool Active;
        public static bool Armed { get; set; }
    }

    public static class CardPick
    {
        public static bool Picking;
    }

    public class BotDevice : InputDevice { }
}
