/*
 * A postfix on the idle update of the carry action that starts collecting the target item itself.
 * It does so only when the bot has a recorder, collecting is not judged dangerous, the first-item
 * delay has passed, and the bot is neither carrying nor busy.
 */
using BetterBots.Components;
using HarmonyLib;
using Player;
using UnityEngine;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(PlayerBotActionCarryExpeditionItem))]
    class Patch_PlayerBotActionCarryExpeditionItem
    {
        const float FirstExpeditionItemDelayTime = 3f;

        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerBotActionCarryExpeditionItem.UpdateStateIdle))]
        static void Post_UpdateStateIdle(PlayerBotActionCarryExpeditionItem __instance)
        {
            var botRecorder = __instance.m_agent.gameObject.GetComponent<BotRecorder>();
            if (botRecorder == null)
                return;

            if (botRecorder.IsDangerousToCollectExpeditionItem())
                return;

            // While m_firstExpeditionItemTimer is set, waits three seconds after
            // m_abortExpeditionItemTimer. For example, an abort at t=10 keeps returning through
            // t=13 and proceeds once Time.time passes 13.
            if(botRecorder.m_firstExpeditionItemTimer && botRecorder.m_abortExpeditionItemTimer + FirstExpeditionItemDelayTime >= Time.time)
                return;

            if (__instance.m_isCarrying || Managers.PlayerBotManagerExtended.IsBotCurrentlyBusyWithAction(__instance.m_bot))
                return;

            // Points the collect action at the item's current position before it is requested.
            __instance.m_collectAction.TargetPosition = __instance.m_desc.TargetItem.transform.position;

            // The state moves to Collecting only if the bot accepts the request; on refusal, the
            // next idle update tries again.
            if (__instance.m_bot.RequestAction(__instance.m_collectAction))
                __instance.SetState(PlayerBotActionCarryExpeditionItem.State.Collecting);
        }
    }
}
