/*
 * Works in two passes that share three static tables keyed by Unity objects. OnSceneLoaded runs
 * when a map scene loads: it records poses and anchors relative to the scene root and saves each
 * joint's break limits. Settle, started by the travel patch, freezes the bodies while the map
 * moves, then replays those records, damps the bodies briefly and hands the limits back through
 * Restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FasterTransitions
{
    // Chains (and any other jointed thing on a map) swinging around when a new map appears.
    // Each joint's build-time pose is recorded when the map loads and put back once the map
    // has arrived, with extra drag for a moment so the parts start at rest.
    internal static class Chains
    {
        /// <summary>
        /// Null until Bind runs; both entry points treat null as off.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Measured in game time (Time.time), so it stretches or shrinks with the time scale.
        /// </summary>
        private const float DampFor = 1.5f;
        private const float DampDrag = 20f;

        /// <summary>
        /// Pose per body relative to its scene root, written once by Note and never overwritten, so
        /// a later load cannot replace the build-time pose with a swung one.
        /// </summary>
        private static readonly Dictionary<Rigidbody, Pose> built = new Dictionary<Rigidbody, Pose>();
        /// <summary>
        /// Original break force (x) and torque (y); an entry present means the joint is currently
        /// forced unbreakable.
        /// </summary>
        private static readonly Dictionary<Joint, Vector2> breaks = new Dictionary<Joint, Vector2>();
        /// <summary>
        /// For a joint with no connected body, the world-space connected anchor is stored relative
        /// to the root so it can follow the moved map.
        /// </summary>
        private static readonly Dictionary<Joint, Anchors> anchors = new Dictionary<Joint, Anchors>();

        struct Anchors { public Vector3 LocalAnchor, ConnectedAnchor; public Transform Root; }
        struct Pose { public Transform Root; public Vector3 Pos; public Quaternion Rot; }

        public static void Bind(ConfigFile config)
        {
            Enabled = config.Bind("Transitions", "SettleChains", true,
                "Chains and other jointed map parts start at rest when a new map arrives (the game makes them swing wildly).");
        }

        // Record each joint's build-time offsets here; Settle puts every body back there
        // once the map has arrived.
        public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (mode != LoadSceneMode.Additive) return;
            if (Enabled == null || !Enabled.Value || MatchmakingHandler.IsNetworkMatch) return;

            // Destroyed Unity objects compare equal to null but keep their slot, so dead keys are
            // gathered first and removed afterwards, because removing during enumeration would
            // throw.
            var dead = new List<Rigidbody>();
            foreach (var body in built.Keys) if (body == null) dead.Add(body);
            foreach (var body in dead) built.Remove(body);
            var gone = new List<Joint>();
            foreach (var j in breaks.Keys) if (j == null) gone.Add(j);
            foreach (var j in anchors.Keys) if (j == null) gone.Add(j);
            foreach (var j in gone) { breaks.Remove(j); anchors.Remove(j); }

            // Hold the joints unbreakable until the bodies have come to rest.
            var bodies = new List<Rigidbody>();
            var joints = new List<Joint>();
            foreach (var root in scene.GetRootGameObjects())
            {
                foreach (var joint in root.GetComponentsInChildren<Joint>(true))
                {
                    joints.Add(joint);
                    // First saved limits win, so a joint that is already unbreakable never records
                    // infinity as its original.
                    if (!breaks.ContainsKey(joint)) breaks[joint] = new Vector2(joint.breakForce, joint.breakTorque);
                    // Example: a free joint anchored at world (10, 2) under a root at (8, 0), with
                    // no rotation or scale, is stored as (2, 2), and Settle turns that back into
                    // the root's new position plus (2, 2).
                    anchors[joint] = new Anchors { LocalAnchor = joint.anchor,
                        ConnectedAnchor = joint.connectedBody == null ? root.transform.InverseTransformPoint(joint.connectedAnchor) : joint.connectedAnchor,
                        Root = root.transform };
                    joint.breakForce = float.PositiveInfinity;
                    joint.breakTorque = float.PositiveInfinity;

                    var body = joint.GetComponent<Rigidbody>();
                    Note(root.transform, body);
                    if (body != null) bodies.Add(body);
                    if (joint.connectedBody != null && joint.connectedBody.transform.IsChildOf(root.transform))
                    { Note(root.transform, joint.connectedBody); bodies.Add(joint.connectedBody); }
                }
            }

            var gm = GameManager.Instance;
            if (joints.Count > 0 && gm != null) gm.StartCoroutine(HoldUntilTrip(bodies, joints));
        }

        private static IEnumerator HoldUntilTrip(List<Rigidbody> bodies, List<Joint> joints)
        {
            // Zeroes velocities every physics step while any listed body is still dynamic; the
            // loop ends when all are kinematic or gone, or after five real seconds.
            float giveUpAt = Time.realtimeSinceStartup + 5f;
            while (Time.realtimeSinceStartup < giveUpAt
                && bodies.Exists(b => b != null && !b.isKinematic))
            { Still(bodies); yield return new WaitForFixedUpdate(); }
            yield return new WaitForSecondsRealtime(DampFor);
            Restore(joints);
        }

        private static void Restore(List<Joint> joints)
        {
            foreach (var j in joints)
            {
                // Joints with no saved entry are skipped, so a second Restore for the same joint
                // does nothing.
                if (j == null || !breaks.TryGetValue(j, out var b)) continue;
                j.breakForce = b.x; j.breakTorque = b.y;
                breaks.Remove(j);
            }
        }

        private static void Note(Transform root, Rigidbody r)
        {
            if (r == null || built.ContainsKey(r)) return;
            // Stored relative to the root, so moving the whole map still gives back the body's
            // build-time place.
            built[r] = new Pose { Root = root,
                Pos = root.InverseTransformPoint(r.transform.position),
                Rot = Quaternion.Inverse(root.rotation) * r.transform.rotation };
        }

        public static IEnumerator Settle(GameObject map, Func<bool> landed)
        {
            if (map == null) yield break;

            // A jointless map has nothing to rehome; leave it (and the timing) alone.
            var bodies = new List<Rigidbody>();
            // Each body is taken once, and a connected body outside this map is skipped so no
            // other object is moved.
            foreach (var joint in map.GetComponentsInChildren<Joint>(true))
            {
                var r = joint.GetComponent<Rigidbody>();
                if (r != null && !bodies.Contains(r)) bodies.Add(r);
                if (joint.connectedBody != null && !bodies.Contains(joint.connectedBody)
                    && joint.connectedBody.transform.IsChildOf(map.transform))
                    bodies.Add(joint.connectedBody);
            }
            if (bodies.Count == 0) yield break;

            var joints = new List<Joint>(map.GetComponentsInChildren<Joint>(true));

            // Hold every joint unbreakable while the map travels.
            foreach (var joint in joints)
            {
                if (!breaks.ContainsKey(joint)) breaks[joint] = new Vector2(joint.breakForce, joint.breakTorque);
                joint.breakForce = float.PositiveInfinity;
                joint.breakTorque = float.PositiveInfinity;
            }

            // Holds the bodies still until the travel coroutine reports landing, the map is
            // destroyed, or thirty real seconds pass.
            float giveUpAt = Time.realtimeSinceStartup + 30f;
            while (map != null && !landed() && Time.realtimeSinceStartup < giveUpAt)
            { Still(bodies); yield return new WaitForFixedUpdate(); }
            // If the map was destroyed its joints are now null keys, which the cleanup in the next
            // OnSceneLoaded removes.
            if (map == null) yield break;

            int broken = 0;
            foreach (var joint in joints) if (joint == null) broken++;
            if (broken > 0) Plugin.Log.LogInfo("Settle: " + broken + " joint(s) broke while the map arrived.");

            foreach (var body in bodies)
                if (body != null && built.TryGetValue(body, out var p) && p.Root != null)
                { body.position = body.transform.position = p.Root.TransformPoint(p.Pos);
                  body.rotation = body.transform.rotation = p.Root.rotation * p.Rot; }
            foreach (var joint in joints)
                if (joint != null && anchors.TryGetValue(joint, out var a))
                { joint.autoConfigureConnectedAnchor = false;
                  joint.anchor = a.LocalAnchor;
                  joint.connectedAnchor = joint.connectedBody == null && a.Root != null ? a.Root.TransformPoint(a.ConnectedAnchor) : a.ConnectedAnchor;
                  anchors.Remove(joint); }

            // Kept in arrays matching bodies by index so each body gets its own drag back;
            // destroyed bodies are skipped on the way out.
            var drag = new float[bodies.Count];
            var angular = new float[bodies.Count];
            for (int i = 0; i < bodies.Count; i++)
                if (bodies[i] != null) { drag[i] = bodies[i].drag; angular[i] = bodies[i].angularDrag;
                    bodies[i].drag = DampDrag; bodies[i].angularDrag = DampDrag; }

            Still(bodies);
            // Example: at a time scale of 0.5, the 1.5 seconds of damping last three real seconds.
            float end = Time.time + DampFor;
            while (map != null && Time.time < end) yield return new WaitForFixedUpdate();

            for (int i = 0; i < bodies.Count; i++)
                if (bodies[i] != null) { bodies[i].drag = drag[i]; bodies[i].angularDrag = angular[i]; }

            Restore(joints);
        }

        private static void Still(List<Rigidbody> bodies)
        {
            foreach (var b in bodies)
                if (b != null && !b.isKinematic && b.gameObject.activeInHierarchy)
                { b.velocity = Vector3.zero; b.angularVelocity = Vector3.zero; }
        }
    }
}
