/*
 * After each CheckLoudTransition, records in PlayerBotManagerExtended.HasLoudStateEnter whether
 * the new drama state is one of four loud states. Every other state resets the flag to false.
 */
using BetterBots.Managers;
using HarmonyLib;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(DramaManager))]
    class Patch_DramaManager
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(DramaManager.CheckLoudTransition))]
        static void PostCheckLoudTransition(DRAMA_State newState)
        {
            var hasLoudstateEnter = false;
            // The four listed states fall through to the same assignment; every other state leaves
            // the flag false.
            switch (newState)
            {
                case DRAMA_State.Encounter:
                case DRAMA_State.Combat:
                case DRAMA_State.Survival:
                case DRAMA_State.IntentionalCombat:
                    hasLoudstateEnter = true;
                    break;
            }
            PlayerBotManagerExtended.HasLoudStateEnter = hasLoudstateEnter;
        }
    }
}
