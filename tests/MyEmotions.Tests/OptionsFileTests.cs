/*
 * Loads MyEmotionsOptions from a temporary JSON file. Lenient syntax is accepted and values are
 * normalised with warnings, while a null document, a missing file or a blank path each throw a
 * different exception.
 */
using System;
using System.IO;
using BepInEx.Logging;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Situations;
using Xunit;

namespace MyEmotions.Tests
{
    public sealed class OptionsFileTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();
        private readonly ManualLogSource _logger = new ManualLogSource("Tests");

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void LenientJsonIsReadAndNormalized()
        {
            // The JSON has a comment, trailing commas, property names in any case, negative
            // cooldowns, blank and null phrases, and a null situation.
            File.WriteAllText(_path, @"{
  // a comment
  ""enabled"": false,
  ""GLOBALPHRASECOOLDOWNSECONDS"": -3,
  ""phrases"": {
    ""FoodEaten"": { ""cooldownSeconds"": -1, ""phrases"": [ ""  Tasty "", """", ""  "", null ], },
    ""TreeFelled"": null,
  },
}");
            MyEmotionsOptions options = null!;
            var output = HostTest.ConsoleOutput(() => options = MyEmotionsOptionsFile.Load(_path, _logger));

            Assert.False(options.Enabled);
            // Negative cooldowns become 0, and each is logged as a warning. FoodEaten keeps only
            // the trimmed "Tasty". The null TreeFelled becomes an enabled situation with no
            // phrases.
            Assert.Equal(0, options.GlobalPhraseCooldownSeconds);
            Assert.Equal(0, options.Phrases[EmotionSituation.FoodEaten].CooldownSeconds);
            Assert.Equal(new[] { "Tasty" }, options.Phrases[EmotionSituation.FoodEaten].Phrases);
            Assert.True(options.Phrases[EmotionSituation.TreeFelled].Enabled);
            Assert.Empty(options.Phrases[EmotionSituation.TreeFelled].Phrases);
            Assert.Contains("[Warning:Tests] Negative GlobalPhraseCooldownSeconds", output);
            Assert.Contains("[Warning:Tests] Negative cooldown for situation 'FoodEaten'", output);
        }

        [Fact]
        public void NullDocumentMissingFileAndBlankPathThrow()
        {
            File.WriteAllText(_path, "null");
            Assert.Throws<InvalidDataException>(() => MyEmotionsOptionsFile.Load(_path, _logger));
            Assert.Throws<FileNotFoundException>(() => MyEmotionsOptionsFile.Load(_path + ".missing", _logger));
            // A path of only whitespace counts as blank.
            Assert.Throws<ArgumentException>(() => MyEmotionsOptionsFile.Load(" ", _logger));
        }
    }
}
