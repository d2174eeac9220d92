/*
 * Makes CanGoFaster return true for exit scans, whatever the occupier count; other scans run the
 * original check.
 */
using ChainedPuzzles;
using HarmonyLib;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(CP_PlayerScanner))]
    class Patch_CPPlayerScanner
    {
        [HarmonyPrefix]
        [HarmonyPatch(typeof(CP_PlayerScanner), nameof(CP_PlayerScanner.CanGoFaster))]
        static bool Prefix_CanGoFaster(CP_PlayerScanner __instance, int nrOccupiers, ref bool __result)
        {
            var isExit = __instance.IsExitScan;
            if (isExit)
            {
                __result = true;
                return false;
            }
            return true;
        }
    }
}
