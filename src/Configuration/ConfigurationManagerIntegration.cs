/*
 * Registers the options of one language as BepInEx config entries and keeps a MyEmotionsOptions
 * object in step with them. Bind copies each stored value into the options object at once and
 * hooks SettingChanged, so later edits update that same object. Phrase lists are stored as one
 * line joined with a literal backslash-n. ParsePhrases and a custom drawer turn them back into
 * separate lines for reading and editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using MyEmotions.Emotions.Situations;
using UnityEngine;

namespace MyEmotions.Emotions.Configuration
{
    /// <summary>
    /// Tag object passed in a ConfigDescription; BepInEx Configuration Manager reads its
    /// CustomDrawer field to replace the default editor for that entry.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public Action<ConfigEntryBase>? CustomDrawer;
    }

    public static class MyEmotionsConfigEntries
    {
        /// <summary>
        /// One hour, the upper bound of both cooldown ranges.
        /// </summary>
        private const float MaximumCooldownSeconds = 60f * 60f;

        /// <summary>
        /// The language code goes in front of every section, so that the RU and EN options share
        /// one config file: "RU.General", "RU.Situations.FoodEaten", "EN.General", ...
        /// </summary>
        public static MyEmotionsOptions Bind(
            ConfigFile config,
            MyEmotionsOptions options,
            ManualLogSource logger,
            string language)
        {
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            var enabled = config.Bind(
                $"{language}.General",
                "Enabled",
                options.Enabled,
                "Enables or disables all emotion phrases.");
            // A value saved in the config file wins over the JSON one from the start; later edits
            // arrive through SettingChanged.
            options.Enabled = enabled.Value;
            enabled.SettingChanged += (_, _) => options.Enabled = enabled.Value;

            // The JSON value is a double and may be negative. It is clamped to 0 and cast to float
            // because this entry is float-typed. Math.Max applies again on read, which keeps the
            // stored option non-negative.
            var globalCooldown = config.Bind(
                $"{language}.General",
                "GlobalPhraseCooldownSeconds",
                (float)Math.Max(0, options.GlobalPhraseCooldownSeconds),
                new ConfigDescription(
                    "Minimum delay between any two emotion phrases, in seconds.",
                    new AcceptableValueRange<float>(0f, MaximumCooldownSeconds)));
            options.GlobalPhraseCooldownSeconds = Math.Max(0f, globalCooldown.Value);
            globalCooldown.SettingChanged += (_, _) =>
                options.GlobalPhraseCooldownSeconds = Math.Max(0f, globalCooldown.Value);

            // Every EmotionSituation member gets a section, including members missing from the
            // JSON. For those a new default PhraseOption is created and added to options.Phrases
            // at the end of the iteration.
            foreach (var situation in Enum.GetValues(typeof(EmotionSituation)).Cast<EmotionSituation>())
            {
                // defaults is the same object that is then kept in options.Phrases. The
                // SettingChanged handlers below therefore change the live options through this
                // shared reference.
                var defaults = options.Phrases.TryGetValue(situation, out var phraseOption)
                    ? phraseOption
                    : new PhraseOption();
                var section = $"{language}.Situations.{situation}";

                var situationEnabled = config.Bind(
                    section,
                    "Enabled",
                    defaults.Enabled,
                    $"Enables the {situation} trigger.");
                defaults.Enabled = situationEnabled.Value;
                situationEnabled.SettingChanged += (_, _) => defaults.Enabled = situationEnabled.Value;

                var cooldown = config.Bind(
                    section,
                    "CooldownSeconds",
                    (float)Math.Max(0, defaults.CooldownSeconds),
                    new ConfigDescription(
                        "Minimum delay for this trigger, in seconds.",
                        new AcceptableValueRange<float>(0f, MaximumCooldownSeconds)));
                defaults.CooldownSeconds = Math.Max(0f, cooldown.Value);
                cooldown.SettingChanged += (_, _) =>
                    defaults.CooldownSeconds = Math.Max(0f, cooldown.Value);

                // Example: the stored text "Hi\n  \nBye " decodes into three lines, and
                // ParsePhrases trims them and drops the blank one, giving ["Hi", "Bye"].
                var phrases = config.Bind(
                    section,
                    "Phrases",
                    SerializePhrases(defaults.Phrases),
                    new ConfigDescription(
                        "Phrase templates, one phrase per line. Empty lines are ignored.",
                        null,
                        new ConfigurationManagerAttributes { CustomDrawer = DrawPhraseList }));
                defaults.Phrases = ParsePhrases(phrases.Value);
                phrases.SettingChanged += (_, _) => defaults.Phrases = ParsePhrases(phrases.Value);

                options.Phrases[situation] = defaults;
            }

            // The count is the number of enum members, which equals the number of situation
            // sections bound above.
            logger.LogInfo($"Registered {Enum.GetValues(typeof(EmotionSituation)).Length} situations in BepInEx Configuration Manager.");
            return options;
        }

        private static string SerializePhrases(IEnumerable<string> phrases)
        {
            return string.Join("\\n", phrases);
        }

        private static List<string> ParsePhrases(string value)
        {
            return DecodePhraseText(value)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Select(phrase => phrase.Trim())
                .Where(phrase => !string.IsNullOrWhiteSpace(phrase))
                .ToList();
        }

        private static string DecodePhraseText(string value)
        {
            return value.Replace("\\n", "\n");
        }

        /// <summary>
        /// Used by Configuration Manager when it draws this entry. It shows the decoded phrases in
        /// a multi-line box and stores the edited text again in the single-line encoded form.
        /// </summary>
        private static void DrawPhraseList(ConfigEntryBase setting)
        {
            if (setting is not ConfigEntry<string> entry)
            {
                return;
            }

            var decoded = DecodePhraseText(entry.Value);
            var changed = GUILayout.TextArea(decoded, GUILayout.MinHeight(90f));
            // Line endings are normalised before encoding. Example: typed "A\r\nB" becomes "A\nB"
            // and then the stored "A\nB" with a literal backslash. The value is assigned only when
            // that result differs.
            var encoded = changed.Replace("\r\n", "\n").Replace("\n", "\\n");
            if (!string.Equals(encoded, entry.Value, StringComparison.Ordinal))
            {
                entry.Value = encoded;
            }
        }
    }
}
