/*
 * A prefix on BulletWeapon.BulletHit that can skip the original hit handling. It does so for bot
 * shots, and for all shots when BetterBotsHumanFF is off, whenever the ray hit an object in the
 * enemy-projectile-explosion target mask. In that case the caller is still told the hit succeeded.
 * Human shots while BetterBotsHumanFF is on always run the original.
 */
using BetterBots.Managers;
using Gear;
using HarmonyLib;
using UnityEngine;
using static Weapon;

namespace BetterBots.Patches.ManualPatches
{
    /// <summary>
    /// Asks Harmony to order this patch ahead of the patches registered under that id.
    /// </summary>
    [HarmonyPatch(typeof(BulletWeapon))]
    [HarmonyBefore("Dinorush.ExtraWeaponCustomization")]
    class Patch_BulletWeapon
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(BulletWeapon.BulletHit))]
        static bool Pre_BulletHit(ref WeaponHitData weaponRayData, bool doDamage, bool allowDirectionalBonus, ref bool __result)
        {
            if (weaponRayData.owner == null)
                return true;

            if (ConfigurationPluginManager.BetterBotsHumanFF && !weaponRayData.owner.Owner.IsBot)
                return true;

            // After the checks above, noFriendlyFire always ends true for a non-null owner; the
            // earlier condition never sets it true.
            bool noFriendlyFire = false;
            if (!doDamage || !allowDirectionalBonus || weaponRayData.vfxBulletHit != null)
            {
                noFriendlyFire = false;
            }

            if (!ConfigurationPluginManager.BetterBotsHumanFF)
                noFriendlyFire = true;

            if (weaponRayData.owner.Owner.IsBot)
                noFriendlyFire = true;

            if(!noFriendlyFire)
                return true;

            // Every link of the chain is null-checked, because a ray may carry no collider.
            if (weaponRayData.rayHit.collider != null && weaponRayData.rayHit.collider.gameObject != null && weaponRayData.rayHit.collider.gameObject.IsInLayerMask(LayerManager.MASK_ENEMY_PROJECTILE_EXPLOSION_TARGETS))
            {
                // Returning false skips the original, so __result supplies its return value as
                // true.
                __result = true;
                return false;
            }
            return true;
        }
    }
}
