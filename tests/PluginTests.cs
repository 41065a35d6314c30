/*
 * Loads the plug-in through Host and checks its defaults in the fresh config file, a patch on each
 * of three map coroutines and the console's report.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FasterTransitions;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadingWritesTheSettingsPatchesTheCoroutinesAndLogs()
    {
        // Calling this forces Host's static constructor to run, so loading has happened before the
        // file is read.
        Host.Load();
        string config = File.ReadAllText(Host.ConfigPath);
        Assert.Contains("Speed = 1.5", config);
        Assert.Contains("SettleChains = True", config);

        string log = Host.Output.ToString();
        foreach (var name in new[] { "StartMapSequence", "RemoveMap", "PrepareMapForTravel" })
        {
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType.Name.StartsWith("<" + name + ">"));
            Assert.Matches("<" + name + @">d__\d+: [1-9]\d* wait\(s\), [1-9]\d* rate\(s\) sped up\.", log);
        }
        Assert.Contains("Faster Transitions 1.0.1 loaded.", log);
    }
}
