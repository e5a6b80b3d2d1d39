/*
 * Watches the game through Harmony postfixes and turns what the local player experiences into
 * EmotionSituation values passed to EmotionSituationHandler.TryHandle, sometimes with a dictionary
 * of placeholder values such as an enemy or fish name. Initialize must supply the handler and
 * logger, and ApplyPatches installs the hooks; every postfix returns early while the handler is
 * null, so Shutdown silences them without unpatching. Polled states are computed once per
 * Player.Update and compared with the previous frame's values in shared static fields, so most
 * situations fire only on a rising edge. Rain, fog, wet and cold instead call TryHandle on every
 * update while true. Event hooks such as eating, teleporting or dying fire once after the original
 * method reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using MyEmotions.Emotions.Phrases;
using MyEmotions.Emotions.Situations;
using UnityEngine;

namespace MyEmotions.Emotions.Detection
{
    /// <summary>
    /// Holds the previous-frame snapshot in static fields, so one instance of the mod and one local
    /// player are assumed at a time.
    /// </summary>
    internal static class SituationDetectionPatches
    {
        /// <summary>
        /// Fog counts as present only while RenderSettings.fog is on and fogDensity is at least
        /// this value.
        /// </summary>
        private const float FogDensityThreshold = 0.01f;
        /// <summary>
        /// A changed raw fog reading must persist this many unscaled seconds before the stable fog
        /// state follows it.
        /// </summary>
        private const float FogStateStabilizationSeconds = 1f;
        /// <summary>
        /// An equipped weapon that uses durability counts as broken once GetDurabilityPercentage is
        /// at or below this value.
        /// </summary>
        private const float BrokenWeaponDurabilityThreshold = 0.01f;

        /// <summary>
        /// Null until Initialize and again after Shutdown; every postfix checks it first and does
        /// nothing while it is null.
        /// </summary>
        private static EmotionSituationHandler? _situationHandler;
        private static ManualLogSource? _logger;
        /// <summary>
        /// Only used to log rain state changes; RainStarted itself is not edge-triggered.
        /// </summary>
        private static bool _wasRaining;
        private static bool _wasFoggy;
        /// <summary>
        /// _hasFogCandidate, _fogCandidate and _fogCandidateSince track the latest raw fog reading
        /// and when it began, for the one-second stabilization in GetStableFogState.
        /// </summary>
        private static bool _hasFogCandidate;
        private static bool _fogCandidate;
        private static float _fogCandidateSince;
        private static bool _wasSailing;
        private static bool _wasOnShip;
        private static bool _wasBowEquipped;
        private static bool _wasWeaponDrawn;
        /// <summary>
        /// Set once ammo is seen while a bow is equipped, so ArrowsDepleted fires only after arrows
        /// actually ran out, not when a bow is equipped with none.
        /// </summary>
        private static bool _hadArrowsWhileBow;
        /// <summary>
        /// Crafting state from the previous InventoryGui.UpdateRecipe call, used to detect the
        /// moment the craft timer stops.
        /// </summary>
        private static bool _wasCrafting;
        private static bool _wasCraftingAtCauldron;
        /// <summary>
        /// False until the first biome is recorded, so the biome the player starts in never counts
        /// as entered.
        /// </summary>
        private static bool _hasBiome;
        private static Heightmap.Biome _lastBiome;
        private static bool _wasEncumbered;
        private static bool _wasLowHealth;
        private static bool _wasWeaponBroken;
        /// <summary>
        /// False until the first player update stores a shelter value; without it a player loading
        /// in under a roof would fire ShelterEntered.
        /// </summary>
        private static bool _hasShelterState;
        private static bool _wasUnderRoof;
        /// <summary>
        /// Same first-frame guard for the Rested effect, so neither RestedBuffStarted nor
        /// RestedBuffExpired fires on the first update.
        /// </summary>
        private static bool _hasRestedState;
        private static bool _wasRested;

        /// <summary>
        /// Stores the collaborators, throwing on null, and resets every remembered state so
        /// detection starts fresh and first-frame guards apply again.
        /// </summary>
        public static void Initialize(EmotionSituationHandler situationHandler, ManualLogSource logger)
        {
            _situationHandler = situationHandler ?? throw new ArgumentNullException(nameof(situationHandler));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _wasRaining = false;
            _wasFoggy = false;
            _hasFogCandidate = false;
            _fogCandidate = false;
            _fogCandidateSince = 0.0f;
            _wasSailing = false;
            _wasOnShip = false;
            _wasBowEquipped = false;
            _wasWeaponDrawn = false;
            _hadArrowsWhileBow = false;
            _wasCrafting = false;
            _wasCraftingAtCauldron = false;
            _hasBiome = false;
            _lastBiome = Heightmap.Biome.None;
            _wasEncumbered = false;
            _wasLowHealth = false;
            _wasWeaponBroken = false;
            _hasShelterState = false;
            _wasUnderRoof = false;
            _hasRestedState = false;
            _wasRested = false;
        }

        /// <summary>
        /// Clears the handler and logger and resets all state; the Harmony patches stay installed
        /// but their postfixes return immediately.
        /// </summary>
        public static void Shutdown()
        {
            _situationHandler = null;
            _logger = null;
            _wasRaining = false;
            _wasFoggy = false;
            _hasFogCandidate = false;
            _fogCandidate = false;
            _fogCandidateSince = 0.0f;
            _wasSailing = false;
            _wasOnShip = false;
            _wasBowEquipped = false;
            _wasWeaponDrawn = false;
            _hadArrowsWhileBow = false;
            _wasCrafting = false;
            _wasCraftingAtCauldron = false;
            _hasBiome = false;
            _lastBiome = Heightmap.Biome.None;
            _wasEncumbered = false;
            _wasLowHealth = false;
            _wasWeaponBroken = false;
            _hasShelterState = false;
            _wasUnderRoof = false;
            _hasRestedState = false;
            _wasRested = false;
        }

        /// <summary>
        /// Each postfix is bound by Harmony parameter names: __instance, __result and names
        /// matching the original method's parameters (hit, user, station, player, ev, end), so
        /// renaming a postfix parameter stops it from receiving that value.
        /// </summary>
        public static void ApplyPatches(Harmony harmony)
        {
            if (harmony == null) throw new ArgumentNullException(nameof(harmony));

            var envManUpdate = AccessTools.Method(typeof(EnvMan), "Update");
            harmony.Patch(envManUpdate, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(EnvManUpdatePostfix)));

            var playerUpdate = AccessTools.Method(typeof(Player), "Update");
            harmony.Patch(playerUpdate, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerUpdatePostfix)));

            // Explicit parameter types select one overload; the postfix reads the HitData after
            // the original method has run.
            var characterDamage = AccessTools.Method(typeof(Character), nameof(Character.Damage), new[] { typeof(HitData) });
            harmony.Patch(characterDamage, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(CharacterDamagePostfix)));

            var playerTeleportTo = AccessTools.Method(
                typeof(Player),
                nameof(Player.TeleportTo),
                new[] { typeof(Vector3), typeof(Quaternion), typeof(bool) });
            harmony.Patch(playerTeleportTo, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerTeleportToPostfix)));

            // Cauldron opening is detected by both this hook and SetCraftingStation, so one
            // opening can trigger two TryHandle calls, each logged with its detector name.
            var craftingStationInteract = AccessTools.Method(
                typeof(CraftingStation),
                nameof(CraftingStation.Interact),
                new[] { typeof(Humanoid), typeof(bool), typeof(bool) });
            harmony.Patch(craftingStationInteract, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(CraftingStationInteractPostfix)));

            var playerSetCraftingStation = AccessTools.Method(
                typeof(Player),
                nameof(Player.SetCraftingStation),
                new[] { typeof(CraftingStation) });
            harmony.Patch(playerSetCraftingStation, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerSetCraftingStationPostfix)));

            // DoCrafting and OnCraftPressed both report CauldronCookingStarted, and UpdateRecipe
            // watches the craft timer to report when crafting finishes.
            var inventoryGuiDoCrafting = AccessTools.Method(
                typeof(InventoryGui),
                "DoCrafting",
                new[] { typeof(Player) });
            harmony.Patch(inventoryGuiDoCrafting, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(InventoryGuiDoCraftingPostfix)));

            var inventoryGuiOnCraftPressed = AccessTools.Method(typeof(InventoryGui), "OnCraftPressed");
            harmony.Patch(inventoryGuiOnCraftPressed, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(InventoryGuiOnCraftPressedPostfix)));

            var inventoryGuiUpdateRecipe = AccessTools.Method(
                typeof(InventoryGui),
                "UpdateRecipe",
                new[] { typeof(Player), typeof(float) });
            harmony.Patch(inventoryGuiUpdateRecipe, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(InventoryGuiUpdateRecipePostfix)));

            var playerEatFood = AccessTools.Method(typeof(Player), nameof(Player.EatFood), new[] { typeof(ItemDrop.ItemData) });
            harmony.Patch(playerEatFood, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerEatFoodPostfix)));

            var playerOnDeath = AccessTools.Method(typeof(Player), "OnDeath");
            harmony.Patch(playerOnDeath, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerDeathPostfix)));

            var playerOnRespawn = AccessTools.Method(typeof(Player), "OnRespawn");
            harmony.Patch(playerOnRespawn, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerRespawnPostfix)));

            var fishPickup = AccessTools.Method(typeof(Fish), nameof(Fish.Pickup), new[] { typeof(Humanoid) });
            harmony.Patch(fishPickup, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(FishPickupPostfix)));

            var tameableTame = AccessTools.Method(typeof(Tameable), "Tame");
            harmony.Patch(tameableTame, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(TameableTamePostfix)));

            var randomEventSetActive = AccessTools.Method(
                typeof(RandEventSystem),
                nameof(RandEventSystem.SetActiveEvent),
                new[] { typeof(RandomEvent), typeof(bool) });
            harmony.Patch(randomEventSetActive, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(RandomEventSetActivePostfix)));

            var treeBaseDamage = AccessTools.Method(typeof(TreeBase), nameof(TreeBase.Damage), new[] { typeof(HitData) });
            harmony.Patch(treeBaseDamage, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(TreeBaseDamagePostfix)));

            // Using an item on a pickable and interacting with it by hand both lead to
            // HandlePickableGathered.
            var pickableUseItem = AccessTools.Method(typeof(Pickable), nameof(Pickable.UseItem), new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) });
            harmony.Patch(pickableUseItem, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PickableUseItemPostfix)));

            var pickableInteract = AccessTools.Method(typeof(Pickable), nameof(Pickable.Interact), new[] { typeof(Humanoid), typeof(bool), typeof(bool) });
            harmony.Patch(pickableInteract, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PickableInteractPostfix)));

            var itemStandUseItem = AccessTools.Method(typeof(ItemStand), nameof(ItemStand.UseItem), new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) });
            harmony.Patch(itemStandUseItem, postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(ItemStandUseItemPostfix)));
        }

        /// <summary>
        /// Runs every environment update; a missing EnvMan or environment counts as not raining.
        /// </summary>
        private static void EnvManUpdatePostfix()
        {
            if (_situationHandler == null) return;

            var environment = EnvMan.instance?.GetCurrentEnvironment();
            bool raining = environment != null && environment.m_isWet;

            if (raining != _wasRaining)
            {
                _logger?.LogInfo($"Rain detector state changed: {raining}.");
            }

            // TryHandle is called every frame while raining, and only handled calls are logged so
            // the log is not flooded.
            if (raining)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.RainStarted);
                if (handled)
                {
                    _logger?.LogInfo($"RainStarted detected. Phrase handled: {handled}.");
                }
            }

            _wasRaining = raining;
        }

        /// <summary>
        /// Handles the local player only: it computes this frame's states, fires transitions
        /// against the stored previous values, and then overwrites those values at the end.
        /// </summary>
        private static void PlayerUpdatePostfix(Player __instance)
        {
            if (_situationHandler == null || __instance != Player.m_localPlayer) return;

            bool sailing = __instance.GetControlledShip() != null;
            // Raw fog is passed through GetStableFogState, so brief flickers in render fog do not
            // change the result.
            bool foggy = GetStableFogState(
                RenderSettings.fog && RenderSettings.fogDensity >= FogDensityThreshold);
            bool onShip = __instance.GetStandingOnShip() != null;
            var rightHand = __instance.RightItem;
            var leftHand = __instance.LeftItem;
            // Prefers the right hand when it holds a weapon, otherwise uses whatever is in the
            // left hand. Example: sword right and shield left gives the sword; empty right and bow
            // left gives the bow.
            var activeWeapon = IsWeapon(rightHand) ? rightHand : leftHand;
            bool bowEquipped = activeWeapon?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Bow;
            // A bow is excluded here so equipping it fires BowEquipped rather than WeaponDrawn.
            bool weaponDrawn = IsWeapon(activeWeapon) && !bowEquipped;
            bool encumbered = __instance.IsEncumbered();
            // Low health begins at 25% of maximum or less; LowHealthStarted fires again only after
            // health rises above that and falls back.
            bool lowHealth = __instance.GetHealthPercentage() <= 0.25f;
            bool underRoof = IsUnderRoof(__instance);
            bool rested = HasRestedEffect(__instance);
            bool wet = HasStatusEffect(__instance, "Wet");
            bool cold = HasStatusEffect(__instance, "Cold");
            // Only weapons with m_useDurability can count as broken, and the same IsWeapon rule as
            // activeWeapon applies.
            bool weaponBroken = activeWeapon != null
                && IsWeapon(activeWeapon)
                && activeWeapon.m_shared != null
                && activeWeapon.m_shared.m_useDurability
                && activeWeapon.GetDurabilityPercentage() <= BrokenWeaponDurabilityThreshold;
            // Biome transitions are checked on every update, independent of the other states.
            DetectBiomeTransition(__instance.GetCurrentBiome());

            // Like rain, fog calls TryHandle every frame while the stable state is foggy.
            if (foggy)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.FogStarted);
                if (handled)
                {
                    _logger?.LogInfo($"FogStarted detected. Phrase handled: {handled}.");
                }
            }

            if (sailing && !_wasSailing)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.SailingStarted);
                _logger?.LogInfo($"SailingStarted detected. Phrase handled: {handled}.");
            }

            // Standing on a ship fires BoardedShip only while not steering; stepping aboard and
            // taking the helm in the same frame fires only SailingStarted.
            if (onShip && !_wasOnShip && !sailing)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.BoardedShip);
                _logger?.LogInfo($"BoardedShip detected. Phrase handled: {handled}.");
            }

            if (bowEquipped && !_wasBowEquipped)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.BowEquipped);
                _logger?.LogInfo($"BowEquipped detected. Phrase handled: {handled}.");
            }

            if (weaponDrawn && !_wasWeaponDrawn)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.WeaponDrawn);
                _logger?.LogInfo($"WeaponDrawn detected. Phrase handled: {handled}.");
            }

            if (encumbered && !_wasEncumbered)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.EncumberedStarted);
                _logger?.LogInfo($"EncumberedStarted detected. Phrase handled: {handled}.");
            }

            if (lowHealth && !_wasLowHealth)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.LowHealthStarted);
                _logger?.LogInfo($"LowHealthStarted detected. Phrase handled: {handled}.");
            }

            if (weaponBroken && !_wasWeaponBroken)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.WeaponBroken);
                _logger?.LogInfo($"WeaponBroken detected. Phrase handled: {handled}.");
            }

            if (wet)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.WetStarted);
                if (handled)
                {
                    _logger?.LogInfo($"WetStarted detected. Phrase handled: {handled}.");
                }
            }

            if (cold)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.ColdStarted);
                if (handled)
                {
                    _logger?.LogInfo($"ColdStarted detected. Phrase handled: {handled}.");
                }
            }

            // The ShelterEntered check fires only on the move from no Shelter effect to Shelter,
            // and never on the first update after Initialize.
            if (_hasShelterState && underRoof && !_wasUnderRoof)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.ShelterEntered);
                _logger?.LogInfo($"ShelterEntered detected. Phrase handled: {handled}.");
            }

            // Fires on both edges: RestedBuffStarted when the Rested effect appears and
            // RestedBuffExpired when it goes away.
            if (_hasRestedState && rested != _wasRested)
            {
                // The _hasRestedState guard skips the first update, so an effect already present
                // at load counts as neither start nor expiry.
                var situation = rested ? EmotionSituation.RestedBuffStarted : EmotionSituation.RestedBuffExpired;
                bool handled = _situationHandler.TryHandle(situation);
                _logger?.LogInfo($"{situation} detected. Phrase handled: {handled}.");
            }

            // While a bow is equipped, ArrowsDepleted fires once when ammo goes from present to
            // missing or zero. The flag is then cleared, so it stays silent until arrows are seen
            // again. Unequipping the bow also clears it.
            if (bowEquipped)
            {
                var ammo = __instance.GetAmmoItem();
                if (ammo != null && ammo.m_stack > 0)
                {
                    _hadArrowsWhileBow = true;
                }
                else if (_hadArrowsWhileBow)
                {
                    bool handled = _situationHandler.TryHandle(EmotionSituation.ArrowsDepleted);
                    _logger?.LogInfo($"ArrowsDepleted detected. Phrase handled: {handled}.");
                    _hadArrowsWhileBow = false;
                }
            }
            else
            {
                _hadArrowsWhileBow = false;
            }

            // Previous-frame values are written only after all comparisons above, because each
            // check depends on them still holding last frame's state.
            _wasFoggy = foggy;
            _wasSailing = sailing;
            _wasOnShip = onShip;
            _wasBowEquipped = bowEquipped;
            _wasWeaponDrawn = weaponDrawn;
            _wasEncumbered = encumbered;
            _wasLowHealth = lowHealth;
            _wasWeaponBroken = weaponBroken;
            _wasUnderRoof = underRoof;
            // Marks that a real shelter value is now stored, which enables ShelterEntered from the
            // next update on.
            _hasShelterState = true;
            _wasRested = rested;
            _hasRestedState = true;
        }

        /// <summary>
        /// The first call only records the biome. Later calls fire when the biome changes to one of
        /// the mapped ones. _lastBiome is updated for unmapped biomes too, so Meadows to Swamp to
        /// Meadows to Swamp fires SwampEntered twice.
        /// </summary>
        private static void DetectBiomeTransition(Heightmap.Biome currentBiome)
        {
            if (!_hasBiome)
            {
                _lastBiome = currentBiome;
                _hasBiome = true;
                return;
            }

            if (currentBiome == _lastBiome)
            {
                return;
            }

            _lastBiome = currentBiome;

            // Only Swamp, Plains, Mountain and Mistlands have situations; any other biome yields
            // null and is ignored.
            EmotionSituation? situation = currentBiome switch
            {
                Heightmap.Biome.Swamp => EmotionSituation.SwampEntered,
                Heightmap.Biome.Plains => EmotionSituation.PlainsEntered,
                Heightmap.Biome.Mountain => EmotionSituation.MountainsEntered,
                Heightmap.Biome.Mistlands => EmotionSituation.MistlandsEntered,
                _ => null
            };

            // The new biome was already recorded above, so a transition seen while the handler is
            // null is lost rather than deferred.
            if (!situation.HasValue || _situationHandler == null) return;

            bool handled = _situationHandler.TryHandle(situation.Value);
            _logger?.LogInfo($"{situation.Value} detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Bows count as weapons here, so activeWeapon can be a bow; shields, tools and missing
        /// items do not.
        /// </summary>
        private static bool IsWeapon(ItemDrop.ItemData? item)
        {
            return item?.m_shared?.m_itemType is
                ItemDrop.ItemData.ItemType.OneHandedWeapon or
                ItemDrop.ItemData.ItemType.Bow or
                ItemDrop.ItemData.ItemType.TwoHandedWeapon or
                ItemDrop.ItemData.ItemType.Attach_Atgeir or
                ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
        }

        /// <summary>
        /// Returns a debounced fog state. A changed raw reading restarts the candidate timer, a
        /// reading that matches the stable state is returned at once, and otherwise the old state
        /// is kept until the candidate has lasted one second. Example: stable false and raw true
        /// from t=10 gives false at 10.5 and true at 11.0; if raw drops back to false at 10.7, the
        /// timer resets and false is returned. The stable state lives in _wasFoggy, which
        /// PlayerUpdatePostfix writes, so this depends on the caller storing its result.
        /// </summary>
        private static bool GetStableFogState(bool rawFoggy)
        {
            if (!_hasFogCandidate || rawFoggy != _fogCandidate)
            {
                _hasFogCandidate = true;
                _fogCandidate = rawFoggy;
                // Unscaled time keeps the one-second window independent of Time.timeScale.
                _fogCandidateSince = Time.unscaledTime;
            }

            if (rawFoggy == _wasFoggy)
            {
                return rawFoggy;
            }

            return Time.unscaledTime - _fogCandidateSince >= FogStateStabilizationSeconds
                ? _fogCandidate
                : _wasFoggy;
        }

        private static bool HasRestedEffect(Player player)
        {
            return HasStatusEffect(player, "Rested");
        }

        /// <summary>
        /// Shelter is read from the player's Shelter status effect; any non-player character gives
        /// false.
        /// </summary>
        private static bool IsUnderRoof(Character character)
        {
            return character is Player player && HasStatusEffect(player, "Shelter");
        }

        /// <summary>
        /// Scans the player's current status effects; a missing SEMan or effect list means the
        /// effect is absent.
        /// </summary>
        private static bool HasStatusEffect(Player player, string effectName)
        {
            var statusEffects = player.GetSEMan()?.GetStatusEffects();
            return statusEffects != null && statusEffects.Any(statusEffect => IsMatchingStatusEffect(statusEffect, effectName));
        }

        /// <summary>
        /// Matches first by a case-insensitive substring of m_name, so any effect whose name
        /// contains "Wet" matches "Wet". If that fails, it compares the effect's m_nameHash with
        /// the static hash field on SEMan that corresponds to the requested name.
        /// </summary>
        private static bool IsMatchingStatusEffect(StatusEffect statusEffect, string effectName)
        {
            if ((statusEffect.m_name ?? string.Empty).IndexOf(effectName, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            string? vanillaHashField = effectName switch
            {
                "Wet" => "s_statusEffectWet",
                "Cold" => "s_statusEffectCold",
                "Rested" => "s_statusEffectRested",
                "Shelter" => "s_statusEffectShelter",
                _ => null
            };

            // Names other than the four mapped ones can only match through the name substring test
            // above.
            if (vanillaHashField == null)
            {
                return false;
            }

            // Both fields are looked up by reflection on each call, for each status effect, every
            // frame. A field missing from the game version gives null, and the method then returns
            // false.
            var vanillaHash = AccessTools.Field(typeof(SEMan), vanillaHashField)?.GetValue(null);
            var statusEffectHash = AccessTools.Field(typeof(StatusEffect), "m_nameHash")?.GetValue(statusEffect);

            return vanillaHash != null
                && statusEffectHash != null
                && Convert.ToInt32(vanillaHash) == Convert.ToInt32(statusEffectHash);
        }

        /// <summary>
        /// Reacts only to damage taken by the local player. Fall damage returns immediately, before
        /// any attacker checks. Damage with no attacker or from another player is ignored.
        /// </summary>
        private static void CharacterDamagePostfix(Character __instance, HitData hit)
        {
            if (_situationHandler == null || Player.m_localPlayer == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            if (hit.m_hitType == HitData.HitType.Fall)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.FallDamageTaken);
                _logger?.LogInfo($"FallDamageTaken detected. Phrase handled: {handled}.");
                return;
            }

            var attacker = hit.GetAttacker();
            if (attacker == null || attacker.IsPlayer()) return;

            string attackerName = LocalizeGameText(attacker.GetHoverName());
            // The creature is checked by both its object name and its localized hover name, so
            // either can identify it.
            bool deathsquito = attacker.name.IndexOf("deathsquito", StringComparison.OrdinalIgnoreCase) >= 0
                || attackerName.IndexOf("deathsquito", StringComparison.OrdinalIgnoreCase) >= 0;
            var situation = deathsquito ? EmotionSituation.DeathsquitoAttack : EmotionSituation.HostileCreatureAttack;

            // Deathsquito attacks carry no data; other creatures pass their localized name under
            // the "enemy" key.
            var data = deathsquito
                ? null
                : new Dictionary<string, string> { ["enemy"] = attackerName };

            bool wasHandled = _situationHandler.TryHandle(situation, data);
            _logger?.LogInfo($"{situation} detected from '{attackerName}'. Phrase handled: {wasHandled}.");
        }

        /// <summary>
        /// __result is the original method's return value, so a teleport that reports failure is
        /// ignored.
        /// </summary>
        private static void PlayerTeleportToPostfix(Player __instance, bool __result)
        {
            if (_situationHandler == null || !__result || __instance != Player.m_localPlayer)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.PortalUsed);
            _logger?.LogInfo($"Player teleport detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Only a successful interaction by the local player with a station whose name contains
        /// "cauldron" counts.
        /// </summary>
        private static void CraftingStationInteractPostfix(CraftingStation __instance, Humanoid user, bool __result)
        {
            if (_situationHandler == null || !__result || user != Player.m_localPlayer)
            {
                return;
            }

            if (!IsCauldron(__instance)) return;

            HandleCauldronOpened("CraftingStation.Interact");
        }

        private static void PlayerSetCraftingStationPostfix(Player __instance, CraftingStation station)
        {
            if (_situationHandler == null || __instance != Player.m_localPlayer || !IsCauldron(station))
            {
                return;
            }

            HandleCauldronOpened("Player.SetCraftingStation");
        }

        /// <summary>
        /// Shared by both cauldron-opening hooks; the detector string only labels the log line.
        /// </summary>
        private static void HandleCauldronOpened(string detector)
        {
            bool handled = _situationHandler?.TryHandle(EmotionSituation.CauldronOpened) ?? false;
            _logger?.LogInfo($"CauldronOpened detected by {detector}. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Fires only when the local player's current crafting station is a cauldron at the moment
        /// crafting starts.
        /// </summary>
        private static void InventoryGuiDoCraftingPostfix(Player player)
        {
            if (_situationHandler == null || player != Player.m_localPlayer || !IsCauldron(player.GetCurrentCraftingStation()))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.CauldronCookingStarted);
            _logger?.LogInfo($"CauldronCookingStarted detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// OnCraftPressed receives no player, so the local player is read directly; a null player
        /// ends the check.
        /// </summary>
        private static void InventoryGuiOnCraftPressedPostfix()
        {
            var player = Player.m_localPlayer;
            if (_situationHandler == null || player == null || !IsCauldron(player.GetCurrentCraftingStation()))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.CauldronCookingStarted);
            _logger?.LogInfo($"CauldronCookingStarted detected by InventoryGui.OnCraftPressed. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Reads InventoryGui's private m_craftTimer by reflection, where a value above zero means
        /// crafting is in progress. If the field is missing, ?? supplies 0, so crafting is never
        /// detected.
        /// </summary>
        private static void InventoryGuiUpdateRecipePostfix(InventoryGui __instance, Player player)
        {
            if (_situationHandler == null || player != Player.m_localPlayer)
            {
                return;
            }

            bool cauldronStation = IsCauldron(player.GetCurrentCraftingStation());
            bool crafting = Convert.ToSingle(
                AccessTools.Field(typeof(InventoryGui), "m_craftTimer")?.GetValue(__instance) ?? 0.0f) > 0.0f;

            // Completion is the falling edge of the timer. The cauldron flag comes from the last
            // update while crafting was true, which chooses between CauldronCookingFinished and
            // CraftingCompleted.
            if (_wasCrafting && !crafting)
            {
                var situation = _wasCraftingAtCauldron
                    ? EmotionSituation.CauldronCookingFinished
                    : EmotionSituation.CraftingCompleted;
                bool handled = _situationHandler.TryHandle(situation);
                _logger?.LogInfo($"{situation} detected. Phrase handled: {handled}.");
            }

            _wasCrafting = crafting;
            _wasCraftingAtCauldron = crafting && cauldronStation;
        }

        /// <summary>
        /// A station is a cauldron when its m_name, component name or GameObject name contains
        /// "cauldron", ignoring case; null is never a cauldron.
        /// </summary>
        private static bool IsCauldron(CraftingStation? station)
        {
            if (station == null) return false;

            return ContainsCauldron(station.m_name)
                || ContainsCauldron(station.name)
                || ContainsCauldron(station.gameObject.name);
        }

        /// <summary>
        /// A null string makes IndexOf yield null, and comparing null with 0 is false, so null
        /// returns false.
        /// </summary>
        private static bool ContainsCauldron(string? value)
        {
            return value?.IndexOf("cauldron", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Only food the original method reports as eaten, by the local player, raises FoodEaten.
        /// </summary>
        private static void PlayerEatFoodPostfix(Player __instance, bool __result)
        {
            if (_situationHandler == null || !__result || __instance != Player.m_localPlayer)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.FoodEaten);
            _logger?.LogInfo($"FoodEaten detected. Phrase handled: {handled}.");
        }

        private static void PlayerDeathPostfix(Player __instance)
        {
            if (_situationHandler == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.PlayerDeath);
            _logger?.LogInfo($"PlayerDeath detected. Phrase handled: {handled}.");
        }

        private static void PlayerRespawnPostfix(Player __instance)
        {
            if (_situationHandler == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.PlayerRespawned);
            _logger?.LogInfo($"PlayerRespawned detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// "(Clone)" is removed from the hover name before localization, and the result is passed
        /// under the "fish" key.
        /// </summary>
        private static void FishPickupPostfix(Fish __instance, Humanoid character, bool __result)
        {
            if (_situationHandler == null || !__result || character != Player.m_localPlayer)
            {
                return;
            }

            string fishName = LocalizeGameText(__instance.GetHoverName().Replace("(Clone)", string.Empty));
            bool handled = _situationHandler.TryHandle(
                EmotionSituation.FishingCatch,
                new Dictionary<string, string> { ["fish"] = fishName });
            _logger?.LogInfo($"FishingCatch detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// There is no local-player check, so every completed taming raises TamedCreature. The name
        /// comes from the Character's hover name, or from the object name without "(Clone)" when
        /// there is no Character.
        /// </summary>
        private static void TameableTamePostfix(Tameable __instance)
        {
            if (_situationHandler == null) return;

            var character = __instance.GetComponent<Character>();
            string creature = character == null
                ? LocalizeGameText(__instance.name.Replace("(Clone)", string.Empty))
                : LocalizeGameText(character.GetHoverName());

            bool handled = _situationHandler.TryHandle(
                EmotionSituation.TamedCreature,
                new Dictionary<string, string> { ["creature"] = creature });
            _logger?.LogInfo($"TamedCreature detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Fires only when an event starts (end false) and its m_name contains "army" or "raid",
        /// ignoring case.
        /// </summary>
        private static void RandomEventSetActivePostfix(RandomEvent ev, bool end)
        {
            if (_situationHandler == null || end || ev == null)
            {
                return;
            }

            string eventName = ev.m_name ?? string.Empty;
            if (eventName.IndexOf("army", StringComparison.OrdinalIgnoreCase) < 0
                && eventName.IndexOf("raid", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.RaidStarted);
            _logger?.LogInfo($"RaidStarted detected for '{eventName}'. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Fires when a tree-type hit leaves the tree with health at or below zero. It only
        /// requires that some local player exists, not that this player dealt the hit.
        /// </summary>
        private static void TreeBaseDamagePostfix(TreeBase __instance, HitData hit)
        {
            if (_situationHandler == null || Player.m_localPlayer == null
                || hit.m_hitType != HitData.HitType.Tree || __instance.m_health > 0.0f)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.TreeFelled);
            _logger?.LogInfo($"TreeFelled detected. Phrase handled: {handled}.");
        }

        private static void PickableUseItemPostfix(Pickable __instance, Humanoid user, ItemDrop.ItemData item, bool __result)
        {
            HandlePickableGathered(__instance, user, __result);
        }

        private static void PickableInteractPostfix(Pickable __instance, Humanoid character, bool __result)
        {
            HandlePickableGathered(__instance, character, __result);
        }

        /// <summary>
        /// A Plant component on the pickable or a parent marks a cultivated crop (PlantHarvested);
        /// anything else is WildPlantGathered. The localized hover name is passed under "plant".
        /// </summary>
        private static void HandlePickableGathered(Pickable pickable, Humanoid user, bool wasPicked)
        {
            if (_situationHandler == null || !wasPicked || user != Player.m_localPlayer)
            {
                return;
            }

            var situation = pickable.GetComponent<Plant>() != null
                || pickable.GetComponentInParent<Plant>() != null
                    ? EmotionSituation.PlantHarvested
                    : EmotionSituation.WildPlantGathered;
            string plant = LocalizeGameText(pickable.GetHoverName());
            bool handled = _situationHandler.TryHandle(
                situation,
                new Dictionary<string, string> { ["plant"] = plant });
            _logger?.LogInfo($"{situation} detected for '{plant}'. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Blank text, or text given before Localization exists, is returned unchanged; otherwise
        /// the game's Localize resolves tokens in it.
        /// </summary>
        private static string LocalizeGameText(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || Localization.instance == null)
            {
                return text;
            }

            return Localization.instance.Localize(text);
        }

        /// <summary>
        /// Reacts only to a successful item placement by the local player on an item stand under a
        /// BossStone.
        /// </summary>
        private static void ItemStandUseItemPostfix(ItemStand __instance, Humanoid user, ItemDrop.ItemData item, bool __result)
        {
            if (_situationHandler == null || !__result || user != Player.m_localPlayer || __instance.GetComponentInParent<BossStone>() == null)
            {
                return;
            }

            // The boss name is the BossStone object's name without "(Clone)". The fallback is a
            // generic Russian or English word chosen by the selected game language.
            string boss = __instance.GetComponentInParent<BossStone>()?.name.Replace("(Clone)", string.Empty)
                ?? (EmotionLanguage.IsRussian(EmotionLanguage.GetSelectedGameLanguage()) ? "босс" : "boss");
            string localizedBoss = LocalizeGameText(boss);
            bool handled = _situationHandler.TryHandle(
                EmotionSituation.BossSummoned,
                new Dictionary<string, string> { ["boss"] = localizedBoss });
            _logger?.LogInfo($"BossSummoned detected. Phrase handled: {handled}.");
        }
    }
}
