/*
 * Plays the host's part and no more: creates the game, loads the plug-in as the loader does,
 * starts a match, then runs the end of a round that brings in the chain map, knocking a link while
 * the map travels as the physics would, and prints what came of it.
 */
using System;
using System.Collections;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using FasterTransitions;
using UnityEngine;
using UnityEngine.SceneManagement;

var game = new GameObject("Game").AddComponent<GameManager>();
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Chainloader.PluginInfos[Plugin.Guid] = new PluginInfo { Instance = plugin };
Console.WriteLine("Settings: " + plugin.Config.ConfigFilePath);

game.StartMatch();
Console.WriteLine($"Match start: players move in {game.movePlayerTime:F3} s, the map slides in {game.mapAnimation.duration:F3} s then {game.mapAnimation.duration2:F3} s");
Engine.RunUntil(() => false, 2f);

GameObject map = null;
Rigidbody[] links = null;
Vector3[] built = null;
float[] turned = null;
SceneManager.sceneLoaded += (scene, mode) =>
{
    map = scene.GetRootGameObjects()[0];
    links = map.GetComponentsInChildren<Rigidbody>(true);
    built = links.Select(l => map.transform.InverseTransformPoint(l.position)).ToArray();
    turned = links.Select(l => Quaternion.Angle(map.transform.rotation, l.rotation)).ToArray();
};

bool over = false, knocked = false;
IEnumerator Round() { yield return game.StartCoroutine(game.NextRound("Chain")); over = true; }
float start = Time.realtimeSinceStartup;
game.StartCoroutine(Round());
while (!over)
{
    Engine.Step();
    float height = map == null ? 0f : map.transform.position.y;
    if (!knocked && height > -20f && height < -1f)
    {
        links[1].velocity = new Vector3(6f, 0f, 0f);
        links[1].angularVelocity = new Vector3(0f, 0f, 10f);
        knocked = true;
    }
}
Console.WriteLine($"End of round: {Time.realtimeSinceStartup - start:F2} simulated seconds");

Engine.RunUntil(() => false, 2f);
for (int i = 0; i < links.Length; i++)
    Console.WriteLine($"{links[i].name}: built at {built[i]} turned {turned[i]:F1}°, landed at {map.transform.InverseTransformPoint(links[i].position)} turned {Quaternion.Angle(map.transform.rotation, links[i].rotation):F1}° from the map's root");
