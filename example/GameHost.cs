using System;
using System.Collections.Generic;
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
        private readonly Dictionary<string, Action<string>> _actions;
        private float _lastFrameTime = Time.unscaledTime;

        public GameHost(string configPath)
        {
            Paths.ConfigPath = configPath;
            var game = new GameObject("_GameMain");
            global::Chat.instance = game.AddComponent<global::Chat>();
            EnvMan.instance = game.AddComponent<EnvMan>();
            _inventoryGui = game.AddComponent<InventoryGui>();
            Localization.instance = new Localization();
            _player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = _player;

            _actions = new Dictionary<string, Action<string>>
            {
                ["eat"] = _ => _player.EatFood(Item(ItemDrop.ItemData.ItemType.Consumable)),
            };

            Plugin = new GameObject("BepInEx_Manager").AddComponent<MyEmotionsPlugin>();
        }

        public MyEmotionsPlugin Plugin { get; }

        /// <summary>One action a line: a word, then its argument.</summary>
        public void Do(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            if (!_actions.TryGetValue(parts[0], out var action))
            {
                Console.WriteLine($"Unknown action: '{line}'.");
                return;
            }

            action(parts.Length > 1 ? parts[1] : "");
            Frame();
        }

        /// <summary>The end of the input: the plug-in is destroyed, as when the game quits.</summary>
        public void Stop() => UnityEngine.Object.Destroy(Plugin.gameObject);

        private void Frame()
        {
            EnvMan.instance!.Update();
            _player.Update();
            _inventoryGui.UpdateRecipe(_player, Time.unscaledTime - _lastFrameTime);
            _lastFrameTime = Time.unscaledTime;
        }

        private static ItemDrop.ItemData Item(ItemDrop.ItemData.ItemType type) =>
            new ItemDrop.ItemData { m_shared = { m_itemType = type } };
    }
}
