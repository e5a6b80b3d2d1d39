/*
 * Defines the option types for the emotion phrases and loads them from per-language JSON files.
 * EnsureLocalizedFiles first writes the embedded default files that do not exist yet. Load then
 * deserialises one file and normalises it. Negative cooldowns become 0, null sections and phrase
 * lists become empty ones, and phrases are trimmed with blanks removed. The resulting object is
 * later bound to config entries and mutated in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using BepInEx.Logging;
using MyEmotions.Emotions.Situations;

namespace MyEmotions.Emotions.Configuration
{
    public sealed class MyEmotionsOptions
    {
        public bool Enabled { get; set; } = true;

        public double GlobalPhraseCooldownSeconds { get; set; } = 7;

        /// <summary>
        /// JSON keys are situation names, read through the string enum converter. Situations that
        /// are missing here are added later by MyEmotionsConfigEntries.Bind.
        /// </summary>
        public Dictionary<EmotionSituation, PhraseOption> Phrases { get; set; } = new Dictionary<EmotionSituation, PhraseOption>();
    }

    public sealed class PhraseOption
    {
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Defaults to 0, which lets a situation repeat as soon as the global cooldown allows.
        /// </summary>
        public double CooldownSeconds { get; set; }

        public List<string> Phrases { get; set; } = new List<string>();
    }

    public static class MyEmotionsOptionsFile
    {
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Writes emotionsConfigs.RU.json and emotionsConfigs.EN.json into configPath from the
        /// embedded defaults where they are missing. An existing file is never overwritten, so user
        /// edits survive restarts. Throws when a file cannot be written.
        /// </summary>
        public static void EnsureLocalizedFiles(string configPath, ManualLogSource logger)
        {
            foreach (var language in new[] { "RU", "EN" })
            {
                var fileName = $"emotionsConfigs.{language}.json";
                var configurationPath = Path.Combine(configPath, fileName);
                if (File.Exists(configurationPath))
                {
                    continue;
                }

                using Stream resource = typeof(MyEmotionsOptionsFile).Assembly
                    .GetManifestResourceStream($"MyEmotions.{fileName}")
                    ?? throw new InvalidOperationException($"Embedded {fileName} was not found.");

                // The resource is opened first, so a missing embedded file throws before this
                // language's file or directory is created. CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(configPath);
                using FileStream file = File.Create(configurationPath);
                resource.CopyTo(file);
                logger.LogInfo($"Created default configuration at '{configurationPath}'.");
            }
        }

        public static MyEmotionsOptions Load(string path, ManualLogSource logger)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("A configuration path is required.", nameof(path));
            }

            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            var content = File.ReadAllText(path);
            // Deserialize returns null for the JSON literal null. Empty or malformed text throws
            // JsonException instead.
            var options = JsonSerializer.Deserialize<MyEmotionsOptions>(content, SerializerOptions);
            if (options is null)
            {
                throw new InvalidDataException($"Configuration file '{path}' is empty.");
            }

            if (options.GlobalPhraseCooldownSeconds < 0)
            {
                logger.LogWarning($"Negative GlobalPhraseCooldownSeconds in '{Path.GetFileName(path)}' was replaced with 0.");
                options.GlobalPhraseCooldownSeconds = 0;
            }

            options.Phrases ??= new Dictionary<EmotionSituation, PhraseOption>();
            // The dictionary is rebuilt so that every value, including a JSON null, goes through
            // NormalizePhraseOption.
            options.Phrases = options.Phrases.ToDictionary(
                pair => pair.Key,
                pair => NormalizePhraseOption(pair.Key, pair.Value, logger, path));

            // This only warns. Load still returns options that can never produce a phrase.
            var hasAnyPhrase = options.Phrases.Values.SelectMany(option => option.Phrases).Any();
            if (!hasAnyPhrase)
            {
                logger.LogWarning($"No non-empty phrase options configured for any situation in '{Path.GetFileName(path)}'. EmotionPhraseProvider cannot provide phrases.");
            }

            return options;
        }

        private static PhraseOption NormalizePhraseOption(
            EmotionSituation situation,
            PhraseOption option,
            ManualLogSource logger,
            string path)
        {
            option ??= new PhraseOption();
            if (option.CooldownSeconds < 0)
            {
                logger.LogWarning($"Negative cooldown for situation '{situation}' in '{Path.GetFileName(path)}' was replaced with 0.");
                option.CooldownSeconds = 0;
            }

            // Example: [" Hi ", "", null] becomes ["Hi"]. A missing or null list becomes an empty
            // list.
            option.Phrases = option.Phrases?
                .Where(phrase => !string.IsNullOrWhiteSpace(phrase))
                .Select(phrase => phrase.Trim())
                .ToList() ?? new List<string>();

            return option;
        }
    }
}
