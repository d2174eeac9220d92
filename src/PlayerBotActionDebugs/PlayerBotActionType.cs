/*
 * Bot action kinds used by PBD_Data to tag classes; values are numbered from Idle = 0.
 */
using BetterBots.Attributes;
using Enemies;
using Player;
using UnityEngine;

namespace BetterBots.PlayerBotActionDebugs
{
    public enum PlayerBotActionType
    {
        Idle,
        Follow,
        Attack,
        Revive,
        ShareResource,
        UseBioScan,
        CollectItem,
        CarryExpedtionItem,
        Melee,
        UseFireArm,
    }
}
