/*
 * Helpers for BepInEx config files. Besides the per-section Enabled switch, they work on the
 * file's orphaned entries: values read from disk that no current Bind claims. Harmony's Traverse
 * reaches this non-public table. Every helper treats a missing table as empty, and the dropping
 * helpers save the file only after removing something.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace SFQoL
{
    // Config helpers: one Enabled switch per section, and reading, setting and dropping the
    // config file's orphaned (retired) entries.
    internal static class QolConfig
    {
        public static ConfigEntry<bool> Enabled(ConfigFile config, string section, string description)
        {
            return config.Bind(section, "Enabled", true, description);
        }

        // The config file's orphan table, reached through its non-public property.
        private static Dictionary<ConfigDefinition, string> Orphans(ConfigFile config)
        {
            return Traverse.Create(config).Property("OrphanedEntries").GetValue<Dictionary<ConfigDefinition, string>>();
        }

        // A retired setting's stored value, or null.
        public static string Old(ConfigFile config, string section, string key)
        {
            var o = Orphans(config);
            string raw;
            return o != null && o.TryGetValue(new ConfigDefinition(section, key), out raw) ? raw : null;
        }

        public static void SetOld(ConfigFile config, string section, string key, string value)
        {
            var o = Orphans(config);
            // The value then stays in the orphan table, so it is written out on the next save
            // without binding a setting for it.
            if (o != null) o[new ConfigDefinition(section, key)] = value;
        }

        public static void DropOld(ConfigFile config)
        {
            var o = Orphans(config);
            // The early return avoids rewriting the file when there is nothing to clear.
            if (o == null || o.Count == 0) return;
            o.Clear();
            config.Save();
        }

        // Drops every orphaned entry outside the given sections, saving only if any went.
        public static void DropOld(ConfigFile config, params string[] keep)
        {
            var o = Orphans(config);
            if (o == null || o.Count == 0) return;
            var drop = new List<ConfigDefinition>();
            // Example: with keep = {"Transitions"}, an orphan in section "Old" is removed and one
            // in "Transitions" stays.
            foreach (var d in o.Keys) if (Array.IndexOf(keep, d.Section) < 0) drop.Add(d);
            if (drop.Count == 0) return;
            foreach (var d in drop) o.Remove(d);
            config.Save();
        }
    }
}
