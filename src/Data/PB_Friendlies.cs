/*
 * Counts the living teammates the bot can see each update, and how many of those stand within 5
 * units. The counts go into a FriendlyStatus that CurrentFriendlyStatus returns by value, and the
 * revive check reads the close count to decide whether help is nearby.
 */
using BetterBots.Utils;
using Player;
using UnityEngine;
using static BetterBots.Data.PB_Friendlies;

namespace BetterBots.Data
{
    public class PB_Friendlies : PB_Base
    {
        private FriendlyStatus m_friendlyStatus;

        public PB_Friendlies(PlayerBotBrain brain) : base(brain)
        {
            
        }

        public override void UpdateBrain()
        {
            if (m_brain.Agent.CourseNode == null)
            {
                // With no course node the status resets to zero counts, matching the enemy
                // snapshot's behaviour.
                m_friendlyStatus = new();
                return;
            }


            var data = new FriendlyStatus();
            var players = PlayerManager.PlayerAgentsInLevel;
            for (var i = 0; i < players.Count; i++)
            {
                var player = players[i];

                // Skips the bot itself by character ID, and any dead player, so neither is
                // counted.
                if (player.CharacterID == m_brain.Agent.CharacterID || !player.Alive)
                    continue;

                var inSight = m_brain.Agent.CanSeeObject(m_brain.EyePosition, player.gameObject);
                var distance = Vector3.Distance(m_brain.Agent.Position, player.Position);

                if (inSight)
                {
                    ++data.m_tm_CanSee;

                    // Only visible teammates reach this test, so m_tm_CanSee_Close is never larger
                    // than m_tm_CanSee.
                    if(distance < Settings.Rev_Close_Distance_Friendly)
                    {
                        ++data.m_tm_CanSee_Close;
                    }
                }
            }

            m_friendlyStatus = data;
        }

        public FriendlyStatus CurrentFriendlyStatus => m_friendlyStatus;

        private static class Settings
        {
            // Revive & Confidence
            public static readonly float Rev_Con_MaxDistance = 15f;
            public static readonly float Rev_Con_MixDistance = 5f;
            public static readonly float Rev_Close_Distance_Friendly = 5f;
        }

        public struct FriendlyStatus
        {
            public int m_tm_CanSee;
            public int m_tm_CanSee_Close;
            public float m_rev_confidence;
           
        }
    }
}
