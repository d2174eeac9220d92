/*
 * Replaces the bot firearm's friendly-fire test. The prefix sets the result from
 * PlayerBotManagerExtended.TryToHitEnemy for the bot's agent and returns false, so the game's own
 * test never runs.
 */
using BetterBots.Managers;
using HarmonyLib;
using Player;
using UnityEngine;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerBotActionUseFirearm))]
    partial class Patch_PlayerBotActionUseFirearm
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(PlayerBotActionUseFirearm.TestFriendlyFire))]
        static bool Pre_TestFriendlyFire(PlayerBotActionUseFirearm __instance, ref bool __result)
        {
            __result = PlayerBotManagerExtended.TryToHitEnemy(__instance.m_agent, out _, out _);
            return false;
        }
    }
}
