/*
 * Builds a per-update snapshot of aggressive enemies near the bot for the rest of the brain to
 * read. UpdateBrain counts live aggressive enemies the bot can see, those of them within 8 units,
 * and those whose melee hit exceeds 15% of the bot's health. It also tracks the nearest aggressive
 * enemy whether seen or not, and EnemyDetection hands the struct out by value.
 */
using Agents;
using AIGraph;
using BetterBots.Utils;
using Enemies;
using UnityEngine;

namespace BetterBots.Data
{
    public class PB_Enemy : PB_Base
    {
        private EnemyDetectionData m_detectData;

        public PB_Enemy(PlayerBotBrain brain) : base(brain)
        {
        }

        public override void UpdateBrain()
        {
            if (m_brain.Agent.CourseNode == null)
            {
                // Without a course node there is no graph to search, so the snapshot resets to
                // zero counts, no enemy found and a null closest enemy.
                m_detectData = new();
                return;
            }

            var enemiesClose = AIG_CourseGraph.GetReachableEnemiesInNodes(m_brain.Agent.CourseNode, 3);

            var data = new EnemyDetectionData();
            data.m_AggressiveEnemyFound = false;

            for (var i = 0; i < enemiesClose.Count; i++)
            {
                var enemy = enemiesClose[i];
                if (!enemy.Alive || enemy.AI.Mode != AgentMode.Agressive)
                {
                    continue;
                }

                var inSight = m_brain.Agent.CanSeeObject(m_brain.Agent.EyePosition, enemy.gameObject);
                var distance = Vector3.Distance(m_brain.Agent.Position, enemy.Position);
                // Example: with health 100 the bar is 15, so an enemy whose melee damage is 20
                // counts as one-shot and one dealing 10 does not.
                var isOneShot = m_brain.Agent.PlayerData.health * 0.15 < enemy.EnemyBalancingData.MeleeAttackDamage;

                // The found flag lets the first enemy set the distance, since
                // m_closestEnemyInBounds starts at 0 and would otherwise never be beaten.
                if (!data.m_AggressiveEnemyFound || data.m_closestEnemyInBounds > distance)
                {
                    data.m_closestEnemyInBounds = distance;
                    data.m_AggressiveEnemyFound = true;
                    data.m_closestEnemy = enemy;
                }

                if (inSight)
                {
                    ++data.m_amountOfSeenEnemies;

                    if (isOneShot)
                    {
                        ++data.m_amountOfSeenOneShotEnemies;
                    }

                    if (distance < 8f)
                    {
                        ++data.m_amountOfSeenEnemiesClose;
                        if (isOneShot)
                        {
                            ++data.m_amountOfSeenOneShotEnemiesClose;
                        }
                    }
                }
            }

            m_detectData = data;
        }

        public EnemyDetectionData EnemyDetection => m_detectData;

        public struct EnemyDetectionData
        {
            public int m_amountOfSeenEnemies;
            public int m_amountOfSeenEnemiesClose;
            public int m_amountOfSeenOneShotEnemiesClose;
            public int m_amountOfSeenOneShotEnemies;

            public float m_closestEnemyInBounds;
            public EnemyAgent m_closestEnemy;
            public bool m_AggressiveEnemyFound; 
        }
    }
}
