/*
 * On the host with improved aim enabled, points the shotgun owner's look direction and muzzle at
 * the direction TryToHitEnemy returns, before Fire runs.
 */
using BetterBots.Managers;
using Gear;
using HarmonyLib;
using UnityEngine;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(ShotgunSynced))]
    internal class Patch_ShotgunSynced
    {
        [HarmonyPrefix]
        [HarmonyPatch("Fire")]
        static void Pre_Fire(ShotgunSynced __instance)
        {
            // The hit check runs last, so it is skipped off the host or with aim disabled.
            if (SNetwork.SNet.IsMaster && ConfigurationPluginManager.BetterBotsAimBot &&
                PlayerBotManagerExtended.TryToHitEnemy(__instance.Owner, out Vector3 dir, out _))
            {
                __instance.Owner.TargetLookDir = dir;
                __instance.MuzzleAlign.forward = dir.normalized;
            }
        }
    }
}
