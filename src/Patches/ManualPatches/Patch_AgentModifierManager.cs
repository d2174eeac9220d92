/*
 * A Harmony prefix on ApplyModifier that changes the incoming value before the original uses it.
 * The change applies only to ResistDamage or ResistBleeding modifiers on player agents whose owner
 * is a bot. Any other agent or modifier passes through untouched.
 */
using Agents;
using BetterBots.Managers;
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(AgentModifierManager))]
    class Patch_AgentModifierManager
    {

        [HarmonyPrefix]
        [HarmonyPatch(nameof(AgentModifierManager.ApplyModifier))]
        static void Pre_ApplyModifier(Agent agent, AgentModifier modifier, ref float value)
        {
            if (agent == null)
                return;

            // TryCast yields null when the agent is not a PlayerAgent, so non-player agents exit
            // here.
            var playerAgent = agent.TryCast<PlayerAgent>();
            if (playerAgent == null)
                return;

            if (playerAgent.Owner == null)
                return;

            if (!playerAgent.Owner.IsBot)
                return;

            if (modifier != AgentModifier.ResistDamage && modifier != AgentModifier.ResistBleeding)
                return;

            // Because value is a ref, the original ApplyModifier receives the adjusted number.
            value = PlayerBotManagerExtended.SubtractBonusMultiplier(value, BetterBots.Settings.DAMAGE_RESISTANCE_MULTIPLIER);
        }
    }
}
