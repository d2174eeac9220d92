/*
 * Checks how bots fetch items from resource containers, open containers they highlight, and take
 * up pings on locked containers. Each test builds a World and places storage containers with
 * Build, giving position, room, lock type and whether the container is open. It puts one item into
 * each container with Loot, then advances frames so the bots' actions run. Results are read from
 * each bot's root action descriptors.
 */
using BetterBots.Managers;
using Enemies;
using Gear;
using LevelGeneration;
using Player;
using UnityEngine;
using Xunit;
using static BetterBots.Tests.World;

namespace BetterBots.Tests;

public class ItemTests
{
    [Fact]
    public void CollectItem_TargetsTheItemInAnOpenContainer_AndStopsWhenAHumanComesNear()
    {
        var world = new World();
        PlayerAgent human = world.Human(-10f, -10f);
        PlayerAgent bot = world.Bot(0f, 0f, human);
        // An open, unlocked box at (6, 0, 6) holds the item. The leader is about 22.6 away at
        // (-10, 0, -10).
        LG_WeakResourceContainer box = LG_ResourceContainer_Storage.Build(new Vector3(6f, 0f, 6f), world.Hall, eWeakLockType.None, true);
        Item pack = Loot(box, 101);
        Frames();

        var collect = Root(bot).m_collectItemAction;
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.Executing, collect.Status);
        Assert.Same(pack, collect.TargetItem);
        Assert.Same(box.GetComponent<LG_ResourceContainer_Storage>(), collect.TargetContainer);
        Assert.Equal(new Vector3(6f, 0f, 6f), collect.TargetPosition);
        // Outside combat the bot moves at haste 0.5; once combat is pending, haste rises to 2.
        Assert.Equal(0.5f, collect.Haste);

        DramaManager.GoToCombat = true;
        Frames();
        Assert.Equal(2f, collect.Haste);

        // The human moved to (4, 0, 4) is about 2.8 from the box. That is close enough for the bot
        // to drop the collection within two frames.
        human.transform.position = new Vector3(4f, 0f, 4f);
        Frames(2);
        Assert.True(collect.IsTerminated());
    }

    [Fact]
    public void CollectItem_SkipsClosedContainersBlockedItemsAndContainersNearHumans_AndScoresByNeed()
    {
        var world = new World();
        // The human is at x=-8. From the bot at the origin the candidates are a closed box at z=2,
        // a glow stick at x=1, a box at x=-3 only 5 from the human, `ammo` at z=9 and `health` at
        // z=-4.
        world.Human(-8f, 0f);
        PlayerAgent bot = world.Bot(0f, 0f);
        Give<BulletWeaponSynced>(bot, InventorySlot.GearStandard);
        Loot(LG_ResourceContainer_Storage.Build(new Vector3(0f, 0f, 2f), world.Hall, eWeakLockType.None, false), 101);
        Loot(LG_ResourceContainer_Storage.Build(new Vector3(1f, 0f, 0f), world.Hall, eWeakLockType.None, true), GameData.GD.Item.CONSUMABLE_GlowStick);
        Loot(LG_ResourceContainer_Storage.Build(new Vector3(-3f, 0f, 0f), world.Hall, eWeakLockType.None, true), 102);
        Item ammo = Loot(LG_ResourceContainer_Storage.Build(new Vector3(0f, 0f, 9f), world.Hall, eWeakLockType.None, true), 101);
        Item health = Loot(LG_ResourceContainer_Storage.Build(new Vector3(0f, 0f, -4f), world.Hall, eWeakLockType.None, true), 102);
        Frames();
        // `ammo` is chosen over the closer `health`, so need outweighs distance. The three nearer
        // boxes are each skipped.
        Assert.Same(ammo, Root(bot).m_collectItemAction.TargetItem);

        // Stopping the action and raising the standard pack to 100 lets the next frame rescore,
        // and `health` wins.
        AI(bot).StopAction(Root(bot).m_collectItemAction);
        PlayerBackpackManager.GetBackpack(bot.Owner).AmmoStorage.StandardAmmo.AmmoInPack = 100f;
        Frames();
        Assert.Same(health, Root(bot).m_collectItemAction.TargetItem);
    }

    [Fact]
    public void Highlight_OpensTheClosedUnlockedContainer_WhenOpeningStorageAndTheOptionIsOn()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        LG_WeakResourceContainer box = LG_ResourceContainer_Storage.Build(new Vector3(3f, 0f, 0f), world.Hall, eWeakLockType.None, false);
        PlayerBotActionHighlight highlight = Highlight(bot, box);
        Frames();
        // Highlighting alone gives the recorder's unlock-container brain a target but leaves the
        // closed box shut.
        Assert.True(Recorder(bot).Brain.m_unlockResourceContainerBrain.HasTargetContainer);
        Assert.False(box.ISOpen);

        // Only the OpeningStorage state makes the box open on the next frame.
        highlight.m_state = PlayerBotActionHighlight.State.OpeningStorage;
        Frames();
        Assert.True(box.ISOpen);
    }

    [Fact]
    public void Highlight_LeavesLockedContainersAndOptionOffAlone_AndStopsNearEnemiesOrFarFromTheLeaderInCombat()
    {
        var world = new World();
        // Teleport is off so the bot stays 25 from its leader; that distance is what ends the
        // highlight once an encounter starts.
        ConfigurationPluginManager.BetterBotsTeleport = false;
        PlayerAgent human = world.Human(-25f, 0f);
        PlayerAgent bot = world.Bot(0f, 0f, human);
        LG_WeakResourceContainer locked = LG_ResourceContainer_Storage.Build(new Vector3(3f, 0f, 0f), world.Hall, eWeakLockType.Melee, false);
        // A melee-locked box stays closed for three frames even in OpeningStorage.
        Highlight(bot, locked).m_state = PlayerBotActionHighlight.State.OpeningStorage;
        Frames(3);
        Assert.False(locked.ISOpen);

        // With the option off, an unlocked box stays closed too, and the highlight keeps running.
        ConfigurationPluginManager.BetterBotsOpenContainers = false;
        LG_WeakResourceContainer box = LG_ResourceContainer_Storage.Build(new Vector3(-3f, 0f, 0f), world.Hall, eWeakLockType.None, false);
        Highlight(bot, box).m_state = PlayerBotActionHighlight.State.OpeningStorage;
        Frames(3);
        Assert.False(box.ISOpen);
        Assert.False(Root(bot).m_highlightAction.IsTerminated());

        DramaManager.GoToEncounter = true;
        Frames();
        Assert.True(Root(bot).m_highlightAction.IsTerminated());

        DramaManager.GoToEncounter = false;
        Highlight(bot, box);
        // An enemy 5 away ends the renewed highlight within two frames.
        world.Enemy(5f, 0f);
        Frames(2);
        Assert.True(Root(bot).m_highlightAction.IsTerminated());
    }

    [Fact]
    public void PingedLockedContainer_IsGivenOnceToTheClosestBotAbleToOpenIt()
    {
        var world = new World();
        PlayerAgent human = world.Human(-10f, 0f);
        PlayerAgent near = world.Bot(2f, 0f);
        PlayerAgent far = world.Bot(8f, 0f);
        LG_WeakResourceContainer box = LG_ResourceContainer_Storage.Build(new Vector3(0f, 0f, 0f), world.Hall, eWeakLockType.Melee, false);
        // The human's ping lands 3 from the box. The bot 2 from the box is closer than the one at
        // 8.
        GuiManager.Current.m_playerPings[0].Place(human.PlayerSlotIndex, new Vector3(0f, 0f, 3f));
        Frames(3);

        var unlock = Root(near).m_unlockAction;
        Assert.Equal(PlayerBotActionBase.Descriptor.StatusType.Executing, unlock.Status);
        Assert.Same(box.gameObject, unlock.TargetGO);
        Assert.Equal(box.transform.position, unlock.TargetPosition);
        Assert.Equal(PlayerBotActionUnlock.Descriptor.TargetTypeEnum.WeakLock, unlock.TargetType);
        // The near bot gets a weak-lock unlock at priority 500 with the shoot method and the box's
        // own weak lock. The other bot's unlock stays terminated, so the box is handed out once.
        Assert.Equal(500f, unlock.Prio);
        Assert.Equal(PlayerBotActionUnlock.Descriptor.MethodEnum.WeakLockShoot, unlock.Method);
        Assert.Same(box.m_weakLock, unlock.Lock);
        Assert.True(Root(far).m_unlockAction.IsTerminated());
    }

    [Fact]
    public void PingedLockedContainer_NonMeleeLockNeedsALockMelter_AndABotsPingIsIgnored()
    {
        var world = new World();
        PlayerAgent human = world.Human(-10f, 0f);
        PlayerAgent near = world.Bot(2f, 0f);
        PlayerAgent melter = world.Bot(8f, 0f);
        LG_ResourceContainer_Storage.Build(new Vector3(0f, 0f, 0f), world.Hall, eWeakLockType.Waterdrop, false);
        // A ping placed from a bot's slot is ignored. The human's ping then also gives nothing
        // while no bot carries a lock melter for this non-melee lock.
        GuiManager.Current.m_playerPings[1].Place(near.PlayerSlotIndex, new Vector3(0f, 0f, 1f));
        Frames(2);
        Assert.True(Root(near).m_unlockAction.IsTerminated() && Root(melter).m_unlockAction.IsTerminated());

        GuiManager.Current.m_playerPings[0].Place(human.PlayerSlotIndex, new Vector3(0f, 0f, 1f));
        Frames(2);
        Assert.True(Root(near).m_unlockAction.IsTerminated() && Root(melter).m_unlockAction.IsTerminated());

        // Giving the far bot the melter makes it take the job with the freeze method, even though
        // the other bot is closer.
        Give<Item>(melter, InventorySlot.Consumable, GameData.GD.Item.CONSUMABLE_LockMelter);
        Frames(2);
        Assert.True(Root(near).m_unlockAction.IsTerminated());
        Assert.Equal(PlayerBotActionUnlock.Descriptor.MethodEnum.WeakLockFreeze, Root(melter).m_unlockAction.Method);
    }

    private static PlayerBotActionHighlight Highlight(PlayerAgent bot, LG_WeakResourceContainer container)
    {
        var highlight = Root(bot).m_highlightAction;
        // The target is the object of the first box collider under the container, not the
        // container's own object.
        highlight.TargetGO = container.GetComponentsInChildren<BoxCollider>()[0].gameObject;
        AI(bot).RequestAction(highlight);
        return highlight.ActionBase.TryCast<PlayerBotActionHighlight>();
    }
}
