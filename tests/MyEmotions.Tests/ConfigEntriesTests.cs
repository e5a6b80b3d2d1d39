/*
 * Binds MyEmotionsOptions to an in-memory ConfigFile under the "EN" prefix. Plug-in-wide values
 * sit in "EN.General" and per-situation values in "EN.Situations." followed by the situation name.
 * The tests check that an edit made by section and key writes through to the same options object
 * the EmotionPhraseProvider reads. They also check that values the config already holds survive a
 * second Bind into fresh options, and that the phrases drawer raises no change when nothing
 * changed.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Phrases;
using MyEmotions.Emotions.Situations;
using Xunit;

namespace MyEmotions.Tests
{
    public sealed class ConfigEntriesTests
    {
        private readonly MyEmotionsOptions _options = new MyEmotionsOptions();
        private readonly ConfigFile _config = new ConfigFile();
        private readonly EmotionPhraseProvider _provider;

        public ConfigEntriesTests()
        {
            // FoodEaten gets a phrase before binding, so its entries start with that value.
            _options.Phrases[EmotionSituation.FoodEaten] = new PhraseOption { Phrases = { "Old" } };
            MyEmotionsConfigEntries.Bind(_config, _options, new ManualLogSource("Tests"), "EN");
            _provider = new EmotionPhraseProvider(_options);
        }

        [Fact]
        public void EditsReachTheOptionsThatTheProviderReads()
        {
            // Phrases is one text with literal \n separators. Pieces are trimmed and blank ones
            // dropped, so " Tasty \n\n Filling\n" becomes Tasty and Filling.
            _config["EN.Situations.FoodEaten", "Phrases"].SetSerializedValue(@" Tasty \n\n Filling\n");
            Assert.Equal(new[] { "Tasty", "Filling" }, _options.Phrases[EmotionSituation.FoodEaten].Phrases);
            // Cooldowns are clamped: 99999 becomes 3600, and -5 below becomes 0.
            _config["EN.Situations.FoodEaten", "CooldownSeconds"].SetSerializedValue("99999");
            Assert.Equal(3600, _options.Phrases[EmotionSituation.FoodEaten].CooldownSeconds);
            _config["EN.General", "GlobalPhraseCooldownSeconds"].SetSerializedValue("-5");
            Assert.Equal(0, _options.GlobalPhraseCooldownSeconds);

            _config["EN.Situations.FoodEaten", "Enabled"].SetSerializedValue("false");
            Assert.Null(_provider.GetPhrase(EmotionSituation.FoodEaten));
            _config["EN.Situations.FoodEaten", "Enabled"].SetSerializedValue("true");
            // Turning the plug-in off silences even a situation that is enabled.
            _config["EN.General", "Enabled"].SetSerializedValue("false");
            Assert.Null(_provider.GetPhrase(EmotionSituation.FoodEaten));
        }

        [Fact]
        public void ValuesAlreadyInTheConfigFileAreInEffectFromTheStart()
        {
            _config["EN.General", "Enabled"].SetSerializedValue("false");
            _config["EN.General", "GlobalPhraseCooldownSeconds"].SetSerializedValue("3");
            _config["EN.Situations.FoodEaten", "Enabled"].SetSerializedValue("false");
            _config["EN.Situations.FoodEaten", "CooldownSeconds"].SetSerializedValue("9");
            _config["EN.Situations.FoodEaten", "Phrases"].SetSerializedValue(@"Saved\nKept");
            var restarted = new MyEmotionsOptions();
            restarted.Phrases[EmotionSituation.FoodEaten] = new PhraseOption { Phrases = { "Old" } };

            // A second Bind into fresh options, like a restart with an existing file, takes the
            // config's values, so "Old" is replaced.
            MyEmotionsConfigEntries.Bind(_config, restarted, new ManualLogSource("Tests"), "EN");

            var food = restarted.Phrases[EmotionSituation.FoodEaten];
            Assert.Equal((false, 3d, false, 9d), (restarted.Enabled, restarted.GlobalPhraseCooldownSeconds, food.Enabled, food.CooldownSeconds));
            Assert.Equal(new[] { "Saved", "Kept" }, food.Phrases);
        }

        [Fact]
        public void ASituationMissingFromTheFileGetsItsSectionAndEntries()
        {
            // TreeFelled had no options before Bind, yet its entries exist and an edit reaches the
            // provider.
            _config["EN.Situations.TreeFelled", "Phrases"].SetSerializedValue("Timber");
            Assert.Equal("Timber", _provider.GetPhrase(EmotionSituation.TreeFelled));
        }

        [Fact]
        public void ThePhrasesDrawerLeavesAnUnchangedValueAlone()
        {
            var entry = _config["EN.Situations.FoodEaten", "Phrases"];
            entry.SetSerializedValue(@"Tasty\nFilling");
            // The tag is found by its type name, and its CustomDrawer field is read through
            // reflection as an Action taking the entry.
            var attributes = entry.Description.Tags.Single(tag => tag.GetType().Name == "ConfigurationManagerAttributes");
            var drawer = (Action<ConfigEntryBase>)attributes.GetType().GetField("CustomDrawer")!.GetValue(attributes)!;
            var changes = 0;
            entry.SettingChanged += (_, _) => changes++;

            // The drawer is called directly with no GUI around it, and must neither change the
            // text nor raise SettingChanged.
            drawer(entry);

            Assert.Equal(0, changes);
            Assert.Equal(@"Tasty\nFilling", entry.BoxedValue);
        }
    }
}
