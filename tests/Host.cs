/*
 * The host's part for the tests: loads the game's stand-in, the companion stand-in and the plug-in
 * once, as the loader does, over a fresh config file, and keeps all that the console prints. The
 * tests share that one world, so they run one at a time.
 */
using System;
using System.Collections;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using FasterTransitions;
using StickRounds;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public static readonly StringWriter Output = new StringWriter();
    public static readonly string ConfigPath = Path.GetFullPath(Path.Combine("config", Plugin.Guid + ".cfg"));
    public static readonly GameManager Game;

    static Host()
    {
        Console.SetOut(Output);
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        Game = new GameObject("Game").AddComponent<GameManager>();
        Load<RoundsPlugin>("stickfight.stickrounds");
        Load<Plugin>(Plugin.Guid);
    }

    public static void Load() { }

    private static void Load<T>(string guid) where T : BaseUnityPlugin =>
        Chainloader.PluginInfos[guid] = new PluginInfo { Instance = new GameObject(guid).AddComponent<T>() };

    // Runs the end of a round onto the given map, calling halfway(map) once the arriving map is
    // half its way in, and gives the simulated seconds it took; then lets two more seconds pass.
    public static float Round(string scene, Action<GameObject> halfway = null)
    {
        bool over = false, called = false;
        GameObject leaving = Game.currentMap;
        float start = Time.realtimeSinceStartup;
        Game.StartCoroutine(Then(Game.NextRound(scene), () => over = true));
        bool ended = Engine.RunUntil(() =>
        {
            float height = Game.currentMap.transform.position.y;
            if (!called && Game.currentMap != leaving && height > -20f && height < -1f) { halfway?.Invoke(Game.currentMap); called = true; }
            return over;
        }, 30f);
        Assert.True(ended, "The round did not end.");
        float took = Time.realtimeSinceStartup - start;
        Engine.RunUntil(() => false, 2f);
        return took;
    }

    private static IEnumerator Then(IEnumerator round, Action done)
    {
        yield return round;
        done();
    }
}
