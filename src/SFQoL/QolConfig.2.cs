using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace SFQoL
{
    // Config helpers shared by the features, for keeping their names and sections in one place.
    internal static class QolConfig
    {
        public static ConfigEntry<bool> Enabled(ConfigFile config, string section, string description)
        {
            // Every feature uses the key "Enabled" under its own section, defaulting to on.
            return config.Bind(section, "Enabled", true, description);
        }

        // Orphaned entries are the ones ConfigurationManager lists as "unknown".
        private static Dictionary<ConfigDefinition, string> Orphans(ConfigFile config)
        {
            // Read through Traverse because the property isn't public; this returns the live
            // dictionary, so changes to it show in the config.
            return Traverse.Create(config).Property("OrphanedEntries").GetValue<Dictionary<ConfigDefinition, string>>();
        }

        public static string Old(ConfigFile config, string section, string key)
        {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            string v;
            // Null both when the entry was never orphaned and when the dictionary couldn't be
            // read.
            return o != null && o.TryGetValue(new ConfigDefinition(section, key), out v) ? v : null;
        }

        public static void SetOld(ConfigFile config, string section, string key, string value)
        {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            if (o != null) o[new ConfigDefinition(section, key)] = value;
        }

        // Writing an orphaned entry only changes the value in memory; save() is what writes the file.
        public static void DropOld(ConfigFile config)
        {
            Dictionary<ConfigDefinition, string> o = Orphans(config);
            // Skips the save when there is nothing to drop, so the file isn't rewritten on every
            // start.
            if (o == null || o.Count == 0) return;
            o.Clear();
            config.Save();
        }
    }
}
