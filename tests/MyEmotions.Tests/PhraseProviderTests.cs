/*
 * Checks how EmotionPhraseProvider picks a phrase. It covers a global cooldown and per-situation
 * cooldowns in seconds, disabled or blank situations, no immediate repeat, and placeholders filled
 * from a context dictionary. It also covers a Russian options set chosen by a language callback.
 * Options gives every situation the same cooldown and phrases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Phrases;
using MyEmotions.Emotions.Situations;
using Xunit;

namespace MyEmotions.Tests
{
    public sealed class PhraseProviderTests
    {
        /// <summary>Every situation with the same cooldown and phrases.</summary>
        private static MyEmotionsOptions Options(double globalCooldown, double cooldown, params string[] phrases) =>
            new MyEmotionsOptions
            {
                GlobalPhraseCooldownSeconds = globalCooldown,
                Phrases = Enum.GetValues<EmotionSituation>().ToDictionary(
                    situation => situation,
                    _ => new PhraseOption { CooldownSeconds = cooldown, Phrases = phrases.ToList() })
            };

        [Fact]
        public void GlobalCooldownHoldsBackEverySituation()
        {
            // The first phrase anywhere starts the 60 s global cooldown, so a different situation
            // then gets null.
            var provider = new EmotionPhraseProvider(Options(60, 0, "A"));
            Assert.Equal("A", provider.GetPhrase(EmotionSituation.FoodEaten));
            Assert.Null(provider.GetPhrase(EmotionSituation.TreeFelled));
        }

        [Fact]
        public void OwnCooldownHoldsBackOnlyItsKey_TheCauldronSituationsShareOne()
        {
            // With only per-situation cooldowns, FoodEaten's second call is held back. The three
            // cauldron situations share one key, so CauldronOpened also holds back both cooking
            // situations.
            var provider = new EmotionPhraseProvider(Options(0, 60, "A"));
            Assert.Equal("A", provider.GetPhrase(EmotionSituation.FoodEaten));
            Assert.Null(provider.GetPhrase(EmotionSituation.FoodEaten));
            Assert.Equal("A", provider.GetPhrase(EmotionSituation.CauldronOpened));
            Assert.Null(provider.GetPhrase(EmotionSituation.CauldronCookingStarted));
            Assert.Null(provider.GetPhrase(EmotionSituation.CauldronCookingFinished));
        }

        [Fact]
        public void DisabledOrEmptySituationsGiveNothingAndUseUpNoCooldown_PluginWideEnabledOffGivesNothing()
        {
            var options = Options(60, 0, "A");
            options.Phrases[EmotionSituation.FoodEaten].Enabled = false;
            // A phrase of only a blank counts as none. Disabled or empty situations give null
            // without starting the global cooldown, so PlayerDeath still gets "A".
            options.Phrases[EmotionSituation.TreeFelled].Phrases = new List<string> { " " };
            var provider = new EmotionPhraseProvider(options);
            Assert.Null(provider.GetPhrase(EmotionSituation.FoodEaten));
            Assert.Null(provider.GetPhrase(EmotionSituation.TreeFelled));
            Assert.Equal("A", provider.GetPhrase(EmotionSituation.PlayerDeath));

            // Enabled is read from the same options object at call time, and the global cooldown
            // is zeroed so that it cannot be what holds the phrase back.
            options.Enabled = false;
            options.GlobalPhraseCooldownSeconds = 0;
            Assert.Null(provider.GetPhrase(EmotionSituation.PlayerDeath));
        }

        [Fact]
        public void APhraseDoesNotComeTwiceInARowWhileAnotherExists()
        {
            // The seeded Random makes the ten picks repeatable, and with two phrases every
            // neighbouring pair differs.
            var provider = new EmotionPhraseProvider(Options(0, 0, "A", "B"), new Random(1));
            var phrases = Enumerable.Range(0, 10).Select(_ => provider.GetPhrase(EmotionSituation.FoodEaten)).ToList();
            Assert.All(phrases.Zip(phrases.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        [Fact]
        public void KnownPlaceholdersAreFilledAndUnknownOnesStay()
        {
            var provider = new EmotionPhraseProvider(Options(0, 0, "{enemy} bites, {boss} waits"));
            var context = new Dictionary<string, string> { ["enemy"] = "Greyling" };
            // Only keys present in the context are replaced, so {boss} stays as written.
            Assert.Equal("Greyling bites, {boss} waits", provider.GetPhrase(EmotionSituation.HostileCreatureAttack, context));
        }

        [Fact]
        public void RussianOptionsWhileTheLanguageIsRussianEnglishOnesOtherwise()
        {
            var language = "Russian";
            // The first options are used while the callback returns "Russian", the second for any
            // other language, and the callback is read again on each call.
            var provider = new EmotionPhraseProvider(Options(0, 0, "Вкусно"), Options(0, 0, "Tasty"), null, () => language);
            Assert.Equal("Вкусно", provider.GetPhrase(EmotionSituation.FoodEaten));
            language = "German";
            Assert.Equal("Tasty", provider.GetPhrase(EmotionSituation.FoodEaten));
        }
    }
}
