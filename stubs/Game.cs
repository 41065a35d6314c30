/*
 * Stand-in for the game that loads the plug-in, not the game: the classes that the plug-in names,
 * with the members that it, the example and the tests use, and two maps as its levels. Its
 * coroutines wait with literal real-time waits and move by Time.unscaledDeltaTime times a
 * constant, the shapes that the plug-in's transpiler looks for. The methods that the plug-in
 * patches are kept from being inlined, so that the patches take effect.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace InControl
{
    public class InputDevice { }
}

public static class MatchmakingHandler
{
    public static bool IsNetworkMatch;
}

// Slides a map in: it rises past its place for duration seconds, then settles for duration2.
public class CodeStateAnimation : MonoBehaviour
{
    public float duration = 1f, duration2 = 0.5f;

    public IEnumerator Play(Transform map)
    {
        Vector3 place = map.position;
        map.position = place + Vector3.down * 20f;
        yield return GameManager.Slide(map, place + new Vector3(0f, 1f, 0f), duration);
        yield return GameManager.Slide(map, place, duration2);
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool stillInMenu = true;

    public float movePlayerTime = 1f;
    public CodeStateAnimation mapAnimation;
    public GameObject currentMap, players;

    private void Awake()
    {
        Instance = this;
        currentMap = new GameObject("Opening map");
        mapAnimation = gameObject.AddComponent<CodeStateAnimation>();
        players = new GameObject("Players");
        Levels.Register();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartMatch()
    {
        stillInMenu = false;
        mapAnimation.StartCoroutine(mapAnimation.Play(currentMap.transform));
        players.transform.position = new Vector3(0f, 30f, 0f);
        StartCoroutine(Slide(players.transform, Vector3.zero, movePlayerTime));
    }

    // The end of a round: the slow motion after the last kill wears off, the old map leaves, and
    // the next one is loaded as an additive scene and brought in.
    public IEnumerator NextRound(string map)
    {
        yield return StartCoroutine(RemoveMap());
        currentMap = SceneManager.LoadScene(map, LoadSceneMode.Additive).GetRootGameObjects()[0];
        yield return StartCoroutine(StartMapSequence());
    }

    private IEnumerator RemoveMap()
    {
        Time.timeScale = 0.25f;
        while (Time.timeScale < 1f)
        {
            Time.timeScale = Mathf.MoveTowards(Time.timeScale, 1f, Time.unscaledDeltaTime * 0.75f);
            yield return null;
        }
        yield return new WaitForSecondsRealtime(1f);
        yield return StartCoroutine(PrepareMapForTravel(currentMap, false));
        Destroy(currentMap);
    }

    private IEnumerator StartMapSequence()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        yield return StartCoroutine(PrepareMapForTravel(currentMap, true));
        players.transform.position = new Vector3(0f, 15f, 0f);
        while (Vector3.Distance(players.transform.position, Vector3.zero) > 0f)
        {
            players.transform.position = Vector3.MoveTowards(players.transform.position, Vector3.zero, Time.unscaledDeltaTime * 30f);
            yield return null;
        }
    }

    // Maps land at the origin, coming up from below, and leave downwards.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator PrepareMapForTravel(GameObject map, bool comingIn)
    {
        Transform root = map.transform;
        Vector3 to = comingIn ? Vector3.zero : Vector3.down * 40f;
        if (comingIn) root.position = Vector3.down * 40f;
        yield return new WaitForSecondsRealtime(0.25f);
        while (Vector3.Distance(root.position, to) > 0f)
        {
            root.position = Vector3.MoveTowards(root.position, to, Time.unscaledDeltaTime * 40f);
            yield return null;
        }
    }

    internal static IEnumerator Slide(Transform moving, Vector3 to, float seconds)
    {
        float speed = Vector3.Distance(moving.position, to) / seconds;
        while (Vector3.Distance(moving.position, to) > 0f)
        {
            moving.position = Vector3.MoveTowards(moving.position, to, speed * Time.unscaledDeltaTime);
            yield return null;
        }
    }
}

// The game's levels, standing for its map scenes: what each one holds.
public static class Levels
{
    public static void Register()
    {
        SceneManager.BuildSettings["Plain"] = Plain;
        SceneManager.BuildSettings["Chain"] = Chain;
    }

    // No joints: a loose crate.
    private static void Plain()
    {
        var crate = new GameObject("Crate");
        crate.AddComponent<Rigidbody>();
        crate.transform.SetParent(new GameObject("Plain map").transform);
    }

    // Built away from where maps land, and turned: three links hanging from a free joint.
    private static void Chain()
    {
        var root = new GameObject("Chain map").transform;
        root.position = new Vector3(12f, 5f, 0f);
        root.rotation = Quaternion.Euler(0f, 0f, 30f);
        Rigidbody above = null;
        for (int i = 1; i <= 3; i++)
        {
            var link = new GameObject("Link " + i);
            link.transform.SetParent(root);
            link.transform.localPosition = new Vector3(0f, -i, 0f);
            link.transform.localRotation = Quaternion.Euler(0f, 0f, 5f * i);
            var body = link.AddComponent<Rigidbody>();
            body.drag = 0.1f * i;
            var joint = link.AddComponent<Joint>();
            joint.anchor = new Vector3(0f, 0.5f, 0f);
            joint.connectedBody = above;
            joint.connectedAnchor = above == null ? root.TransformPoint(new Vector3(0f, -0.5f, 0f)) : new Vector3(0f, -0.5f, 0f);
            joint.breakForce = 400f + i;
            joint.breakTorque = 200f + i;
            above = body;
        }
    }
}
