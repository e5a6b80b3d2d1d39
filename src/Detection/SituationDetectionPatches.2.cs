/*
 * Turns game activity into EmotionSituation values for the local player and passes each one,
 * sometimes with text placeholders, to EmotionSituationHandler.TryHandle. Initialize stores the
 * handler and logger and resets the remembered state, ApplyPatches installs Harmony postfixes on
 * game methods, and Shutdown clears everything; every postfix returns early while the handler is
 * null, so patches installed before Initialize or left after Shutdown do nothing. One-shot hooks
 * such as eating, death or teleport report once per successful call. Per-frame hooks compare the
 * current state with static "was" fields to report changes, but rain, fog, wet and cold are
 * reported on every frame the condition holds.
 */
#nullable disable

using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using MyEmotions.Emotions.Situations;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MyEmotions.Emotions.Detection
{
    internal static class SituationDetectionPatches
    {
        /// <summary>
        /// Minimum RenderSettings.fogDensity that counts as fog; the weapon durability check in
        /// PlayerUpdatePostfix uses the same 0.01 value.
        /// </summary>
        private const float FogDensityThreshold = 0.01f;
        /// <summary>
        /// How long, in unscaled seconds, a new raw fog reading must hold before GetStableFogState
        /// reports it.
        /// </summary>
        private const float FogStateStabilizationSeconds = 1.0f;

        /// <summary>
        /// Null until Initialize and again after Shutdown; each postfix checks it first, so it
        /// works as the on/off switch for all detection.
        /// </summary>
        private static EmotionSituationHandler? _situationHandler;
        private static ManualLogSource? _logger;
        private static bool _wasRaining;
        private static bool _wasFoggy;
        /// <summary>
        /// The fog fields form a debouncer: _fogCandidate is the latest raw reading,
        /// _fogCandidateSince is when that reading began, and _hasFogCandidate is false until the
        /// first reading is recorded.
        /// </summary>
        private static bool _hasFogCandidate;
        private static bool _fogCandidate;
        private static float _fogCandidateSince;
        private static bool _wasSailing;
        private static bool _wasOnShip;
        private static bool _wasBowEquipped;
        private static bool _wasWeaponDrawn;
        /// <summary>
        /// Latch set while a bow is out with arrows, so ArrowsDepleted fires once on the change to
        /// no arrows, and not when a bow is equipped with an empty quiver.
        /// </summary>
        private static bool _hadArrowsWhileBow;
        private static bool _wasCauldronCrafting;
        private static bool _wasCrafting;
        private static bool _wasCraftingAtCauldron;
        /// <summary>
        /// False until the first biome is seen, so the starting biome is recorded without being
        /// reported as entered.
        /// </summary>
        private static bool _hasBiome;
        private static Heightmap.Biome _lastBiome;
        private static bool _wasEncumbered;
        private static bool _wasLowHealth;
        private static bool _wasWeaponBroken;
        /// <summary>
        /// The _has...State flags stay false until the first player update, so the state already
        /// present when play begins does not count as a change.
        /// </summary>
        private static bool _hasShelterState;
        private static bool _wasUnderRoof;
        private static bool _hasRestedState;
        private static bool _wasRested;

        /// <summary>
        /// Must run before the postfixes can report anything. It also clears the remembered state,
        /// so a second Initialize starts fresh, as if no frame had been seen.
        /// </summary>
        public static void Initialize(
            EmotionSituationHandler situationHandler,
            ManualLogSource logger)
        {
            _situationHandler = situationHandler ?? throw new ArgumentNullException(nameof(situationHandler));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _wasRaining = false;
            _wasFoggy = false;
            _hasFogCandidate = false;
            _fogCandidate = false;
            _fogCandidateSince = 0f;
            _wasSailing = false;
            _wasOnShip = false;
            _wasBowEquipped = false;
            _wasWeaponDrawn = false;
            _hadArrowsWhileBow = false;
            _wasCauldronCrafting = false;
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
        /// Mirrors Initialize but nulls the handler and logger, which turns every installed postfix
        /// into an immediate return.
        /// </summary>
        public static void Shutdown()
        {
            _situationHandler = null;
            _logger = null;
            _wasRaining = false;
            _wasFoggy = false;
            _hasFogCandidate = false;
            _fogCandidate = false;
            _fogCandidateSince = 0f;
            _wasSailing = false;
            _wasOnShip = false;
            _wasBowEquipped = false;
            _wasWeaponDrawn = false;
            _hadArrowsWhileBow = false;
            _wasCauldronCrafting = false;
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
        /// Installs postfixes only, so the game methods run unchanged and each handler sees their
        /// arguments and, where declared, their bool result through __result. Harmony binds the
        /// handler parameters by name (__instance, __result, hit, user, station, ev, end and so
        /// on), so renaming a parameter breaks the binding. Methods given as strings are matched by
        /// name, and the Type arrays select a single overload.
        /// </summary>
        public static void ApplyPatches(Harmony harmony)
        {
            if (harmony is null)
            {
                throw new ArgumentNullException(nameof(harmony));
            }

            harmony.Patch(
                AccessTools.Method(typeof(EnvMan), "Update"),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(EnvManUpdatePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Player), "Update"),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerUpdatePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Character), nameof(Character.Damage), new[] { typeof(HitData) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(CharacterDamagePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Player), nameof(Player.TeleportTo), new[] { typeof(Vector3), typeof(Quaternion), typeof(bool) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerTeleportToPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(CraftingStation), nameof(CraftingStation.Interact), new[] { typeof(Humanoid), typeof(bool), typeof(bool) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(CraftingStationInteractPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Player), nameof(Player.SetCraftingStation), new[] { typeof(CraftingStation) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerSetCraftingStationPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(InventoryGui), "DoCrafting", new[] { typeof(Player) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(InventoryGuiDoCraftingPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(InventoryGui), "OnCraftPressed"),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(InventoryGuiOnCraftPressedPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(InventoryGui), "UpdateRecipe", new[] { typeof(Player), typeof(float) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(InventoryGuiUpdateRecipePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Player), nameof(Player.EatFood), new[] { typeof(ItemDrop.ItemData) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerEatFoodPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Player), "OnDeath"),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerDeathPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Player), "OnRespawn"),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PlayerRespawnPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Fish), "Pickup", new[] { typeof(Humanoid) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(FishPickupPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Tameable), "Tame"),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(TameableTamePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(RandEventSystem), nameof(RandEventSystem.SetActiveEvent), new[] { typeof(RandomEvent), typeof(bool) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(RandomEventSetActivePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(TreeBase), nameof(TreeBase.Damage), new[] { typeof(HitData) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(TreeBaseDamagePostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Pickable), nameof(Pickable.UseItem), new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PickableUseItemPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(Pickable), nameof(Pickable.Interact), new[] { typeof(Humanoid), typeof(bool), typeof(bool) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(PickableInteractPostfix)));

            harmony.Patch(
                AccessTools.Method(typeof(ItemStand), nameof(ItemStand.UseItem), new[] { typeof(Humanoid), typeof(ItemDrop.ItemData) }),
                postfix: new HarmonyMethod(typeof(SituationDetectionPatches), nameof(ItemStandUseItemPostfix)));
        }

        /// <summary>
        /// Reads the wetness flag of the current environment after each EnvMan update; with no
        /// EnvMan instance or no environment it counts as not raining.
        /// </summary>
        private static void EnvManUpdatePostfix()
        {
            if (_situationHandler is null)
            {
                return;
            }

            EnvSetup currentEnvironment = EnvMan.instance?.GetCurrentEnvironment();
            bool isRaining = currentEnvironment != null && currentEnvironment.m_isWet;

            // _wasRaining only controls this change log; it does not gate the situation below.
            if (isRaining != _wasRaining)
            {
                _logger?.LogInfo($"Rain detector state changed: {isRaining}.");
            }

            // This check is level-triggered: RainStarted goes to TryHandle on every update while
            // it rains, not just when rain begins.
            if (isRaining)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.RainStarted);

                if (handled)
                {
                    _logger?.LogInfo($"RainStarted detected. Phrase handled: {handled}.");
                }
            }

            _wasRaining = isRaining;
        }

        /// <summary>
        /// Runs after every Player.Update but acts only for the local player. It first samples all
        /// states, then raises the changed ones, and only at the end copies the samples into the
        /// "was" fields, so every comparison in this method uses the previous frame's values.
        /// </summary>
        private static void PlayerUpdatePostfix(Player __instance)
        {
            if (_situationHandler is null || !ReferenceEquals(__instance, Player.m_localPlayer))
            {
                return;
            }

            bool isSailing = __instance.GetControlledShip() != null;
            bool rawFoggy = RenderSettings.fog && RenderSettings.fogDensity >= FogDensityThreshold;
            bool isFoggy = GetStableFogState(rawFoggy);
            bool isOnShip = __instance.GetStandingOnShip() != null;
            var rightItem = __instance.RightItem;
            var leftItem = __instance.LeftItem;
            // Takes the right-hand item when it is a weapon and otherwise falls back to the left
            // hand, so a bow in the left hand is still found.
            var weaponItem = IsWeapon(rightItem) ? rightItem : leftItem;
            bool isBowEquipped = weaponItem?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Bow;
            // Bows are kept out of the "weapon drawn" state so that equipping a bow raises only
            // BowEquipped.
            bool isWeaponDrawn = IsWeapon(weaponItem) && !isBowEquipped;
            bool isEncumbered = __instance.IsEncumbered();
            // Health is a fraction, so 24 of 100 points gives 0.24 and counts as low; the
            // situation fires once when the value drops to 0.25 or below.
            bool isLowHealth = __instance.GetHealthPercentage() <= 0.25f;
            bool isUnderRoof = IsUnderRoof(__instance);
            bool isRested = HasRestedEffect(__instance);
            bool isWet = HasStatusEffect(__instance, "Wet");
            bool isCold = HasStatusEffect(__instance, "Cold");
            // Only durability-using weapons count, and the weapon is "broken" once its durability
            // fraction is at or below 0.01, so 0.005 counts and 0.02 does not.
            bool isWeaponBroken =
                weaponItem != null &&
                IsWeapon(weaponItem) &&
                weaponItem.m_shared != null &&
                weaponItem.m_shared.m_useDurability &&
                weaponItem.GetDurabilityPercentage() <= FogDensityThreshold;

            // Runs every frame, before the situation checks; it keeps its own biome memory.
            DetectBiomeTransition(__instance.GetCurrentBiome());

            // Like rain, FogStarted is sent on every frame the debounced fog state is true.
            if (isFoggy)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.FogStarted);

                if (handled)
                {
                    _logger?.LogInfo($"FogStarted detected. Phrase handled: {handled}.");
                }
            }

            if (isSailing && !_wasSailing)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.SailingStarted);
                _logger?.LogInfo($"SailingStarted detected. Phrase handled: {handled}.");
            }

            // Excluded while steering, so taking the helm raises SailingStarted rather than
            // BoardedShip as well.
            if (isOnShip && !_wasOnShip && !isSailing)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.BoardedShip);
                _logger?.LogInfo($"BoardedShip detected. Phrase handled: {handled}.");
            }

            if (isBowEquipped && !_wasBowEquipped)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.BowEquipped);
                _logger?.LogInfo($"BowEquipped detected. Phrase handled: {handled}.");
            }

            if (isWeaponDrawn && !_wasWeaponDrawn)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.WeaponDrawn);
                _logger?.LogInfo($"WeaponDrawn detected. Phrase handled: {handled}.");
            }

            if (isEncumbered && !_wasEncumbered)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.EncumberedStarted);
                _logger?.LogInfo($"EncumberedStarted detected. Phrase handled: {handled}.");
            }

            if (isLowHealth && !_wasLowHealth)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.LowHealthStarted);
                _logger?.LogInfo($"LowHealthStarted detected. Phrase handled: {handled}.");
            }

            if (isWeaponBroken && !_wasWeaponBroken)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.WeaponBroken);
                _logger?.LogInfo($"WeaponBroken detected. Phrase handled: {handled}.");
            }

            // Wet and cold are level-triggered: each frame the status effect is present, the
            // situation goes to TryHandle again, and it is logged only when TryHandle returns
            // true.
            if (isWet)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.WetStarted);

                if (handled)
                {
                    _logger?.LogInfo($"WetStarted detected. Phrase handled: {handled}.");
                }
            }

            if (isCold)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.ColdStarted);

                if (handled)
                {
                    _logger?.LogInfo($"ColdStarted detected. Phrase handled: {handled}.");
                }
            }

            // Fires only on the change from outside to under a roof, and only after a first frame
            // has recorded the shelter state.
            if (_hasShelterState && isUnderRoof && !_wasUnderRoof)
            {
                bool handled = _situationHandler.TryHandle(EmotionSituation.ShelterEntered);
                _logger?.LogInfo($"ShelterEntered detected. Phrase handled: {handled}.");
            }

            // Reports both directions, choosing RestedStarted or RestedEnded from the new value,
            // and skips the first frame for the same reason as shelter.
            if (_hasRestedState && isRested != _wasRested)
            {
                var situation = isRested
                    ? EmotionSituation.RestedStarted
                    : EmotionSituation.RestedEnded;
                bool handled = _situationHandler.TryHandle(situation);
                _logger?.LogInfo($"{situation} detected. Phrase handled: {handled}.");
            }

            // While a bow is out, an ammo stack above zero sets the latch; once it is set, a frame
            // with no ammo item or an empty stack raises ArrowsDepleted and clears the latch so it
            // fires once. Putting the bow away also clears the latch.
            if (isBowEquipped)
            {
                var ammoItem = __instance.GetAmmoItem();
                bool hasArrows = ammoItem != null && ammoItem.m_stack > 0;

                if (hasArrows)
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

            _wasFoggy = isFoggy;
            _wasSailing = isSailing;
            _wasOnShip = isOnShip;
            _wasBowEquipped = isBowEquipped;
            _wasWeaponDrawn = isWeaponDrawn;
            _wasEncumbered = isEncumbered;
            _wasLowHealth = isLowHealth;
            _wasWeaponBroken = isWeaponBroken;
            _wasUnderRoof = isUnderRoof;
            // Set after the states are stored, so the first call has only recorded shelter and
            // rested and has raised neither.
            _hasShelterState = true;
            _wasRested = isRested;
            _hasRestedState = true;
        }

        /// <summary>
        /// Raises an "entered" situation when the biome differs from the last one seen. Only four
        /// biomes map to a situation, but every change updates _lastBiome, so going Swamp to
        /// Meadows to Swamp raises SwampEntered twice.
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

            // Biomes missing from this switch give null and are recorded silently.
            EmotionSituation? biomeSituation = currentBiome switch
            {
                Heightmap.Biome.Swamp => EmotionSituation.SwampEntered,
                Heightmap.Biome.Plains => EmotionSituation.PlainsEntered,
                Heightmap.Biome.Mountain => EmotionSituation.MountainsEntered,
                Heightmap.Biome.Mistlands => EmotionSituation.MistlandsEntered,
                _ => null
            };

            if (!biomeSituation.HasValue || _situationHandler is null)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(biomeSituation.Value);
            _logger?.LogInfo($"{biomeSituation.Value} detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Counts one-handed, two-handed, left-hand two-handed, atgeir and bow items as weapons; a
        /// null item or missing shared data is not a weapon.
        /// </summary>
        private static bool IsWeapon(ItemDrop.ItemData item)
        {
            if (item?.m_shared is null)
            {
                return false;
            }

            return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon ||
                   item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow ||
                   item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Attach_Atgeir ||
                   item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft ||
                   item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon;
        }

        /// <summary>
        /// Debounces the raw fog reading against the last reported state (_wasFoggy, written by
        /// PlayerUpdatePostfix). The candidate and its start time reset whenever the raw value
        /// changes. A reading equal to the reported state passes through at once; a different one
        /// is returned only after it has held for 1 second. Example: reported false, raw true from
        /// t=10.0: at 10.6 it returns false, at 11.0 it returns true. A flicker back to false at
        /// 10.5 returns false at once and restarts the timer.
        /// </summary>
        private static bool GetStableFogState(bool rawFoggy)
        {
            if (!_hasFogCandidate || rawFoggy != _fogCandidate)
            {
                _hasFogCandidate = true;
                _fogCandidate = rawFoggy;
                // Unscaled time keeps the one-second wait independent of Time.timeScale.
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
        /// Anything that is not a Player is treated as not under a roof.
        /// </summary>
        private static bool IsUnderRoof(Character character)
        {
            return character is Player player && HasStatusEffect(player, "Shelter");
        }

        /// <summary>
        /// Returns false when the player has no status effect manager or it returns no list;
        /// otherwise checks each active effect against the name.
        /// </summary>
        private static bool HasStatusEffect(Player player, string effectName)
        {
            var effects = player.GetSEMan()?.GetStatusEffects();

            return effects is not null &&
                   effects.Any(statusEffect => IsMatchingStatusEffect(statusEffect, effectName));
        }

        /// <summary>
        /// Two ways to match. First, a case-insensitive substring of the effect's m_name, so any
        /// name containing "Rested" matches "Rested". Failing that, for the four known names it
        /// reads a static hash field on SEMan by reflection and compares it with the effect's
        /// m_nameHash. Any other name, a missing field or a null value gives false.
        /// </summary>
        private static bool IsMatchingStatusEffect(StatusEffect statusEffect, string effectName)
        {
            string name = statusEffect.m_name ?? string.Empty;

            if (name.IndexOf(effectName, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            string? fieldName = effectName switch
            {
                "Wet" => "s_statusEffectWet",
                "Cold" => "s_statusEffectCold",
                "Rested" => "s_statusEffectRested",
                "Shelter" => "s_statusEffectShelter",
                _ => null
            };

            if (fieldName is null)
            {
                return false;
            }

            var statusField = AccessTools.Field(typeof(SEMan), fieldName);
            object expectedHash = statusField?.GetValue(null);
            var nameHashField = AccessTools.Field(typeof(StatusEffect), "m_nameHash");
            object actualHash = nameHashField?.GetValue(statusEffect);

            // Convert.ToInt32 turns both boxed field values into ints so they can be compared by
            // value rather than by reference.
            return expectedHash != null &&
                   actualHash != null &&
                   Convert.ToInt32(expectedHash) == Convert.ToInt32(actualHash);
        }

        /// <summary>
        /// Runs after damage is applied to any character but acts only when the target is the local
        /// player.
        /// </summary>
        private static void CharacterDamagePostfix(Character __instance, HitData hit)
        {
            if (_situationHandler is null || Player.m_localPlayer == null || !ReferenceEquals(__instance, Player.m_localPlayer))
            {
                return;
            }

            // Fall damage is reported on its own, and the method returns before any attacker is
            // checked.
            if (hit.m_hitType == HitData.HitType.Fall)
            {
                bool fallHandled = _situationHandler.TryHandle(EmotionSituation.FallDamageTaken);
                _logger?.LogInfo($"FallDamageTaken detected. Phrase handled: {fallHandled}.");
                return;
            }

            Character attacker = hit.GetAttacker();

            // Hits with no attacker, and hits from other players, raise nothing.
            if (attacker is null || attacker.IsPlayer())
            {
                return;
            }

            string enemyName = LocalizeGameText(attacker.GetHoverName());
            // The fixed creature substring is checked against both the object name and the
            // localized display name, so a match on either marks the attacker as critical.
            bool isCriticalEnemy =
                attacker.name.IndexOf("deathsquito", StringComparison.OrdinalIgnoreCase) >= 0 ||
                enemyName.IndexOf("deathsquito", StringComparison.OrdinalIgnoreCase) >= 0;
            EmotionSituation situation = isCriticalEnemy
                ? EmotionSituation.CriticalEnemyPresent
                : EmotionSituation.EnemyAttacked;
            // Only EnemyAttacked gets the "enemy" placeholder; the critical case passes null
            // instead of a dictionary.
            bool handled = _situationHandler.TryHandle(
                situation,
                isCriticalEnemy
                    ? null
                    : new Dictionary<string, string>
                    {
                        ["enemy"] = enemyName
                    });
            _logger?.LogInfo($"{situation} detected from '{enemyName}'. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Only a teleport call that returned true counts as PortalUsed.
        /// </summary>
        private static void PlayerTeleportToPostfix(Player __instance, bool __result)
        {
            if (_situationHandler is null || __result == false || !ReferenceEquals(__instance, Player.m_localPlayer))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.PortalUsed);
            _logger?.LogInfo($"Player teleport detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// CauldronOpened is raised from here and from PlayerSetCraftingStationPostfix, each under
        /// its own detector label in the log.
        /// </summary>
        private static void CraftingStationInteractPostfix(
            CraftingStation __instance,
            Humanoid user,
            bool __result)
        {
            if (_situationHandler is null ||
                __result == false ||
                !ReferenceEquals(user, Player.m_localPlayer))
            {
                return;
            }

            if (!IsCauldron(__instance))
            {
                return;
            }

            HandleCauldronOpened("CraftingStation.Interact");
        }

        /// <summary>
        /// Unlike the Interact hook, this has no result to check; any assignment of a cauldron
        /// station to the local player counts.
        /// </summary>
        private static void PlayerSetCraftingStationPostfix(Player __instance, CraftingStation station)
        {
            if (_situationHandler is null ||
                !ReferenceEquals(__instance, Player.m_localPlayer) ||
                !IsCauldron(station))
            {
                return;
            }

            HandleCauldronOpened("Player.SetCraftingStation");
        }

        /// <summary>
        /// The detector text only goes to the log, to show which hook raised the situation.
        /// </summary>
        private static void HandleCauldronOpened(string detector)
        {
            bool handled = _situationHandler?.TryHandle(EmotionSituation.CauldronOpened) ?? false;
            _logger?.LogInfo($"CauldronOpened detected by {detector}. Phrase handled: {handled}.");
        }

        /// <summary>
        /// CauldronCookingStarted is raised from this crafting hook and again from the craft button
        /// hook below, with separate log messages.
        /// </summary>
        private static void InventoryGuiDoCraftingPostfix(Player player)
        {
            if (_situationHandler is null ||
                !ReferenceEquals(player, Player.m_localPlayer) ||
                !IsCauldron(player.GetCurrentCraftingStation()))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.CauldronCookingStarted);
            _logger?.LogInfo($"CauldronCookingStarted detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Has no player argument, so it reads Player.m_localPlayer and requires the current
        /// station to be a cauldron.
        /// </summary>
        private static void InventoryGuiOnCraftPressedPostfix()
        {
            Player player = Player.m_localPlayer;

            if (_situationHandler is null ||
                player is null ||
                !IsCauldron(player.GetCurrentCraftingStation()))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.CauldronCookingStarted);
            _logger?.LogInfo($"CauldronCookingStarted detected by InventoryGui.OnCraftPressed. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Detects the end of a craft by watching the private m_craftTimer across frames: a value
        /// above zero means crafting, and a frame where crafting has stopped raises a "finished"
        /// situation. Which one depends on whether the previous crafting frame was at a cauldron.
        /// Example: timer 0.4 at a cauldron, then 0 next frame, gives CauldronCookingFinished. If
        /// the field cannot be found the timer reads 0 and nothing fires.
        /// </summary>
        private static void InventoryGuiUpdateRecipePostfix(InventoryGui __instance, Player player)
        {
            if (_situationHandler is null || !ReferenceEquals(player, Player.m_localPlayer))
            {
                return;
            }

            bool isCauldron = IsCauldron(player.GetCurrentCraftingStation());
            FieldInfo craftTimerField = AccessTools.Field(typeof(InventoryGui), "m_craftTimer");
            object craftTimerValue = craftTimerField?.GetValue(__instance) ?? 0f;
            float craftTimer = Convert.ToSingle(craftTimerValue);
            bool isCrafting = craftTimer > 0f;

            if (_wasCrafting && !isCrafting)
            {
                EmotionSituation situation = _wasCraftingAtCauldron
                    ? EmotionSituation.CauldronCookingFinished
                    : EmotionSituation.CraftingFinished;
                bool handled = _situationHandler.TryHandle(situation);
                _logger?.LogInfo($"{situation} detected. Phrase handled: {handled}.");
            }

            _wasCrafting = isCrafting;
            // Stored only for frames that are crafting, so a cauldron open while idle does not
            // mark the next craft as cooking.
            _wasCraftingAtCauldron = isCrafting && isCauldron;
            _wasCauldronCrafting = _wasCraftingAtCauldron;
        }

        /// <summary>
        /// A station counts as a cauldron when its m_name, its component name or its GameObject
        /// name contains "cauldron" in any case; null is not a cauldron.
        /// </summary>
        private static bool IsCauldron(CraftingStation station)
        {
            if (station is null)
            {
                return false;
            }

            return ContainsCauldron(station.m_name) ||
                   ContainsCauldron(station.name) ||
                   ContainsCauldron(station.gameObject.name);
        }

        private static bool ContainsCauldron(string value)
        {
            // For a null string the comparison is null >= 0, which is false.
            return value?.IndexOf("cauldron", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Only an EatFood call that returned true counts as FoodEaten.
        /// </summary>
        private static void PlayerEatFoodPostfix(Player __instance, bool __result)
        {
            if (_situationHandler is null || __result == false || !ReferenceEquals(__instance, Player.m_localPlayer))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.FoodEaten);
            _logger?.LogInfo($"FoodEaten detected. Phrase handled: {handled}.");
        }

        private static void PlayerDeathPostfix(Player __instance)
        {
            if (_situationHandler is null || !ReferenceEquals(__instance, Player.m_localPlayer))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.PlayerDeath);
            _logger?.LogInfo($"PlayerDeath detected. Phrase handled: {handled}.");
        }

        private static void PlayerRespawnPostfix(Player __instance)
        {
            if (_situationHandler is null || !ReferenceEquals(__instance, Player.m_localPlayer))
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.PlayerRespawned);
            _logger?.LogInfo($"PlayerRespawned detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Counts only a successful pickup by the local player. The "(Clone)" text is removed
        /// before localizing, and the result fills the "fish" placeholder.
        /// </summary>
        private static void FishPickupPostfix(Fish __instance, Humanoid character, bool __result)
        {
            if (_situationHandler is null || __result == false || !ReferenceEquals(character, Player.m_localPlayer))
            {
                return;
            }

            string fishName = LocalizeGameText(__instance.GetHoverName().Replace("(Clone)", string.Empty));
            bool handled = _situationHandler.TryHandle(EmotionSituation.FishingCatch, new Dictionary<string, string>
            {
                ["fish"] = fishName
            });
            _logger?.LogInfo($"FishingCatch detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Has no local-player check, so every tame reported by this method raises TamedCreature.
        /// The name comes from the Character component's hover name, or from the object name
        /// without "(Clone)" when there is no Character.
        /// </summary>
        private static void TameableTamePostfix(Tameable __instance)
        {
            if (_situationHandler is null)
            {
                return;
            }

            Character character = __instance.GetComponent<Character>();
            string creatureName = character == null
                ? LocalizeGameText(__instance.name.Replace("(Clone)", string.Empty))
                : LocalizeGameText(character.GetHoverName());
            bool handled = _situationHandler.TryHandle(EmotionSituation.TamedCreature, new Dictionary<string, string>
            {
                ["creature"] = creatureName
            });
            _logger?.LogInfo($"TamedCreature detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Acts only when an event is started, not ended, and its name contains "army" or "raid" in
        /// any case.
        /// </summary>
        private static void RandomEventSetActivePostfix(RandomEvent ev, bool end)
        {
            if (_situationHandler is null || end || ev is null)
            {
                return;
            }

            string eventName = ev.m_name ?? string.Empty;

            if (eventName.IndexOf("army", StringComparison.OrdinalIgnoreCase) < 0 &&
                eventName.IndexOf("raid", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.RaidStarted);
            _logger?.LogInfo($"RaidStarted detected for '{eventName}'. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Raises TreeFelled for any tree-type hit that leaves the tree's health at or below zero
        /// while a local player exists; the attacker is not checked.
        /// </summary>
        private static void TreeBaseDamagePostfix(TreeBase __instance, HitData hit)
        {
            if (_situationHandler is null ||
                Player.m_localPlayer == null ||
                hit.m_hitType != HitData.HitType.Tree ||
                __instance.m_health > 0f)
            {
                return;
            }

            bool handled = _situationHandler.TryHandle(EmotionSituation.TreeFelled);
            _logger?.LogInfo($"TreeFelled detected. Phrase handled: {handled}.");
        }

        /// <summary>
        /// This hook and the Interact hook below both route to HandlePickableGathered with the
        /// call's result.
        /// </summary>
        private static void PickableUseItemPostfix(
            Pickable __instance,
            Humanoid user,
            ItemDrop.ItemData item,
            bool __result)
        {
            HandlePickableGathered(__instance, user, __result);
        }

        private static void PickableInteractPostfix(
            Pickable __instance,
            Humanoid character,
            bool __result)
        {
            HandlePickableGathered(__instance, character, __result);
        }

        /// <summary>
        /// Ignores failed picks and other characters. A Plant component on the pickable or a parent
        /// makes it PlantGathered, otherwise ResourceGathered; both fill the "plant" placeholder
        /// with the localized hover name.
        /// </summary>
        private static void HandlePickableGathered(
            Pickable pickable,
            Humanoid user,
            bool wasPicked)
        {
            if (_situationHandler is null ||
                wasPicked == false ||
                !ReferenceEquals(user, Player.m_localPlayer))
            {
                return;
            }

            Plant plant = pickable.GetComponent<Plant>() ??
                          pickable.GetComponentInParent<Plant>();
            EmotionSituation situation = plant is null
                ? EmotionSituation.ResourceGathered
                : EmotionSituation.PlantGathered;
            string plantName = LocalizeGameText(pickable.GetHoverName());
            bool handled = _situationHandler.TryHandle(situation, new Dictionary<string, string>
            {
                ["plant"] = plantName
            });
            _logger?.LogInfo($"{situation} detected for '{plantName}'. Phrase handled: {handled}.");
        }

        /// <summary>
        /// Returns the text unchanged when it is null or whitespace, or when no Localization
        /// instance exists yet.
        /// </summary>
        private static string LocalizeGameText(string text)
        {
            return string.IsNullOrWhiteSpace(text) || Localization.instance == null
                ? text
                : Localization.instance.Localize(text);
        }

        /// <summary>
        /// Counts only a successful item placement by the local player on a stand under a
        /// BossStone; any other stand returns early.
        /// </summary>
        private static void ItemStandUseItemPostfix(
            ItemStand __instance,
            Humanoid user,
            ItemDrop.ItemData item,
            bool __result)
        {
            if (_situationHandler is null ||
                __result == false ||
                !ReferenceEquals(user, Player.m_localPlayer))
            {
                return;
            }

            BossStone bossStone = __instance.GetComponentInParent<BossStone>();

            if (bossStone is null)
            {
                return;
            }

            // The object name without "(Clone)" is localized for the "boss" placeholder, with a
            // fixed fallback name when it is null.
            string bossName = LocalizeGameText(
                bossStone?.name.Replace("(Clone)", string.Empty) ?? "босс");
            bool handled = _situationHandler.TryHandle(EmotionSituation.BossSummoned, new Dictionary<string, string>
            {
                ["boss"] = bossName
            });
            _logger?.LogInfo($"BossSummoned detected. Phrase handled: {handled}.");
        }
    }
}
