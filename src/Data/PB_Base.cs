/*
 * Tracks when a bot last lost health. PB_Base holds the brain for behaviours that override
 * UpdateBrain. PB_Damage compares the agent's health ratio with the value from the previous call
 * and timestamps each drop, which HasTakenDamageFromTimePassed then checks against a time window.
 */
using GameData;
using Gear;
using LevelGeneration;
using Player;
using UnityEngine;
namespace BetterBots.Data
{
    public class PB_Base
    {
        protected PlayerBotBrain m_brain;

        public PB_Base(PlayerBotBrain brain)
        {
            this.m_brain = brain;
        }

        public virtual void UpdateBrain()
        {
        }
    }

    public class PB_Damage : PB_Base
    {
        private bool m_firstCheck;
        private float m_lastHealthRatio;
        private float m_damageTakenTime;
        private bool m_firstDamageTaken;

        public PB_Damage(PlayerBotBrain brain) : base(brain) { }

        /// <summary>
        /// The first call only records a baseline, so health lost before tracking starts never
        /// counts as damage; a rise in health just moves the baseline.
        /// </summary>
        public override void UpdateBrain()
        {
            float currentHealth = m_brain.Agent.Damage.GetHealthRel();

            if (!m_firstCheck)
            {
                m_firstCheck = true;
                m_lastHealthRatio = currentHealth;
                return;
            }

            if (currentHealth == m_lastHealthRatio)
            {
                return;
            }

            if (currentHealth < m_lastHealthRatio)
            {
                m_damageTakenTime = Time.time;
                m_firstDamageTaken = true;
            }
            m_lastHealthRatio = currentHealth;
        }

        /// <summary>
        /// The window is strict: damage at t=10 reads true at t=12.5 and false from t=13. Before
        /// any drop has been seen, it is false.
        /// </summary>
        public bool IsTakingDamage => HasTakenDamageFromTimePassed(3F);

        public bool HasTakenDamageFromTimePassed(float timePassed)
        {
            return m_firstDamageTaken && m_damageTakenTime + timePassed > Time.time;
        }
    }
}
