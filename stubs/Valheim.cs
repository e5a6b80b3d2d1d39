// Stand-in for Valheim, the game, in the global namespace as the game's types are: only the types
// and members that the plug-in and the host example use. State is set by the host; the methods
// that the plug-in patches do what the game would in a line or two, and are never inlined, so
// that Harmony's postfixes run in an optimised build too.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public ZDOID m_zdoid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.m_damage;

    public bool IsPlayer() => this is Player;

    public string GetHoverName() => name;

    public float GetHealthPercentage() => m_health / m_maxHealth;

    public ZDOID GetZDOID() => m_zdoid;
}

public class Humanoid : Character
{
    public ItemDrop.ItemData? RightItem { get; set; }
    public ItemDrop.ItemData? LeftItem { get; set; }
}

public class Player : Humanoid
{
    public static Player? m_localPlayer;

    public Ship? m_controlledShip;
    public Ship? m_standingOnShip;
    public bool m_encumbered;
    public Heightmap.Biome m_currentBiome;
    public ItemDrop.ItemData? m_ammoItem;
    private readonly SEMan m_seman = new();
    private CraftingStation? m_currentStation;
    private bool m_teleporting;

    /// <summary>A teleport that has started ends on the next frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => m_teleporting = false;

    public Ship? GetControlledShip() => m_controlledShip;

    public Ship? GetStandingOnShip() => m_standingOnShip;

    public bool IsEncumbered() => m_encumbered;

    public SEMan GetSEMan() => m_seman;

    public ItemDrop.ItemData? GetAmmoItem() => m_ammoItem;

    public Heightmap.Biome GetCurrentBiome() => m_currentBiome;

    public CraftingStation? GetCurrentCraftingStation() => m_currentStation;

    /// <summary>Fails while a teleport is under way.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        m_teleporting = true;
        transform.position = pos;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCraftingStation(CraftingStation? station) => m_currentStation = station;

    /// <summary>Only consumable items can be eaten.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item) => item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRespawn()
    {
    }
}

public struct ZDOID
{
    public long UserID;
}

public class Ship : MonoBehaviour
{
}

public class Heightmap
{
    public enum Biome
    {
        None,
        Meadows,
        Swamp,
        Mountain,
        Plains,
        Mistlands
    }
}

public class HitData
{
    public enum HitType
    {
        Undefined,
        Fall,
        Tree
    }

    public HitType m_hitType;
    public float m_damage;
    public Character? m_attacker;

    public Character? GetAttacker() => m_attacker;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType
        {
            None,
            Consumable,
            OneHandedWeapon,
            Bow,
            TwoHandedWeapon,
            Attach_Atgeir,
            TwoHandedWeaponLeft
        }

        public class SharedData
        {
            public ItemType m_itemType;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
        }

        public SharedData m_shared = new();
        public int m_stack = 1;
        public float m_durability = 100f;

        public float GetDurabilityPercentage() => m_durability / m_shared.m_maxDurability;
    }
}

public class SEMan
{
    public static readonly int s_statusEffectWet = "Wet".GetHashCode();
    public static readonly int s_statusEffectCold = "Cold".GetHashCode();
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();
    public static readonly int s_statusEffectShelter = "Shelter".GetHashCode();

    private readonly List<StatusEffect> m_statusEffects = new();

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
}

public class StatusEffect
{
    public string m_name = "";
    public int m_nameHash;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt) => !hold;
}

public class InventoryGui : MonoBehaviour
{
    /// <summary>Below zero while nothing is being crafted.</summary>
    private float m_craftTimer = -1f;
    public float m_craftDuration = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPressed() => m_craftTimer = 0f;

    /// <summary>Runs the craft timer; when it reaches the duration the item is crafted.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        if (m_craftTimer < 0f) return;
        m_craftTimer += dt;
        if (m_craftTimer < m_craftDuration) return;
        DoCrafting(player);
        m_craftTimer = -1f;
    }

    /// <summary>Would add the crafted item to the player's inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
    }
}

public class Fish : MonoBehaviour
{
    private bool m_picked;

    public string GetHoverName() => name;

    /// <summary>A fish can be picked up once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Pickup(Humanoid character)
    {
        if (m_picked) return false;
        m_picked = true;
        return true;
    }
}

public class Tameable : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Tame()
    {
    }
}

public class RandomEvent
{
    public string m_name = "";
}

public class RandEventSystem : MonoBehaviour
{
    public RandomEvent? m_activeEvent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActiveEvent(RandomEvent ev, bool end = false) => m_activeEvent = end ? null : ev;
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 10f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.m_damage;
}

public class Plant : MonoBehaviour
{
}

public class Pickable : MonoBehaviour
{
    private bool m_picked;

    public string GetHoverName() => name;

    /// <summary>A pickable takes no item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    /// <summary>A pickable can be picked once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_picked) return false;
        m_picked = true;
        return true;
    }
}

public class BossStone : MonoBehaviour
{
}

public class ItemStand : MonoBehaviour
{
    private ItemDrop.ItemData? m_attachedItem;

    /// <summary>Takes the item when the stand is empty.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_attachedItem != null) return false;
        m_attachedItem = item;
        return true;
    }
}

public class EnvSetup
{
    public bool m_isWet;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan? instance;

    public EnvSetup m_currentEnv = new();

    public EnvSetup GetCurrentEnvironment() => m_currentEnv;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}

public class Talker : MonoBehaviour
{
    public enum Type
    {
        Normal
    }
}

public class UserInfo
{
}

public class Chat : MonoBehaviour
{
    public static Chat? instance;

    /// <summary>Every text that was shown above a character, for a test to read.</summary>
    public readonly List<string> m_worldTexts = new();

    private void AddInworldText(GameObject go, long senderID, Vector3 position, Talker.Type type, UserInfo user, string text)
    {
        m_worldTexts.Add(text);
        Console.WriteLine($"[{go.name}] {text}");
    }
}

public class Localization
{
    public static Localization? instance;

    /// <summary>The game's language name: English, Russian, ...</summary>
    public string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    /// <summary>The game's translation tables are not here, so text comes back as given.</summary>
    public string Localize(string text) => text;
}
