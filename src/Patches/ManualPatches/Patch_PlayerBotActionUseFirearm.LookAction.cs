/*
 * Before each PlayerBotActionUseFirearm.UpdateLookAction call, a Harmony prefix retargets the
 * action at the head limb of the enemy behind its target, so the look update aims at the head.
 */
using Player;
using HarmonyLib;
using UnityEngine;
using Enemies;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerBotActionUseFirearm))]
    partial class Patch_PlayerBotActionUseFirearm
    {
        // Pre fix
        [HarmonyPrefix]
        [HarmonyPatch(nameof(PlayerBotActionUseFirearm.UpdateLookAction))]
        static void Pre_UpdateLookAction(PlayerBotActionUseFirearm __instance)
        {
            if (__instance.m_desc.TargetObj != null)
            {
                // Lookup order is the target object, then its children, then its parents, and the
                // first match is used.
                EnemyAgent enemy = __instance.m_desc.TargetObj.GetComponent<EnemyAgent>();
                if (enemy == null)
                    enemy = __instance.m_desc.TargetObj.GetComponentInChildren<EnemyAgent>();
                if (enemy == null)
                    enemy = __instance.m_desc.TargetObj.GetComponentInParent<EnemyAgent>();

                // The target stays unchanged if there is no enemy or no damage data, if the enemy
                // is immortal, or if the head is missing or destroyed.
                if (
                    enemy != null
                    && enemy.Damage != null
                    && !enemy.Damage.IsImortal
                    && enemy.m_headLimb != null
                    && !enemy.m_headLimb.IsDestroyed                    
                    )
                {
                    __instance.m_desc.TargetObj = enemy.m_headLimb.transform;
                }
            }
        }
    }
}
