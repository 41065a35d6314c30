/*
 * Wraps the game's travel coroutine for an arriving map so that Chains.Settle runs beside it and
 * learns from a shared flag when the travel has finished.
 */
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace FasterTransitions
{
    [HarmonyPatch(typeof(GameManager), "PrepareMapForTravel")]
    static class SettlePatch
    {
        static void Postfix(GameManager __instance, GameObject map, bool comingIn, ref IEnumerator __result)
        {
            if (!comingIn || Chains.Enabled == null || !Chains.Enabled.Value) return;
            // Then steps through the original enumerator itself, so the original is not run twice
            // and its timing stays the same.
            __result = Then(__instance, __result, map);
        }

        // Starts the settling beside the original travel coroutine and tells it when the
        // original has finished, i.e. when the map has landed.
        static IEnumerator Then(GameManager gm, IEnumerator original, GameObject map)
        {
            bool done = false;
            if (gm != null && !MatchmakingHandler.IsNetworkMatch)
                gm.StartCoroutine(Chains.Settle(map, () => done));
            while (original.MoveNext()) yield return original.Current;
            done = true;
        }
    }
}
