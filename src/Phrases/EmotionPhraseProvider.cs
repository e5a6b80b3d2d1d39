/*
 * Picks the phrase text for a situation from the options of the current game language and enforces
 * the cooldowns. GetPhrase checks, in order: the master switch, one global cooldown shared by all
 * situations and both languages, that usable phrases exist, and a per-key cooldown. It then picks
 * a random phrase, avoiding the previous one for that situation when it can, and fills in "{key}"
 * placeholders from the context. The cooldown timers and the last pick change only when a phrase
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Situations;

namespace MyEmotions.Emotions.Phrases
{
    public sealed class EmotionPhraseProvider
    {
        private readonly MyEmotionsOptions _russianOptions;
        private readonly MyEmotionsOptions _englishOptions;
        private readonly Func<string> _selectedLanguage;
        private readonly Random _random;
        /// <summary>
        /// Last phrase returned for each situation, kept across language switches.
        /// </summary>
        private readonly Dictionary<EmotionSituation, string> _previousPhrases = new Dictionary<EmotionSituation, string>();
        /// <summary>
        /// Keyed by situation name, or by "CauldronCooking" for the three cauldron situations,
        /// which therefore share one timer.
        /// </summary>
        private readonly Dictionary<string, DateTimeOffset> _nextPhraseAvailableAt =
            new Dictionary<string, DateTimeOffset>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// MinValue lets the first request pass the global check.
        /// </summary>
        private DateTimeOffset _nextGlobalPhraseAvailableAt = DateTimeOffset.MinValue;

        /// <summary>
        /// Uses the same options for both languages, so the game language makes no difference.
        /// </summary>
        public EmotionPhraseProvider(MyEmotionsOptions options, Random? random = null)
            : this(options, options, random, null)
        {
        }

        /// <summary>
        /// selectedLanguage returns the game's language; when null the provider asks
        /// EmotionLanguage.GetSelectedGameLanguage.
        /// </summary>
        public EmotionPhraseProvider(
            MyEmotionsOptions russianOptions,
            MyEmotionsOptions englishOptions,
            Random? random,
            Func<string>? selectedLanguage)
        {
            _russianOptions = russianOptions ?? throw new ArgumentNullException(nameof(russianOptions));
            _englishOptions = englishOptions ?? throw new ArgumentNullException(nameof(englishOptions));
            _random = random ?? new Random();
            _selectedLanguage = selectedLanguage ?? EmotionLanguage.GetSelectedGameLanguage;
        }

        /// <summary>
        /// Read once at each request, so a language change in the game takes effect at once.
        /// </summary>
        private MyEmotionsOptions SelectedOptions() =>
            EmotionLanguage.IsRussian(_selectedLanguage()) ? _russianOptions : _englishOptions;

        public string? GetPhrase(
            EmotionSituation situation,
            IReadOnlyDictionary<string, string>? context = null)
        {
            var options = SelectedOptions();
            if (!options.Enabled)
            {
                return null;
            }

            var now = DateTimeOffset.UtcNow;
            if (now < _nextGlobalPhraseAvailableAt)
            {
                return null;
            }

            if (!TryGetUsablePhrases(options, situation, out var option, out var phrases))
            {
                return null;
            }

            var cooldownKey = GetCooldownKey(situation);
            // A missing key counts as available. Example: a cooldown of 30 s returned at t=0
            // blocks this key until t=30. A cooldown of 0 sets availableAt to now, so the next
            // call passes, because the check is strictly less-than.
            if (_nextPhraseAvailableAt.TryGetValue(cooldownKey, out var availableAt) && now < availableAt)
            {
                return null;
            }

            var candidates = phrases;
            // Example: ["A","B"] with previous "A" leaves only "B". ["A","A"] with previous "A"
            // filters to nothing and falls back to the full list.
            if (phrases.Length > 1 && _previousPhrases.TryGetValue(situation, out var previousPhrase))
            {
                candidates = phrases
                    .Where(phrase => !string.Equals(phrase, previousPhrase, StringComparison.Ordinal))
                    .ToArray();
                if (candidates.Length == 0)
                {
                    candidates = phrases;
                }
            }

            // Random.Next(n) returns 0 to n-1, and candidates holds at least one entry here.
            var selectedPhrase = candidates[_random.Next(candidates.Length)];

            _previousPhrases[situation] = selectedPhrase;
            // Example: a global cooldown of 7 s means no situation gets a phrase before now+7,
            // even if its own cooldown is shorter.
            _nextGlobalPhraseAvailableAt = now.AddSeconds(options.GlobalPhraseCooldownSeconds);
            _nextPhraseAvailableAt[cooldownKey] = now.AddSeconds(option.CooldownSeconds);
            return RenderTemplate(selectedPhrase, context);
        }

        private static string GetCooldownKey(EmotionSituation situation) =>
            situation is EmotionSituation.CauldronOpened
                or EmotionSituation.CauldronCookingStarted
                or EmotionSituation.CauldronCookingFinished
                ? "CauldronCooking"
                : situation.ToString();

        private static bool TryGetUsablePhrases(
            MyEmotionsOptions options,
            EmotionSituation situation,
            out PhraseOption option,
            out string[] phrases)
        {
            // Phrases are filtered and trimmed again on each request, so lists set through config
            // edits are handled the same way as loaded ones.
            if (options.Phrases.TryGetValue(situation, out option) &&
                option is not null &&
                option.Enabled)
            {
                phrases = option.Phrases
                    .Where(phrase => !string.IsNullOrWhiteSpace(phrase))
                    .Select(phrase => phrase.Trim())
                    .ToArray();
                return phrases.Length > 0;
            }

            // The out parameters are filled with harmless defaults; callers read them only on
            // true.
            option = new PhraseOption();
            phrases = Array.Empty<string>();
            return false;
        }

        private static string RenderTemplate(
            string template,
            IReadOnlyDictionary<string, string>? context)
        {
            if (context is null || context.Count == 0)
            {
                return template;
            }

            // Plain substitution of "{key}" placeholders; unknown placeholders stay as written,
            // and an inserted value is scanned again only for the keys that come after it in
            // iteration order.
            foreach (var pair in context)
            {
                // Example: "Ate {food}" with {food: "bread"} gives "Ate bread".
                template = template.Replace("{" + pair.Key + "}", pair.Value);
            }

            return template;
        }
    }
}
