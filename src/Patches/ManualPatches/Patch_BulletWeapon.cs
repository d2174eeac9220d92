using BetterBots.Managers;
using Gear;
using HarmonyLib;
using UnityEngine;
using static Weapon;

namespace BetterBots.Patches.ManualPatches
{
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

            // When human friendly fire is enabled, shots fired by humans keep the game's normal
            // handling.
            if (ConfigurationPluginManager.BetterBotsHumanFF && !weaponRayData.owner.Owner.IsBot)
                return true;

            // After the checks above, flag always ends true for a non-null owner; the earlier
            // condition never sets it true.
            bool flag = false;
            if (!doDamage || !allowDirectionalBonus || weaponRayData.vfxBulletHit != null)
            {
                flag = false;
            }

            if (!ConfigurationPluginManager.BetterBotsHumanFF)
                flag = true;

            if (weaponRayData.owner.Owner.IsBot)
                flag = true;

            if(!flag)
                return true;

            // Hits on colliders in the enemy explosion target layers are reported as handled
            // without running the game code.
            if (weaponRayData.rayHit.collider != null && weaponRayData.rayHit.collider.gameObject != null && weaponRayData.rayHit.collider.gameObject.IsInLayerMask(LayerManager.MASK_ENEMY_PROJECTILE_EXPLOSION_TARGETS))
            {
                __result = true;
                return false;
            }
            return true;
        }
    }
}
