/*
 * Before a weapon ray is cast on the host, swaps in the bots' bullet ray mask for shots aimed by
 * or owned by a bot, or for all shots when a global flag is set.
 */
using BetterBots.Managers;
using HarmonyLib;
using Player;
using UnityEngine;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(Weapon))]
    internal class Patch_Weapon
    {
        [HarmonyPrefix]
        [HarmonyPatch("CastWeaponRay", new[]
            {
                typeof(Transform),
                typeof(Weapon.WeaponHitData),
                typeof(Vector3),
                typeof(int)
            },
            new[]
            {
                ArgumentType.Normal,
                ArgumentType.Ref,
                ArgumentType.Normal,
                ArgumentType.Normal
            })]
        static void Pre_CastWeaponRay(Transform alignTransform, ref Weapon.WeaponHitData weaponRayData,
            ref Vector3 originPos, ref int altRayCastMask)
        {
            // Clients and calls without hit data are left unchanged.
            if (SNetwork.SNet.IsMaster && weaponRayData != null)
            {
                bool isBotAlign = false;

                if(alignTransform != null && alignTransform.gameObject != null)
                {
                    // The agent is looked up through the align transform's parents, so a transform
                    // nested under a bot counts as a bot shot.
                    PlayerAgent alignAgent = alignTransform.gameObject.GetComponentInParent<PlayerAgent>();
                    if (alignAgent != null && alignAgent.Owner != null)
                    {
                        isBotAlign = alignAgent.Owner.IsBot;
                    }
                }

                

                if (isBotAlign || PlayerBotManagerExtended.USE_MASK_BULLETS_RAY_BOTS || (weaponRayData.owner != null && weaponRayData.owner.Owner != null && weaponRayData.owner.Owner.IsBot))
                {
                    // Only a mask of -1 is replaced, so a mask the caller chose explicitly is
                    // kept.
                    if (altRayCastMask == -1)
                    {
                        altRayCastMask = PlayerBotManagerExtended.MASK_BULLET_RAY_BOTS;
                    }
                }
            }
        }
    }
}
