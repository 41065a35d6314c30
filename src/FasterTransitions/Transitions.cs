using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace FasterTransitions
{
    // The coroutines between two maps. Each realtime wait in them has its length divided by Speed, and each rate scaled by the unscaled frame time is multiplied by it.
    [HarmonyPatch]
    static class CoroutinePatch
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (string name in new string[] { "StartMapSequence", "RemoveMap", "PrepareMapForTravel" })
            {
                MethodInfo method = AccessTools.Method(typeof(GameManager), name);
                // Coroutines are patched on their compiled MoveNext, where the wait and rate
                // constants are found.
                MethodInfo mover = method == null ? null : AccessTools.EnumeratorMoveNext(method);
                if (mover != null) yield return mover;
                else Plugin.Log.LogWarning("Couldn't find GameManager." + name);
            }
        }

        static readonly ConstructorInfo waitCtor = AccessTools.Constructor(typeof(WaitForSecondsRealtime), new Type[] { typeof(float) });
        static readonly MethodInfo waitCall = AccessTools.Method(typeof(Speed), "Wait");
        static readonly MethodInfo rateCall = AccessTools.Method(typeof(Speed), "Rate");
        static readonly MethodInfo unscaledDelta = AccessTools.PropertyGetter(typeof(Time), "unscaledDeltaTime");

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            int waits = 0, rates = 0;
            // No jump targets move, since each insert lands just past the instruction it belongs to.
            for (int i = 0; i < code.Count - 1; i++)
            {
                // Only literal constants are matched, so a length or rate held in a variable or
                // field keeps its normal speed.
                if (code[i].opcode != OpCodes.Ldc_R4) continue;
                CodeInstruction after = code[i + 1];

                // `new WaitForSecondsRealtime(5f)`
                if (after.opcode == OpCodes.Newobj && (after.operand as ConstructorInfo) == waitCtor)
                {
                    // The call goes between the constant and its use, so the constant is passed
                    // through Speed before the constructor or multiply takes it.
                    code.Insert(i + 1, new CodeInstruction(OpCodes.Call, waitCall));
                    waits++;
                    // Steps over the inserted call so it isn't checked again.
                    i++;
                }
                // `Time.unscaledDeltaTime * rate`
                else if (i > 0 && after.opcode == OpCodes.Mul && code[i - 1].Calls(unscaledDelta))
                {
                    code.Insert(i + 1, new CodeInstruction(OpCodes.Call, rateCall));
                    rates++;
                    i++;
                }
            }
            // A count of zero in the log means the game's code no longer matches these patterns.
            Plugin.Log.LogInfo(original.DeclaringType.Name + ": " + waits + " wait(s), " + rates + " rate(s) sped up.");
            return code;
        }
    }

    // Sliding the opening map in and moving the players there: both durations are divided by Speed.
    [HarmonyPatch(typeof(GameManager), "StartMatch")]
    static class StartMatchPatch
    {
        // Keyed by instance id rather than held in a field, so neither map keeps an object of the game's alive.
        static readonly Dictionary<int, float[]> original = new Dictionary<int, float[]>();

        static float[] Original(UnityEngine.Object o, params float[] values)
        {
            float[] saved;
            // The first value seen is kept as the base, so each match divides the game's value
            // rather than one already shortened.
            if (!original.TryGetValue(o.GetInstanceID(), out saved)) { saved = values; original[o.GetInstanceID()] = saved; }
            return saved;
        }

        static void Prefix(GameManager __instance)
        {
            float speed = Speed.Current;
            float[] move = Original(__instance, __instance.movePlayerTime);
            // Rebuilt from the base each match, so a speed change takes effect on the next start
            // without building up.
            __instance.movePlayerTime = move[0] / speed;

            CodeStateAnimation slide = __instance.mapAnimation;
            if (slide != null)
            {
                float[] rollin = Original(slide, slide.duration, slide.duration2);
                slide.duration = rollin[0] / speed;
                slide.duration2 = rollin[1] / speed;
            }
        }
    }
}
