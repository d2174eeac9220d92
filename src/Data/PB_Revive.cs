/*
 * Decides whether reviving a teammate is too risky, using the latest enemy and friendly snapshots
 * kept on the shared brain; the thresholds live in the mutable static Settings.
 */
using BetterBots.Utils;
using ChainedPuzzles;
using Player;

namespace BetterBots.Data
{
    public class PB_Revive : PB_Base
    {
        public PB_Revive(PlayerBotBrain brain) : base(brain)
        {
        }

        public bool ReviveIsDangerous
        {
            get
            {
                // More than two visible teammates close by overrides any enemy count, so three
                // nearby friends with five close enemies still give false.
                if (m_brain.m_friendliesBrain.CurrentFriendlyStatus.m_tm_CanSee_Close > 2)
                {
                    return false;
                }
                
                // Otherwise two close visible enemies, or one such enemy that could one-shot the
                // bot, mark the revive as dangerous.
                if (m_brain.m_enemyBrain.EnemyDetection.m_amountOfSeenEnemiesClose >= Settings.s_attackers_Close_And_Visible_Restrict_Revive)
                    return true;

                if (m_brain.m_enemyBrain.EnemyDetection.m_amountOfSeenOneShotEnemiesClose >= Settings.s_attackers_OneShot_Close_And_Visible_Restrict_Revive)
                    return true;

                return false;
            }
        }

        public static class Settings
        {
            // Revive & Confidence
            public static int s_attackers_Visible_Restrict_Revive = 5;
            public static int s_attackers_Close_And_Visible_Restrict_Revive = 2;
            public static int s_attackers_OneShot_Close_And_Visible_Restrict_Revive = 1;
            public static float s_reviveConfidenceProgressUninterrupted = 0.7f;

            public static float s_takingDamageDecay = 3f;
        }
    }
}
