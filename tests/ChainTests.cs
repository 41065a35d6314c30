using System.Linq;
using FasterTransitions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ChainTests
{
    // What the physics might do to a chain while its map travels: knocks and turns the middle link.
    private static void Knock(GameObject map)
    {
        // Index 1 is Link 2, because the links are the root's children in build order and the root
        // has no body.
        var link = map.GetComponentsInChildren<Rigidbody>(true)[1];
        link.velocity = new Vector3(6f, 0f, 0f);
        link.angularVelocity = new Vector3(0f, 0f, 10f);
    }

    /// <summary>
    /// Compares link i with where Levels.Chain put it: localPosition (0, -i, 0) and a 5·i degree
    /// turn about z. For i = 2 that is (0, -2, 0) and 10 degrees.
    /// </summary>
    private static bool AtBuiltPlace(Rigidbody link, int i) =>
        Vector3.Distance(link.transform.localPosition, new Vector3(0f, -i, 0f)) < 1e-3f
        && Quaternion.Angle(link.transform.localRotation, Quaternion.Euler(0f, 0f, 5f * i)) < 0.1f;

    [Fact]
    public void AnArrivingChainLandsAtRestInItsBuiltPlacesWithItsOwnLimitsBack()
    {
        Host.Load();
        Chains.Enabled.Value = true;
        Plugin.SpeedSetting.Value = 2f;
        Host.Round("Chain", Knock);

        var map = Host.Game.currentMap;
        Assert.Equal(Vector3.zero, map.transform.position);
        var links = map.GetComponentsInChildren<Rigidbody>(true);
        var joints = map.GetComponentsInChildren<Joint>(true);
        Assert.Equal(3, links.Length);
        for (int i = 1; i <= 3; i++)
        {
            var link = links[i - 1];
            Assert.True(AtBuiltPlace(link, i), link.name + " is out of place");
            Assert.Equal(Vector3.zero, link.velocity);
            Assert.Equal((0.1f * i, 0.05f), (link.drag, link.angularDrag));
            Assert.Equal((400f + i, 200f + i), (joints[i - 1].breakForce, joints[i - 1].breakTorque));
        }
        // The first joint's connectedAnchor is a world point. It must match the root-local point
        // (0, -0.5, 0) as the landed root places it, not the spot where it was built.
        Assert.True(Vector3.Distance(map.transform.TransformPoint(new Vector3(0f, -0.5f, 0f)), joints[0].connectedAnchor) < 1e-3f);
    }

    [Fact]
    public void SettlingStandsAsideOffOrOnlineCountsBrokenJointsAndLeavesJointlessMapsAlone()
    {
        Host.Load();
        foreach (bool online in new[] { false, true })
        {
            Chains.Enabled.Value = online;
            MatchmakingHandler.IsNetworkMatch = online;
            Host.Round("Chain", Knock);
            var map = Host.Game.currentMap;
            // With settling off, or on but in a network match, the knock stays and the built break
            // limits are unchanged.
            Assert.False(AtBuiltPlace(map.GetComponentsInChildren<Rigidbody>(true)[1], 2));
            Assert.Equal(new[] { 401f, 402f, 403f }, map.GetComponentsInChildren<Joint>(true).Select(j => j.breakForce));
        }
        MatchmakingHandler.IsNetworkMatch = false;
        Chains.Enabled.Value = true;

        int logged = Host.Output.ToString().Length;
        Host.Round("Chain", map => Object.Destroy(map.GetComponentsInChildren<Joint>(true)[2]));
        // Only the log text written after this round is searched.
        Assert.Contains("Settle: 1 joint(s) broke while the map arrived.", Host.Output.ToString().Substring(logged));

        Host.Round("Plain", map => map.GetComponentsInChildren<Rigidbody>(true)[0].velocity = new Vector3(6f, 0f, 0f));
        Assert.Equal(new Vector3(6f, 0f, 0f), Host.Game.currentMap.GetComponentsInChildren<Rigidbody>(true)[0].velocity);

        // A map loaded with no travel gets its limits back shortly after the five-second hold.
        var loose = SceneManager.LoadScene("Chain", LoadSceneMode.Additive).GetRootGameObjects()[0];
        Engine.RunUntil(() => false, 7f);
        Assert.Equal(new[] { 401f, 402f, 403f }, loose.GetComponentsInChildren<Joint>(true).Select(j => j.breakForce));
        Object.Destroy(loose);
    }
}
