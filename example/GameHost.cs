/*
 * Drives the plug-in from typed player actions. The constructor builds a small game world with a
 * chat, an environment, an inventory GUI, an event system and a local player in the Meadows, and
 * adds MyEmotionsPlugin as its last step. Do looks up the first word of each line in a table of
 * actions and runs that action with the rest of the line. It then always advances one frame, and
 * the frame updates the environment, the player and the recipe timer. Wait keeps those frames
 * running for real time. Set edits the plug-in's bound config entries by section and key, and Stop
 * destroys the plug-in's object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using BepInEx;
using MyEmotions.Emotions;
using UnityEngine;

namespace MyEmotions.Example
{
    /// <summary>
    /// Plays the host's part: builds the game world from the stand-ins, loads the plug-in as
    /// BepInEx does, and turns each player action into the game's call, followed by a frame.
    /// </summary>
    public sealed class GameHost
    {
        private readonly Player _player;
        private readonly InventoryGui _inventoryGui;
        private readonly RandEventSystem _randEventSystem;
        private readonly Dictionary<string, Action<string>> _actions;
        /// <summary>
        /// Holds the time of the previous frame, so Frame can pass the recipe update the unscaled
        /// seconds since then. It starts at construction time.
        /// </summary>
        private float _lastFrameTime = Time.unscaledTime;

        public GameHost(string configPath)
        {
            // Everything the game provides is in place before the plug-in component is added as
            // the constructor's last step.
            Paths.ConfigPath = configPath;
            var game = new GameObject("_GameMain");
            global::Chat.instance = game.AddComponent<global::Chat>();
            EnvMan.instance = game.AddComponent<EnvMan>();
            _inventoryGui = game.AddComponent<InventoryGui>();
            _randEventSystem = game.AddComponent<RandEventSystem>();
            Localization.instance = new Localization();
            _player = Spawn<Player>("Player");
            _player.m_currentBiome = Heightmap.Biome.Meadows;
            // Making this player the local player lets code that asks for the local player find
            // it. Tests clear it to check the fallback when there is none.
            Player.m_localPlayer = _player;

            // Each action receives the text after its key, or "" when there is none, so actions
            // that ignore it take _. "set" splits that text into three parts, so a value may
            // contain spaces: "set EN.Situations.DeathsquitoAttack Phrases Bitten by {enemy}"
            // gives the value "Bitten by {enemy}". "equip sword" puts a one-handed weapon in the
            // right hand and empties the left, "equip bow" puts a bow in the left hand, and any
            // other word empties both hands. "health 20" sets 0.2 times the maximum health.
            // "steer" and "aboard" spawn a new Karve each time they are turned on.
            _actions = new Dictionary<string, Action<string>>
            {
                ["language"] = name => Localization.instance.m_language = name,
                ["set"] = setting => Set(setting.Split(' ', 3)),
                ["wait"] = seconds => Wait(float.Parse(seconds, CultureInfo.InvariantCulture)),
                ["rain"] = on => EnvMan.instance.m_currentEnv.m_isWet = On(on),
                ["fog"] = on => (RenderSettings.fog, RenderSettings.fogDensity) = (On(on), On(on) ? 0.05f : 0f),
                ["wet"] = on => StatusEffect(SEMan.s_statusEffectWet, On(on)),
                ["cold"] = on => StatusEffect(SEMan.s_statusEffectCold, On(on)),
                ["rested"] = on => StatusEffect(SEMan.s_statusEffectRested, On(on)),
                ["shelter"] = on => StatusEffect(SEMan.s_statusEffectShelter, On(on)),
                ["steer"] = on => _player.m_controlledShip = On(on) ? Spawn<Ship>("Karve") : null,
                ["aboard"] = on => _player.m_standingOnShip = On(on) ? Spawn<Ship>("Karve") : null,
                ["equip"] = item => (_player.RightItem, _player.LeftItem) = (
                    item == "sword" ? Item(ItemDrop.ItemData.ItemType.OneHandedWeapon) : null,
                    item == "bow" ? Item(ItemDrop.ItemData.ItemType.Bow) : null),
                ["arrows"] = count => _player.m_ammoItem = new ItemDrop.ItemData { m_stack = int.Parse(count) },
                ["durability"] = percent => HeldWeapon().m_durability = Percent(percent) * HeldWeapon().m_shared.m_maxDurability,
                ["encumbered"] = on => _player.m_encumbered = On(on),
                ["health"] = percent => _player.m_health = Percent(percent) * _player.m_maxHealth,
                ["biome"] = name => _player.m_currentBiome = Enum.Parse<Heightmap.Biome>(name, true),
                ["hit"] = attacker => _player.Damage(new HitData { m_attacker = Spawn<Character>(attacker), m_damage = 1f }),
                ["fall"] = _ => _player.Damage(new HitData { m_hitType = HitData.HitType.Fall, m_damage = 1f }),
                ["teleport"] = _ => _player.TeleportTo(default, Quaternion.identity, true),
                ["cauldron"] = _ => OpenCraftingStation("piece_cauldron"),
                ["workbench"] = _ => OpenCraftingStation("piece_workbench"),
                ["craft"] = _ => _inventoryGui.OnCraftPressed(),
                ["eat"] = _ => _player.EatFood(Item(ItemDrop.ItemData.ItemType.Consumable)),
                ["die"] = _ => _player.OnDeath(),
                ["respawn"] = _ => _player.OnRespawn(),
                ["fish"] = name => Spawn<Fish>(name).Pickup(_player),
                ["tame"] = name => Spawn<Character>(name).gameObject.AddComponent<Tameable>().Tame(),
                ["event"] = name => _randEventSystem.SetActiveEvent(new RandomEvent { m_name = name }),
                ["tree"] = _ => FellTree(Spawn<TreeBase>("Beech")),
                ["pick"] = name => Spawn<Pickable>(name).Interact(_player, false, false),
                ["harvest"] = name => Spawn<Plant>(name).gameObject.AddComponent<Pickable>().Interact(_player, false, false),
                ["boss"] = name => PlaceOffering(Spawn<BossStone>(name)),
            };

            // The plug-in is added on its own object, which Stop destroys.
            Plugin = new GameObject("BepInEx_Manager").AddComponent<MyEmotionsPlugin>();
        }

        public MyEmotionsPlugin Plugin { get; }

        /// <summary>One action a line: a word, then its argument.</summary>
        public void Do(string line)
        {
            // The line is split at the first space only: "biome Swamp" gives the key "biome" and
            // the argument "Swamp", and "eat" gives only the key. A blank line gives the key "",
            // which is unknown.
            var parts = line.Trim().Split(' ', 2);
            if (!_actions.TryGetValue(parts[0], out var action))
            {
                // An unknown action changes nothing, and no frame runs for it.
                Console.WriteLine($"Unknown action: '{line}'.");
                return;
            }

            action(parts.Length > 1 ? parts[1] : "");
            // Each known action is followed by exactly one frame, so a state that is checked every
            // frame is seen right after the action that changed it.
            Frame();
        }

        /// <summary>The end of the input: the plug-in is destroyed, as when the game quits.</summary>
        public void Stop() => UnityEngine.Object.Destroy(Plugin.gameObject);

        private void Frame()
        {
            EnvMan.instance!.Update();
            _player.Update();
            // If frames are 0.2 s apart, the recipe update receives 0.2.
            _inventoryGui.UpdateRecipe(_player, Time.unscaledTime - _lastFrameTime);
            _lastFrameTime = Time.unscaledTime;
        }

        /// <summary>Frames keep running for that many real seconds.</summary>
        private void Wait(float seconds)
        {
            // "wait 0" makes until equal to the current time, so the loop runs no frame. The frame
            // that Do runs afterwards still happens.
            var until = Time.unscaledTime + seconds;
            while (Time.unscaledTime < until)
            {
                Frame();
                // The sleep spaces frames about 10 ms apart, so a one-second wait runs roughly a
                // hundred frames.
                Thread.Sleep(10);
            }
        }

        /// <summary>The Configuration Manager's edit: section, key, value.</summary>
        private void Set(string[] setting) => Plugin.Config[setting[0], setting[1]].SetSerializedValue(setting[2]);

        private void StatusEffect(int nameHash, bool on)
        {
            var statusEffects = _player.GetSEMan().GetStatusEffects();
            // Any copy of the effect is removed first, so turning it on twice still leaves exactly
            // one, and "off" leaves none.
            statusEffects.RemoveAll(statusEffect => statusEffect.m_nameHash == nameHash);
            if (on) statusEffects.Add(new StatusEffect { m_nameHash = nameHash });
        }

        /// <summary>
        /// The right hand is tried first, so after "equip bow" this returns the bow held in the
        /// left hand.
        /// </summary>
        private ItemDrop.ItemData HeldWeapon() => _player.RightItem ?? _player.LeftItem!;

        /// <summary>Interact, then SetCraftingStation, as the game does.</summary>
        private void OpenCraftingStation(string name)
        {
            var station = Spawn<CraftingStation>(name);
            // The station's name is the object name with a leading "$", for example
            // "$piece_cauldron".
            station.m_name = "$" + name;
            // The player gets the station only when the interaction succeeds.
            if (station.Interact(_player, false, false)) _player.SetCraftingStation(station);
        }

        /// <summary>The offering goes on the item stand of the boss stone.</summary>
        private void PlaceOffering(BossStone bossStone)
        {
            var itemStand = Spawn<ItemStand>("itemstand");
            // Parenting places the stand under the boss stone. DetectionRuleTests shows that a
            // stand with no boss stone above it is ignored.
            itemStand.transform.parent = bossStone.transform;
            itemStand.UseItem(_player, Item(ItemDrop.ItemData.ItemType.None));
        }

        /// <summary>A hit of the tree's whole health.</summary>
        private static void FellTree(TreeBase tree) =>
            tree.Damage(new HitData { m_hitType = HitData.HitType.Tree, m_damage = tree.m_health });

        /// <summary>
        /// The object is named after the argument, which is how "hit Greyling" or "fish Pike" pass
        /// a creature's name.
        /// </summary>
        private static T Spawn<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// Only the exact text "on" counts; "ON" or "yes" means off.
        /// </summary>
        private static bool On(string state) => state == "on";

        /// <summary>
        /// The text is parsed with the invariant culture and not clamped: "20" gives 0.2 and "150"
        /// gives 1.5.
        /// </summary>
        private static float Percent(string percent) => float.Parse(percent, CultureInfo.InvariantCulture) / 100f;

        /// <summary>
        /// Every item built here uses durability, so "durability 0" can break a weapon made this
        /// way.
        /// </summary>
        private static ItemDrop.ItemData Item(ItemDrop.ItemData.ItemType type) =>
            new ItemDrop.ItemData { m_shared = { m_itemType = type, m_useDurability = true } };
    }
}
