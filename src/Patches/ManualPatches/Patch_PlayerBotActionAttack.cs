/*
 * A postfix that rewrites the attack option the original just chose, for bots that carry a
 * BotRecorder. While LoudStateIsEarlyToMelee holds and the backpack has a melee weapon, the option
 * becomes a forced shove with that weapon. Otherwise, a bot that has ammo and ForceBulletsOnly set
 * is switched from a non-bullet option to firing its best weapon. Both overrides use the same
 * fixed priority.
 */
using BetterBots.Components;
using Gear;
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerBotActionAttack))]
    class Patch_PlayerBotActionAttack
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerBotActionAttack.ChooseAttackOption))]
        static void Post_ChooseAttackOption(PlayerBotActionAttack __instance, ref bool __result)
        {
            // A false result means no option was chosen, so there is nothing to override.
            if (!__result)
                return;

            var botRecorder = __instance.m_agent.gameObject.GetComponent<BotRecorder>();
            if (botRecorder == null)
                return;

            if(Managers.PlayerBotManagerExtended.LoudStateIsEarlyToMelee)
            {
                // If the flag is set but no melee weapon is found, nothing changes: the else
                // branch is not taken, and the original choice stands.
                if (Managers.PlayerBotManagerExtended.TryGetBestMeleeWeapon(PlayerBackpackManager.GetBackpack(__instance.m_agent.Owner), out var meleeWeapon))
                {
                    __instance.m_currentAttackOption.Means = PlayerBotActionAttack.AttackMeansEnum.Melee;
                    // This fixed value replaces whatever priority the original computed for the
                    // option.
                    __instance.m_currentAttackOption.Prio = 100000f;
                    __instance.m_currentAttackOption.ItemToUse = meleeWeapon;
                    __instance.m_currentAttackOption.Stance = PlayerBotActionAttack.StanceEnum.ForceShove;
                    return;
                }
            }
            else
            {
                if (botRecorder.Brain.HasAmmo() && botRecorder.Brain.ForceBulletsOnly)
                {
                    if(Managers.PlayerBotManagerExtended.TryToGetBestWeapon(__instance.m_agent, out var bestWeapon))
                    {
                        // An option that is already Bullet is kept as is, including the weapon the
                        // original picked.
                        if (__instance.m_currentAttackOption.Means != PlayerBotActionAttack.AttackMeansEnum.Bullet)
                        {
                            __instance.m_currentAttackOption.Means = PlayerBotActionAttack.AttackMeansEnum.Bullet;
                            __instance.m_currentAttackOption.Prio = 100000f;
                            __instance.m_currentAttackOption.ItemToUse = bestWeapon;
                            __instance.m_currentAttackOption.Stance = PlayerBotActionAttack.StanceEnum.FireWeapon;
                        }
                    }
                }
            }
        }
    }
}
