/*
 * Chooses where a bot aims on an enemy and checks whether a shot from its weapon would land.
 * TryToGetLimb ranks an enemy's damage limbs by AimSpot priority and breaks ties by distance to
 * the enemy's eye. TryToHitEnemy applies it to the target of the bot's queued or active attack
 * descriptor, then casts a bullet-mask ray from the wielded item's muzzle toward that limb.
 * AttackEnemy wraps an enemy and decides whether attacking it is allowed: an awake enemy always
 * is, and any other only when no neighbour found from its course node is close enough to notice.
 */
using AIGraph;
using Enemies;
using GameData;
using Gear;
using Il2CppInterop.Runtime;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;
using UnityEngine.AI;
namespace BetterBots.Managers
{
    public static partial class PlayerBotManagerExtended
    {
        #region "AimSpot"
        public class AimSpot
        {
            /// <summary>
            /// Ranking used by TryToGetLimb: a weak spot (3) beats the head (2), and the head beats
            /// an ordinary limb (1); armor limbs never become aim spots.
            /// </summary>
            public static readonly float HEAD_LIMB_PRIO = 2.0F;
            public static readonly float WEAK_LIMB_PRIO = 3.0F;
            public static readonly float DEFAULT_LIMB_PRIO = 1.0F;

            public Dam_EnemyDamageLimb DamLimb;
            public float Prio;
        }

        #endregion

        #region "AttackEnemy"
        public class AttackEnemy
        {
            public bool Awake;
            public EnemyAgent Enemy;
            public float Prio;

            public AttackEnemy(EnemyAgent enemyAgent)
            {
                Enemy = enemyAgent;
            }

            /// <summary>
            /// Only the isRI output of IsHibernating is read; Agressive mode alone also counts as
            /// awake.
            /// </summary>
            private bool IsAwake()
            {
                Enemy.AI.IsHibernating(out bool isRD, out bool isRI);
                if (Enemy.AI.Mode == Agents.AgentMode.Agressive || isRI)
                {
                    return true;
                }

                return false;
            }

            public bool IsAttackable()
            {
                // Enemy is awake not point in checking if we can attack it unless we should use noisy weapons..
                if (IsAwake())
                {
                    return true;
                }

                // We need to have a CourseNode for the nestsearch..
                if (Enemy.CourseNode == null)
                {
                    return false;
                }

                // A null result means there are no neighbours to check, and the enemy is
                // attackable.
                var nearbyHibernatingEnemies = AIG_CourseGraph.GetReachableEnemiesInNodes(Enemy.CourseNode, 2);
                if (nearbyHibernatingEnemies != null)
                {
                    foreach (var otherHibernatingEnemy in nearbyHibernatingEnemies)
                    {
                        // The enemy itself may be returned, and it is skipped so it cannot block
                        // its own attack.
                        if (otherHibernatingEnemy == Enemy)
                        {
                            continue;
                        }

                        float distance = Vector3.Distance(Enemy.ListenerPosition, otherHibernatingEnemy.ListenerPosition);
                        // The allowed distance is the neighbour's movementDetectionDistance plus
                        // 10%. For example, a distance setting of 10 gives 11, so a neighbour 10.5
                        // away makes this enemy not attackable.
                        float movementDetection = otherHibernatingEnemy.EnemyDetectionData.movementDetectionDistance * 0.1F;
                        if (otherHibernatingEnemy.EnemyDetectionData.movementDetectionDistance + movementDetection > distance)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }
        #endregion

        #region "AimSpot - Target - What we will attempt to shoot"

        public static bool TryToGetLimb(EnemyAgent enemy, bool includeHeadLimb, out AimSpot bestTargetAimSpot)
        {
            bestTargetAimSpot = null;

            // Without a model reference no aim spot is produced, not even the head.
            if (enemy.ModelRef == null)
            {
                return false;
            }

            if (enemy.Damage.DamageLimbs != null && enemy.Damage.DamageLimbs.Count > 0)
            {
                Vector3 enemyEyePosition = enemy.EyePosition;

                // The first accepted limb always passes the null check and sets this value, so the
                // starting 0 is never compared.
                float closestDist = 0.0F;
                for (int i = 0; i < enemy.Damage.DamageLimbs.Count; i++)
                {
                    Dam_EnemyDamageLimb damageLimbToTest = enemy.Damage.DamageLimbs[i];
                    // Null, armor and destroyed limbs are never chosen.
                    if (damageLimbToTest == null || damageLimbToTest.m_type == eLimbDamageType.Armor || damageLimbToTest.IsDestroyed) { continue; }
                    Vector3 damageLimbPosition = damageLimbToTest.transform.position;

                    float distanceToLimb = (enemyEyePosition - damageLimbPosition).magnitude;
                    AimSpot aimSpotToTest = new AimSpot { DamLimb = damageLimbToTest, Prio = damageLimbToTest.m_type == eLimbDamageType.Weakspot ? AimSpot.WEAK_LIMB_PRIO : AimSpot.DEFAULT_LIMB_PRIO };

                    // A later limb replaces the current best if it is of higher Prio, or of equal
                    // Prio and closer to the eye.
                    if (bestTargetAimSpot == null || aimSpotToTest.Prio > bestTargetAimSpot.Prio || (closestDist > distanceToLimb && aimSpotToTest.Prio == bestTargetAimSpot.Prio))
                    {
                        closestDist = distanceToLimb;
                        bestTargetAimSpot = aimSpotToTest;
                    }
                }
            }

            // The head is weighed after the loop against the best limb's priority only, with no
            // distance check. It replaces ordinary limbs (1) but not a weak spot (3).
            if (includeHeadLimb && enemy.m_headLimb != null && !enemy.m_headLimb.IsDestroyed)
            {
                AimSpot aimSpotToTest = new AimSpot { DamLimb = enemy.m_headLimb, Prio = AimSpot.HEAD_LIMB_PRIO };
                if (bestTargetAimSpot == null || aimSpotToTest.Prio > bestTargetAimSpot.Prio)
                {
                    bestTargetAimSpot = aimSpotToTest;
                }
            }

            return bestTargetAimSpot != null;
        }

        public static bool TryToHitEnemy(PlayerAgent playerAgent, out Vector3 hitDir, out RaycastHit raycastHit)
        {
            hitDir = Vector3.zero;
            raycastHit = new RaycastHit();

            // A queued attack counts as well as a running one.
            if (playerAgent.TryGetActionDescriptor<PlayerBotActionAttack.Descriptor>(queued: true, active: true, out var actionAttackDescriptor) && actionAttackDescriptor.TargetAgent != null)
            {
                EnemyAgent enemyAgentToLookAt = actionAttackDescriptor.TargetAgent.TryCast<EnemyAgent>();

                if (enemyAgentToLookAt != null && TryToGetLimb(enemyAgentToLookAt, true, out var aimSpotToLookAt) &&
                    playerAgent.Inventory != null && playerAgent.Inventory.WieldedItem != null)
                {
                    var limbCollider = aimSpotToLookAt.DamLimb.GetComponent<Collider>();
                    if (limbCollider != null)
                    {
                        Transform muzzle = playerAgent.Inventory.WieldedItem.MuzzleAlign;
                        // hitDir is not normalized; its length is the muzzle-to-limb distance, and
                        // the raycast uses only its direction.
                        hitDir = limbCollider.bounds.center - muzzle.position;
                        // Trigger colliders are ignored, so the first solid collider on the bullet
                        // mask decides the result.
                        if (Physics.Raycast(muzzle.position, hitDir, out raycastHit, 100000f, LayerManager.MASK_BULLETWEAPON_RAY, QueryTriggerInteraction.Ignore))
                        {
                            GameObject hitGameObject = raycastHit.collider.gameObject;
                            // The collider that was hit must belong to some enemy, which need not
                            // be the targeted one. The result is still false when a PlayerAgent is
                            // also among its parents.
                            if (hitGameObject.GetComponentInParent<EnemyAgent>() != null)
                            {
                                return hitGameObject.GetComponentInParent<PlayerAgent>() == null;
                            }
                        }
                    }
                }
            }

            // On a miss, hitDir and raycastHit keep whatever values were set before the failing
            // check.
            return false;
        }
        #endregion
    }
}
