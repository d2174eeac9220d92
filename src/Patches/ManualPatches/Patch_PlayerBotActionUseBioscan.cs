/*
 * Forces VerifyScanner to succeed for exit-puzzle bioscans; the result is left alone when no
 * bioscan is set or the scan is not an exit puzzle.
 */
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerBotActionUseBioscan))]
    class Patch_PlayerBotActionUseBioscan
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerBotActionUseBioscan.VerifyScanner))]
        static void Post_VerifyScanner(PlayerBotActionUseBioscan __instance, ref bool __result)
        {
            if (__instance.m_desc.Bioscan == null)
                return;

            if (__instance.m_desc.Bioscan.IsExitPuzzle)
                __result = true;
        }
    }
}
