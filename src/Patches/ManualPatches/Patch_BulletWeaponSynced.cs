/*
 * A prefix on BulletWeaponSynced.Fire, active only on the master and when BetterBotsAimBot is
 * enabled. When TryToHitEnemy yields a point, the owner's look direction and the muzzle are turned
 * toward it before the original fires.
 */
using BetterBots.Managers;
using Gear;
using HarmonyLib;
using SNetwork;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(BulletWeaponSynced))]
    class Patch_BulletWeaponSynced
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(BulletWeaponSynced.Fire))]
        static void Pre_Fire(BulletWeaponSynced __instance)
        {
            if (!SNet.IsMaster)
                return;

            if (!ConfigurationPluginManager.BetterBotsAimBot)
                return;

            if (PlayerBotManagerExtended.TryToHitEnemy(__instance.Owner, out var point, out _))
            {
                __instance.Owner.TargetLookDir = point;
                __instance.MuzzleAlign.forward = point.normalized;
            }
        }
    }
}
