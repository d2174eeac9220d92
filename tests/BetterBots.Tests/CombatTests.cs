/*
 * Exercises the bot combat changes in a fresh simulated World per test. It covers where shots are
 * aimed, when a shot is refused, which weapon an attack picks, and how bullet and modifier damage
 * is filtered between bots, humans and enemies. The private helpers at the end arm a bot and push
 * attack or firearm descriptors. They return the running action object, so a test can call its
 * methods and read its fields directly. Some configuration flags are static and are switched
 * inside individual tests.
 */
using Agents;
using BetterBots.Managers;
using Enemies;
using Gear;
using Player;
using UnityEngine;
using Xunit;
using static BetterBots.Tests.World;

namespace BetterBots.Tests;

public class CombatTests
{
    [Fact]
    public void Aim_ShotsTurnToTheBestLimb_WeakSpotThenHeadThenBody()
    {
        var world = new World();
        // The aim correction is switched on here and off again near the end, so both settings are
        // checked in one run.
        ConfigurationPluginManager.BetterBotsAimBot = true;
        PlayerAgent bot = world.Bot(0f, 0f);
        var rifle = Wield<BulletWeaponSynced>(bot, InventorySlot.GearStandard);
        var shotgun = Give<ShotgunSynced>(bot, InventorySlot.GearSpecial);
        // The shotgun is only given, not wielded, yet it is asserted to aim like the rifle, so the
        // correction applies to each weapon that fires and not just the wielded one.
        shotgun.m_clip = 8;
        EnemyAgent enemy = world.Enemy(10f, 0f);
        Dam_EnemyDamageLimb body = enemy.Damage.DamageLimbs[0];
        // A weak-spot limb of size 0.2 is added 0.4 up and 0.3 forward on the enemy. The limb list
        // is then rebuilt as body, head, weak spot, so the weak spot must win on its type rather
        // than by coming first.
        Dam_EnemyDamageLimb weak = EnemyAllocator.AddLimb(enemy, eLimbDamageType.Weakspot, new Vector3(0f, 0.4f, 0.3f), 0.2f);
        enemy.Damage.DamageLimbs = new[] { body, enemy.m_headLimb, weak };
        Attack(bot, enemy);
        // The expected aim is the unit vector from the rifle's muzzle to the centre of the limb's
        // collider bounds. All weapon and look-direction checks compare against it.
        Vector3 Towards(Dam_EnemyDamageLimb limb) => (limb.GetComponent<Collider>().bounds.center - rifle.MuzzleAlign.position).normalized;

        // The line from the bot at the origin to the enemy at x=10 is clear, so the friendly-fire
        // check passes before any shot.
        Assert.True(FireAt(bot, enemy).TestFriendlyFire());
        rifle.Fire();
        shotgun.Fire();
        Assert.Equal(Towards(weak), rifle.MuzzleAlign.forward);
        Assert.Equal(Towards(weak), shotgun.MuzzleAlign.forward);
        Assert.Equal(Towards(weak), bot.TargetLookDir.normalized);
        // Destroying the weak spot drops it from the choice, so the next shot falls back to the
        // head; destroying the head then falls back to the body.
        weak.IsDestroyed = true;
        rifle.Fire();
        Assert.Equal(Towards(enemy.m_headLimb), rifle.MuzzleAlign.forward);
        enemy.m_headLimb.IsDestroyed = true;
        rifle.Fire();
        Assert.Equal(Towards(body), rifle.MuzzleAlign.forward);

        // With the option off, a forward direction set by hand must survive Fire unchanged.
        ConfigurationPluginManager.BetterBotsAimBot = false;
        rifle.MuzzleAlign.forward = Vector3.forward;
        rifle.Fire();
        Assert.Equal(Vector3.forward, rifle.MuzzleAlign.forward);
    }

    [Fact]
    public void Aim_ArmourGivesNoTarget_APlayerInTheWayBlocks_AndImmortalEnemiesKeepTheirAimPoint()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        Wield<BulletWeaponSynced>(bot, InventorySlot.GearStandard);
        EnemyAgent enemy = world.Enemy(10f, 0f);
        Attack(bot, enemy);
        PlayerBotActionUseFirearm fire = FireAt(bot, enemy);

        // A human at x=5 stands on the line from the bot at the origin to the enemy at x=10, so
        // the shot is refused. Moving it 5 to the side clears the line.
        PlayerAgent human = world.Human(5f, 0f);
        Assert.False(fire.TestFriendlyFire());
        human.transform.position = new Vector3(5f, 0f, 5f);
        Assert.True(fire.TestFriendlyFire());
        // With both listed limbs turned to armour and the head destroyed, no limb is left to aim
        // at, so the check fails even with a clear line.
        enemy.Damage.DamageLimbs[0].m_type = eLimbDamageType.Armor;
        enemy.Damage.DamageLimbs[1].m_type = eLimbDamageType.Armor;
        enemy.m_headLimb.IsDestroyed = true;
        Assert.False(fire.TestFriendlyFire());

        // Restoring the head makes UpdateLookAction retarget the descriptor from the enemy's root
        // transform to the head's transform.
        enemy.m_headLimb.IsDestroyed = false;
        fire.UpdateLookAction();
        Assert.Same(enemy.m_headLimb.transform, fire.m_desc.TargetObj);
        // An immortal enemy keeps whatever target it was given: the root transform is set back
        // here and must survive the next update.
        fire.m_desc.TargetObj = enemy.transform;
        enemy.Damage.IsImortal = true;
        fire.UpdateLookAction();
        Assert.Same(enemy.transform, fire.m_desc.TargetObj);
    }

    [Fact]
    public void AttackChoice_ShovesWithMeleeRightAfterALoudTransition_ThenTakesTheBestFirearm()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        var rifle = Wield<BulletWeaponSynced>(bot, InventorySlot.GearStandard);
        var knife = Give<MeleeWeaponThirdPerson>(bot, InventorySlot.GearMelee);
        // Three enemies stand 12 ahead, the outer two 3 to each side. The attack targets the
        // middle one.
        EnemyAgent[] enemies = { world.Enemy(12f, 0f), world.Enemy(12f, 3f), world.Enemy(12f, -3f) };
        Frames();
        PlayerBotActionAttack attack = Attack(bot, enemies[0]);

        // Entering combat just now opens the shove window. The choice is melee with ForceShove at
        // priority 100000 using the knife, even though the rifle is wielded.
        DramaManager.ChangeState(DRAMA_State.Combat);
        Assert.True(attack.ChooseAttackOption());
        Assert.Equal(PlayerBotActionAttack.AttackMeansEnum.Melee, attack.m_currentAttackOption.Means);
        Assert.Equal(PlayerBotActionAttack.StanceEnum.ForceShove, attack.m_currentAttackOption.Stance);
        Assert.Equal(100000f, attack.m_currentAttackOption.Prio);
        Assert.Same(knife, attack.m_currentAttackOption.ItemToUse);

        // After 3.1 seconds of engine time the shove window has closed, so the same call now
        // returns bullet fire with the rifle.
        Engine.Run(3.1f);
        attack.ChooseAttackOption();
        Assert.Equal(PlayerBotActionAttack.AttackMeansEnum.Bullet, attack.m_currentAttackOption.Means);
        Assert.Equal(PlayerBotActionAttack.StanceEnum.FireWeapon, attack.m_currentAttackOption.Stance);
        Assert.Same(rifle, attack.m_currentAttackOption.ItemToUse);
    }

    [Fact]
    public void AttackChoice_PrefersTheFullestClipThenTheFullestPack_AndKeepsMeleeWithoutDanger()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        var rifle = Wield<BulletWeaponSynced>(bot, InventorySlot.GearStandard);
        var special = Wield<BulletWeaponSynced>(bot, InventorySlot.GearSpecial);
        // The second gun draws from the special pack. The clips are rifle 10 against special 20,
        // and the packs are standard 80 against special 20.
        special.AmmoType = AmmoType.Special;
        rifle.m_clip = 10;
        special.m_clip = 20;
        PlayerBackpackManager.GetBackpack(bot.Owner).AmmoStorage.StandardAmmo.AmmoInPack = 80f;
        PlayerBackpackManager.GetBackpack(bot.Owner).AmmoStorage.SpecialAmmo.AmmoInPack = 20f;
        EnemyAgent enemy = world.Enemy(12f, 0f);
        PlayerBotActionAttack attack = Attack(bot, enemy);
        Frames();
        attack.ChooseAttackOption();
        // With the bot untouched the choice stays melee. Losing 10 health counts as danger and
        // moves the choice to firearms.
        Assert.Equal(PlayerBotActionAttack.AttackMeansEnum.Melee, attack.m_currentAttackOption.Means);

        bot.Damage.Health -= 10f;
        Frames();
        attack.ChooseAttackOption();
        // Clips decide first: the special gun's 20 beats the rifle's 10.
        Assert.Same(special, attack.m_currentAttackOption.ItemToUse);
        // With both clips empty the packs decide: standard 80 beats special 20, so the rifle is
        // picked.
        rifle.m_clip = special.m_clip = 0;
        attack.ChooseAttackOption();
        Assert.Same(rifle, attack.m_currentAttackOption.ItemToUse);
    }

    [Fact]
    public void BotShots_PassTeammatesAndHurtTheEnemyBehind()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        var rifle = Wield<BulletWeaponSynced>(bot, InventorySlot.GearStandard);
        // The rifle points along +x, through the human at x=5 and on to the enemy at x=10.
        rifle.MuzzleAlign.forward = new Vector3(1f, 0f, 0f);
        PlayerAgent human = world.Human(5f, 0f);
        EnemyAgent enemy = world.Enemy(10f, 0f);

        rifle.Fire();

        // The human keeps its full 100 health while the enemy behind it loses exactly one rifle
        // hit from its 20.
        Assert.Equal(100f, human.Damage.Health);
        Assert.Equal(20f - rifle.m_damage, enemy.Damage.Health);
    }

    [Fact]
    public void FriendlyFire_BotsNeverHurtPlayers_HumansOnlyWithTheOption_EnemiesAlways()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        PlayerAgent human = world.Human(5f, 0f);
        PlayerAgent other = world.Human(5f, -5f);
        EnemyAgent enemy = world.Enemy(10f, 0f);

        // Each call deals 10. From the bot it does nothing (100), from the other human it lands
        // (90), and with human friendly fire off it is dropped (90). From an enemy it always lands
        // (80), and the bot's hit takes the enemy from 20 to 10.
        human.Damage.BulletDamage(10f, bot);
        Assert.Equal(100f, human.Damage.Health);
        human.Damage.BulletDamage(10f, other);
        Assert.Equal(90f, human.Damage.Health);
        ConfigurationPluginManager.BetterBotsHumanFF = false;
        human.Damage.BulletDamage(10f, other);
        Assert.Equal(90f, human.Damage.Health);
        human.Damage.BulletDamage(10f, enemy);
        Assert.Equal(80f, human.Damage.Health);
        enemy.Damage.BulletDamage(10f, bot);
        Assert.Equal(10f, enemy.Damage.Health);

        // A real ray from the other human along +z reaches the first human. With the option off,
        // BulletHit still returns true but the hit effect stays at the origin.
        var hit = new Weapon.WeaponHitData { owner = other, damage = 10f, fireDir = Vector3.forward, vfxBulletHit = new GameObject("Hit effect") };
        Assert.True(Weapon.CastWeaponRay(other.transform, ref hit, other.EyePosition));
        Assert.True(BulletWeapon.BulletHit(hit, true));
        Assert.Equal(Vector3.zero, hit.vfxBulletHit.transform.position);
        ConfigurationPluginManager.BetterBotsHumanFF = true;
        Assert.True(BulletWeapon.BulletHit(hit, true));
        Assert.Equal(hit.rayHit.point, hit.vfxBulletHit.transform.position);
        // Health ends at 70, one 10-point hit below 80, so only the call with the option on dealt
        // damage.
        Assert.Equal(70f, human.Damage.Health);
    }

    [Fact]
    public void BotRays_UseTheBotMaskOnlyForTheDefaultMask()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);
        PlayerAgent human = world.Human(5f, 0f);
        world.Enemy(10f, 0f);
        var hit = new Weapon.WeaponHitData { owner = bot, fireDir = new Vector3(1f, 0f, 0f) };

        // An explicitly passed bullet-ray mask is kept, so the ray stops at the human at x=5. With
        // the default mask the bot's own mask applies, and the same ray passes the human and hits
        // the enemy.
        Weapon.CastWeaponRay(bot.transform, ref hit, bot.EyePosition, LayerManager.MASK_BULLETWEAPON_RAY);
        Assert.Same(human.gameObject, hit.rayHit.collider.gameObject);
        Weapon.CastWeaponRay(bot.transform, ref hit, bot.EyePosition);
        Assert.NotNull(hit.rayHit.collider.GetComponentInParent<EnemyAgent>());
    }

    [Fact]
    public void DamageResistance_OfABotKeepsTheValue_AsTheMultiplierIsZero()
    {
        var world = new World();
        PlayerAgent bot = world.Bot(0f, 0f);

        // Both resistances return the input 10 unchanged for a bot.
        Assert.Equal(10f, AgentModifierManager.ApplyModifier(bot, AgentModifier.ResistDamage, 10f));
        Assert.Equal(10f, AgentModifierManager.ApplyModifier(bot, AgentModifier.ResistBleeding, 10f));
    }

    /// <summary>
    /// Gives the weapon, fills its clip to ClipSize and makes it the wielded item. When this is
    /// called twice, the later weapon ends up wielded.
    /// </summary>
    private static T Wield<T>(PlayerAgent bot, InventorySlot slot) where T : BulletWeaponSynced
    {
        T weapon = Give<T>(bot, slot);
        weapon.m_clip = weapon.ClipSize;
        bot.Inventory.WieldedItem = weapon;
        return weapon;
    }

    private static PlayerBotActionAttack Attack(PlayerAgent bot, EnemyAgent enemy)
    {
        // Reuses the root action's attack descriptor instead of making a new one. It sets the
        // target and requests it through AI(bot).
        var attack = Root(bot).m_attackAction;
        attack.TargetAgent = enemy;
        AI(bot).RequestAction(attack);
        // TryCast yields the typed action, so tests can call ChooseAttackOption and read
        // m_currentAttackOption.
        return attack.ActionBase.TryCast<PlayerBotActionAttack>();
    }

    private static PlayerBotActionUseFirearm FireAt(PlayerAgent bot, EnemyAgent enemy)
    {
        // A fresh firearm descriptor aimed at the enemy's root transform; UpdateLookAction can
        // later move TargetObj to a limb.
        var fire = new PlayerBotActionUseFirearm.Descriptor { TargetObj = enemy.transform };
        AI(bot).RequestAction(fire);
        return fire.ActionBase.TryCast<PlayerBotActionUseFirearm>();
    }
}
