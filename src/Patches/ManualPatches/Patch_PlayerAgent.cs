/*
 * Attaches a BotRecorder to each bot-owned agent after PlayerAgent.Setup. Human agents are
 * skipped.
 */
using BetterBots.Components;
using BetterBots.Utils;
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerAgent))]
    class Patch_PlayerAgent
    {
        const bool m_recordBot = true;

        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerAgent.Setup))]
        static void PostSetup(PlayerAgent __instance)
        {
            if (!__instance.Owner.IsBot)
                return;

            // Setup can run again on the same agent, so this check keeps a second recorder from
            // being added.
            if (__instance.gameObject.GetComponent<BotRecorder>() != null)
                return;

            __instance.gameObject.AddComponent<BotRecorder>();
            BBLog.Message("BotRecoder Setup for " + __instance.Owner.NickName);
        }
    }
}
