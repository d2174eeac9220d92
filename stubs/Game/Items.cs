// Stand-in for the game's items: data blocks and item ids, pick-ups, equippable gear and weapons
// whose shots cast a ray and hurt the damage base they hit, and each player's backpack with its
// slots and ammo.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Agents;
using Enemies;
using GameData;
using Gear;
using Player;
using SNetwork;
using UnityEngine;

namespace GameData
{
    public class ItemDataBlock
    {
        public uint persistentID;
        public InventorySlot inventorySlot;
        public string publicName;
    }

    public static class GD
    {
        public static class Item
        {
            public const uint AmmoPackWeapon = 101;
            public const uint CONSUMABLE_GlowStick = 114;
            public const uint CONSUMABLE_GlowStick_Christmas = 115;
            public const uint CONSUMABLE_GlowStick_Halloween = 116;
            public const uint CONSUMABLE_GlowStick_Yellow = 117;
            public const uint CONSUMABLE_Syringe_Health = 140;
            public const uint CONSUMABLE_Syringe_MeleeBuff = 142;
            public const uint CONSUMABLE_FlashlightMedium = 30;
            public const uint CONSUMABLE_LockMelter = 135;
        }
    }
}

namespace Player
{
    public enum InventorySlot
    {
        None,
        GearStandard,
        GearSpecial,
        GearMelee,
        GearClass,
        ResourcePack,
        Consumable,
        InCarry
    }

    public enum AmmoType
    {
        Standard,
        Special,
        Class
    }

    public class BackpackItem
    {
        public uint ItemID;
        public Item Instance;
    }

    public class InventorySlotAmmo
    {
        public float AmmoInPack;
        public float AmmoMaxCap = 100f;

        public float RelInPack => AmmoInPack / AmmoMaxCap;
    }

    public class PlayerAmmoStorage
    {
        private readonly PlayerBackpack m_backpack;

        public InventorySlotAmmo StandardAmmo = new InventorySlotAmmo();
        public InventorySlotAmmo SpecialAmmo = new InventorySlotAmmo();
        public InventorySlotAmmo ClassAmmo = new InventorySlotAmmo();

        public PlayerAmmoStorage(PlayerBackpack backpack)
        {
            m_backpack = backpack;
        }

        public float GetAmmoInPack(AmmoType ammoType) => Slot(ammoType).AmmoInPack;

        public float GetBulletsRelInPack(AmmoType ammoType) => Slot(ammoType).RelInPack;

        public int GetClipAmmoFromSlot(InventorySlot slot)
        {
            return m_backpack.TryGetBackpackItem(slot, out BackpackItem item) && item.Instance is BulletWeapon weapon ? weapon.m_clip : 0;
        }

        private InventorySlotAmmo Slot(AmmoType ammoType)
        {
            return ammoType == AmmoType.Standard ? StandardAmmo : ammoType == AmmoType.Special ? SpecialAmmo : ClassAmmo;
        }
    }

    public class PlayerBackpack
    {
        public readonly Dictionary<InventorySlot, BackpackItem> m_slots = new Dictionary<InventorySlot, BackpackItem>();
        public PlayerAmmoStorage AmmoStorage;

        public PlayerBackpack()
        {
            AmmoStorage = new PlayerAmmoStorage(this);
        }

        public bool TryGetBackpackItem(InventorySlot slot, out BackpackItem backpackItem) => m_slots.TryGetValue(slot, out backpackItem);

        public bool HasBackpackItem(InventorySlot slot) => m_slots.ContainsKey(slot);
    }

    public static class PlayerBackpackManager
    {
        internal static readonly Dictionary<SNet_Player, PlayerBackpack> s_backpacks = new Dictionary<SNet_Player, PlayerBackpack>();

        public static PlayerBackpack GetBackpack(SNet_Player player)
        {
            if (!s_backpacks.TryGetValue(player, out PlayerBackpack backpack))
            {
                s_backpacks[player] = backpack = new PlayerBackpack();
            }
            return backpack;
        }

        public static bool TryGetBackpack(SNet_Player player, out PlayerBackpack backpack) => s_backpacks.TryGetValue(player, out backpack);

        /// <summary>
        /// Puts the item in the agent's slot; gear is carried at the agent's eyes.
        /// </summary>
        public static void GiveItem(PlayerAgent agent, InventorySlot slot, Item item)
        {
            GetBackpack(agent.Owner).m_slots[slot] = new BackpackItem { ItemID = item.ItemDataBlock.persistentID, Instance = item };
            if (item is ItemEquippable equippable)
            {
                equippable.Owner = agent;
                item.transform.parent = agent.transform;
                item.transform.position = agent.EyePosition;
            }
        }

        /// <summary>
        /// Takes the item out of the player's backpack and lays it at the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WantToDropItem(SNet_Player player, pItemData data, Vector3 position, Quaternion rotation)
        {
            PlayerBackpack backpack = GetBackpack(player);
            foreach (var slot in backpack.m_slots)
            {
                if (slot.Value.Instance.GetInstanceID() == data.instanceID)
                {
                    backpack.m_slots.Remove(slot.Key);
                    slot.Value.Instance.transform.parent = null;
                    slot.Value.Instance.transform.position = position;
                    slot.Value.Instance.transform.rotation = rotation;
                    return;
                }
            }
        }
    }
}

public struct pItemData
{
    public uint itemID;
    public int instanceID;
}

public class Interact_Pickup
{
    public bool IsActive = true;
    public bool ManualTriggeringOnly;

    public bool PlayerCanInteract(PlayerAgent source) => source.Alive;
}

public class Item : MonoBehaviour
{
    public ItemDataBlock ItemDataBlock;
    public Interact_Pickup PickupInteraction = new Interact_Pickup();

    public string PublicName => ItemDataBlock.publicName;

    public pItemData Get_pItemData() => new pItemData { itemID = ItemDataBlock.persistentID, instanceID = GetInstanceID() };

    /// <summary>
    /// An item lying in the level: a small box that pick-up searches find.
    /// </summary>
    public static T Spawn<T>(string publicName, uint persistentID, InventorySlot slot, Vector3 position) where T : Item
    {
        var gameObject = new GameObject(publicName) { layer = LayerManager.LayerOf("Interaction") };
        gameObject.transform.position = position;
        gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
        T item = gameObject.AddComponent<T>();
        item.ItemDataBlock = new ItemDataBlock { persistentID = persistentID, inventorySlot = slot, publicName = publicName };
        return item;
    }
}

public static class GameObjectLayerExtensions
{
    public static bool IsInLayerMask(this GameObject gameObject, int layerMask) => (layerMask & (1 << gameObject.layer)) != 0;
}

public class Weapon : ItemEquippable
{
    public class WeaponHitData
    {
        public PlayerAgent owner;
        public Vector3 fireDir;
        public float maxRayDist = 100f;
        public float damage;
        public RaycastHit rayHit;
        public GameObject vfxBulletHit;
    }

    /// <summary>
    /// Casts the shot's ray; -1 takes the bullet mask.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool CastWeaponRay(Transform alignTransform, ref WeaponHitData weaponRayData, Vector3 originPos, int altRayCastMask = -1)
    {
        int mask = altRayCastMask == -1 ? LayerManager.MASK_BULLETWEAPON_RAY : altRayCastMask;
        return Physics.Raycast(originPos, weaponRayData.fireDir, out weaponRayData.rayHit, weaponRayData.maxRayDist, mask);
    }
}

namespace Gear
{
    public class ItemEquippable : Item
    {
        public PlayerAgent Owner;

        public Transform MuzzleAlign => transform;
        public Weapon WeaponComp => this as Weapon;
        public bool IsWeapon => WeaponComp != null;
    }

    public class MeleeWeaponThirdPerson : ItemEquippable
    {
    }

    public class BulletWeapon : Weapon
    {
        public AmmoType AmmoType;
        public int m_clip;
        public int ClipSize = 30;
        public float m_damage = 5f;

        public float GetCurrentClipRel() => (float)m_clip / ClipSize;

        /// <summary>
        /// Applies a hit: the hit effect moves to the hit point and the agent whose collider the
        /// ray met takes the damage. True when an agent was hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool BulletHit(WeaponHitData weaponRayData, bool doDamage, float additionalDis = 0f, uint damageSearchID = 0, bool allowDirectionalBonus = true)
        {
            if (weaponRayData.vfxBulletHit != null)
            {
                weaponRayData.vfxBulletHit.transform.position = weaponRayData.rayHit.point;
            }
            Agent agent = weaponRayData.rayHit.collider?.GetComponentInParent<Agent>();
            if (agent == null)
            {
                return false;
            }
            if (doDamage)
            {
                Dam_SyncedDamageBase damage = agent is PlayerAgent player ? player.Damage : ((EnemyAgent)agent).Damage;
                damage.BulletDamage(weaponRayData.damage, weaponRayData.owner);
            }
            return true;
        }
    }

    public class BulletWeaponSynced : BulletWeapon
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Fire()
        {
            FireRay();
        }

        /// <summary>
        /// One bullet from the clip along the muzzle.
        /// </summary>
        protected void FireRay()
        {
            if (m_clip <= 0)
            {
                return;
            }
            m_clip--;
            var hitData = new WeaponHitData { owner = Owner, fireDir = MuzzleAlign.forward, damage = m_damage };
            if (CastWeaponRay(MuzzleAlign, ref hitData, MuzzleAlign.position))
            {
                BulletHit(hitData, true);
            }
        }
    }

    public class ShotgunSynced : BulletWeaponSynced
    {
        public int m_pellets = 4;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Fire()
        {
            for (int pellet = 0; pellet < m_pellets; pellet++)
            {
                FireRay();
            }
        }
    }
}
