/*
 * Entry point: on load it keeps the BepInEx logger for the other classes, binds the speed setting
 * that Speed.Current reads and the chain setting in Chains, sends every scene load to
 * Chains.OnSceneLoaded, and applies every Harmony patch in the assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace FasterTransitions
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "stickfight.fastertransitions";
        public const string Name = "Faster Transitions";
        public const string Version = "1.0.1";

        internal static ManualLogSource Log;
        internal static ConfigEntry<float> SpeedSetting;

        private void Awake()
        {
            Log = Logger;

            // Default 1.5; Speed.Current clamps the value to the same 1 to 3 range again when it
            // reads it.
            SpeedSetting = Config.Bind("Transitions", "Speed", 1.5f,
                new ConfigDescription(
                    "How fast the end of a round goes: the slow motion after the last kill, and the old map leaving / the new one arriving. 1 = the game's normal speed.",
                    new AcceptableValueRange<float>(1f, 3f)));

            Chains.Bind(Config);
            SceneManager.sceneLoaded += (scene, mode) => Chains.OnSceneLoaded(scene, mode);
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo(Name + " " + Version + " loaded.");
        }
    }
}
