/*
 * Postfixes that force WantsCrouch and HasTwitcherNearby to report false for bots whose
 * BotRecorder has SneakingRestricted set. Bots without a recorder keep the original answer.
 */
using BetterBots.Components;
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerAIBot))]
    class Patch_PlayerAIBot
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerAIBot.WantsCrouch))]
        static void Post_WantsToCrouch(PlayerAIBot __instance, ref bool __result)
        {
            // The component is looked up on every call, so a recorder added later is picked up
            // without extra setup.
            var recorder = __instance.Agent.gameObject.GetComponent<BotRecorder>();
            if (recorder != null && recorder.SneakingRestricted)
                __result = false;
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerAIBot.HasTwitcherNearby))]
        static void Post_HasTwitcherNearby(PlayerAIBot __instance, ref bool __result)
        {
            var recorder = __instance.Agent.gameObject.GetComponent<BotRecorder>();
            if (recorder != null && recorder.SneakingRestricted)
                __result = false;
        }
    }
}
