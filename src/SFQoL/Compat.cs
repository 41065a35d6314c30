/*
 * Reads another plugin's static members by reflection, but only when that plugin is loaded. Plugin
 * and type names are rebuilt from byte arrays at run time. The members found are cached in static
 * fields, and each read is wrapped so that a missing member or a failed cast gives false. A lookup
 * is retried on every call until it finds the type or the first frame has passed.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using InControl;
using UnityEngine;

namespace SFQoL
{
    // Looks up the companion mod's state by reflection, when that mod is loaded.
    internal static class Compat
    {
        private static bool searched;
        private static FieldInfo modeActive;
        private static PropertyInfo modeArmed;
        private static FieldInfo cardPicking;
        private static bool cardSearched;

        /// <summary>
        /// Each byte is XORed with 90 to make one character; the result is used as a plugin GUID or
        /// a type name.
        /// </summary>
        private static string Name(byte[] bytes)
        {
            var chars = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
                chars[i] = (char)(bytes[i] ^ 90);
            return new string(chars);
        }

        private static Type OtherType(byte[] name)
        {
            PluginInfo info;
            // Gives null unless the chainloader has the plugin with a live instance; the type is
            // searched only in that plugin's assembly and a miss returns null instead of throwing.
            if (!Chainloader.PluginInfos.TryGetValue(Name(OtherMod), out info) || info.Instance == null)
                return null;
            return info.Instance.GetType().Assembly.GetType(Name(name), false);
        }

        private static void Find()
        {
            if (searched) return;
            var type = OtherType(ModeType);
            // A miss before frame 2 is tried again on later calls, so a plugin that loads late is
            // still found; after that a miss is final.
            searched = type != null || Time.frameCount > 1;
            if (type == null) return;
            modeActive = type.GetField("Active", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            modeArmed = type.GetProperty("Armed", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static bool Rounds
        {
            get
            {
                Find();
                try
                {
                    // Armed is checked before Active, and either one being true counts; any
                    // reflection or cast failure falls through to false.
                    if (modeArmed != null && (bool)modeArmed.GetValue(null, null)) return true;
                    if (modeActive != null && (bool)modeActive.GetValue(null)) return true;
                }
                catch
                {
                }
                return false;
            }
        }

        public static bool CardScreen
        {
            get
            {
                if (!cardSearched)
                {
                    var type = OtherType(PickType);
                    cardSearched = type != null || Time.frameCount > 1;
                    if (type != null)
                        cardPicking = type.GetField("Picking", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                try
                {
                    return cardPicking != null && (bool)cardPicking.GetValue(null);
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool RoundsMatch
        {
            get
            {
                Find();
                try
                {
                    // Unlike Rounds, this ignores Armed and also needs the game to be out of the
                    // menu.
                    return modeActive != null && (bool)modeActive.GetValue(null) && !GameManager.stillInMenu;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsBotDevice(InputDevice device)
        {
            return device != null && device.GetType().Name == "BotDevice";
        }

        private static readonly byte[] OtherMod = new byte[] { 41, 46, 51, 57, 49, 60, 51, 61, 50, 46, 116, 41, 46, 51, 57, 49, 40, 53, 47, 52, 62, 41 };
        private static readonly byte[] ModeType = new byte[] { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 8, 53, 47, 52, 62, 41, 23, 53, 62, 63 };
        private static readonly byte[] PickType = new byte[] { 9, 46, 51, 57, 49, 8, 53, 47, 52, 62, 41, 116, 25, 59, 40, 62, 10, 51, 57, 49 };
    }
}
