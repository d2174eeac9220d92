/*
 * Points a bot's unlock action at a weak-locked resource container and starts it right away.
 */
using BetterBots.Utils;
using LevelGeneration;
using Player;

namespace BetterBots
{
    public class PlayerBotForcedUnlockAction
    {
        public PlayerAIBot Bot;

        public PlayerBotForcedUnlockAction(PlayerAIBot bot)
        {
            Bot = bot;
        }

        public void ForceUnlockAction(LG_WeakResourceContainer storage, eWeakLockType lockType, PlayerBotActionUnlock.Descriptor descriptor)
        {
            descriptor.TargetGO = storage.gameObject;
            descriptor.TargetPosition = storage.gameObject.transform.position;
            descriptor.TargetType = PlayerBotActionUnlock.Descriptor.TargetTypeEnum.WeakLock;
            descriptor.Prio = 500f;
            // Waterdrop locks are opened by freezing; every other lock type is opened by shooting.
            descriptor.Method = lockType == eWeakLockType.Waterdrop ? PlayerBotActionUnlock.Descriptor.MethodEnum.WeakLockFreeze : PlayerBotActionUnlock.Descriptor.MethodEnum.WeakLockShoot;
            descriptor.Lock = storage.m_weakLock;
            // The descriptor is fully filled before StartAction, so the bot begins with its
            // target, method and lock already set.
            Bot.StartAction(descriptor);
        }
    }
}
