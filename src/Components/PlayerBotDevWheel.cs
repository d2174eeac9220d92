/*
 * On the frame F5 is pressed, finds the player agent closest to the local player. If that agent
 * has a PlayerAIBot component, it tries to cast the bot's root action to RootPlayerBotAction.
 */
using Agents;
using BetterBots.Managers;
using Enemies;
using Il2CppInterop.Runtime.Injection;
using Player;
using UnityEngine;

namespace BetterBots.Components
{
    public class PlayerBotDevWheel : MonoBehaviorFixed
    {
        private void Update()
        {
            // GetKeyDown is true only on the frame the key goes down, so holding F5 runs this once
            // per press.
            if (UnityEngine.Input.GetKeyDown(KeyCode.F5))
            {
                PlayerBotManagerExtended.TryToGetClosestPlayerAgentToPlayer(PlayerManager.GetLocalPlayerAgent(), out PlayerAgent? closestAgent);

                // No agent found leaves the out value null, and nothing is read.
                var bot = closestAgent?.GetComponent<PlayerAIBot>();


                if (bot != null)
                {
                    var root = bot.m_rootAction.ActionBase.TryCast<RootPlayerBotAction>();
                }
            }
        }
    }
}
