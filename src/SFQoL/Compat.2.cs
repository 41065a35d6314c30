using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using InControl;
using UnityEngine;

namespace SFQoL
{
    // Core second-guesses rounds mode, so when rounds is in play our qol steps aside.
    internal static class Compat
    {
        private static bool searched;
        private static FieldInfo roundsActive;
        private static PropertyInfo roundsArmed;
        private static FieldInfo cardPicking;
        private static bool cardSearched;

        private static System.Type RoundsType(string name)
        {
            PluginInfo p;
            // Null when the rounds plugin isn't installed or has no instance, which makes every
            // rounds check below read false.
            if (!Chainloader.PluginInfos.TryGetValue("stickfight.stickrounds", out p) ||
                p.Instance == null)
            {
                return null;
            }
            return p.Instance.GetType().Assembly.GetType(name, false);
        }

        private static void Find()
        {
            if (searched) return;
            System.Type t = RoundsType("StickRounds.RoundsMode");
            // Stops searching once the type is found or after the first frame; before then the
            // rounds plugin may not be loaded yet, so a miss is retried.
            searched = t != null || Time.frameCount > 1;
            if (t == null) return;
            roundsActive = t.GetField("Active", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            roundsArmed = t.GetProperty("Armed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        }

        // Active = a rounds match is running; Armed additionally counts a match that's about to start.
        public static bool Rounds
        {
            get
            {
                Find();
                try
                {
                    // Armed is checked first so a match about to start already counts as rounds.
                    if (roundsArmed != null && (bool)roundsArmed.GetValue(null, null)) return true;
                    if (roundsActive != null && (bool)roundsActive.GetValue(null)) return true;
                }
                catch { }
                return false;
            }
        }

        public static bool CardScreen
        {
            get
            {
                if (!cardSearched)
                {
                    System.Type t = RoundsType("StickRounds.CardPick");
                    // Same rule as Find: a miss before the second frame is tried again on the next
                    // read.
                    cardSearched = t != null || Time.frameCount > 1;
                    if (t != null) cardPicking = t.GetField("Picking", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                }
                try { return cardPicking != null && (bool)cardPicking.GetValue(null); }
                catch { return false; }
            }
        }

        // A device only counts as rounds when a match is running, not in a menu: rounds lets it be selected without one.
        public static bool RoundsMatch
        {
            get
            {
                Find();
                try { return roundsActive != null && (bool)roundsActive.GetValue(null) && !GameManager.stillInMenu; }
                catch { return false; }
            }
        }

        // Tagged by name rather than type so rounds' bots match too.
        public static bool IsBotDevice(InputDevice d)
        {
            // Compared by name, so any type called BotDevice in any namespace counts.
            return d != null && d.GetType().Name == "BotDevice";
        }
    }
}
