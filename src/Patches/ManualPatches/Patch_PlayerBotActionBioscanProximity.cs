/*
 * Forces VerifyScanner to succeed for exit-puzzle bioscans. When no bioscan is set, or the scan is
 * not an exit puzzle, the original result stands.
 */
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerBotActionBioscanProximity))]
    class Patch_PlayerBotActionBioscanProximity
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerBotActionBioscanProximity.VerifyScanner))]
        static void Post_VerifyScanner(PlayerBotActionBioscanProximity __instance, ref bool __result)
        {
            if (__instance.m_desc.Bioscan == null)
                return;

            if (__instance.m_desc.Bioscan.IsExitPuzzle)
                __result = true;
        }
    }
}
