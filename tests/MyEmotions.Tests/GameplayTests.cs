/*
 * Checks each situation through the host's typed actions, as the game would reach it, with
 * AssertSays confirming that the situation's phrase is shown. The cases are grouped into
 * conditions checked every frame, rising edges seen in the player update, one-off game events, and
 * events that pass a name into the phrase. The constructor runs a first frame, so states set by a
 * test are changes rather than the starting state.
 */
using MyEmotions.Emotions.Situations;
using Xunit;

namespace MyEmotions.Tests
{
    /// <summary>Everything the plug-in does, reached from the host example as the game reaches it.</summary>
    public sealed class GameplayTests : HostTest
    {
        /// <summary>The game's first frame sets what the player already is (biome, shelter, rest).</summary>
        public GameplayTests() => Host.Do("wait 0");

        [Theory]
        [InlineData(EmotionSituation.RainStarted, "rain on")]
        [InlineData(EmotionSituation.WetStarted, "wet on")]
        [InlineData(EmotionSituation.ColdStarted, "cold on")]
        [InlineData(EmotionSituation.FogStarted, "fog on", "wait 1.1")]
        public void ConditionsAskedEveryFrameSpeak(EmotionSituation situation, params string[] actions) =>
            AssertSays(situation, actions);

        [Theory]
        [InlineData(EmotionSituation.SailingStarted, "steer on")]
        [InlineData(EmotionSituation.BoardedShip, "aboard on")]
        [InlineData(EmotionSituation.BowEquipped, "equip bow")]
        [InlineData(EmotionSituation.ArrowsDepleted, "equip bow", "arrows 5", "arrows 0")]
        [InlineData(EmotionSituation.WeaponDrawn, "equip sword")]
        [InlineData(EmotionSituation.EncumberedStarted, "encumbered on")]
        [InlineData(EmotionSituation.LowHealthStarted, "health 20")]
        [InlineData(EmotionSituation.WeaponBroken, "equip sword", "durability 0")]
        [InlineData(EmotionSituation.RestedBuffStarted, "rested on")]
        [InlineData(EmotionSituation.RestedBuffExpired, "rested on", "rested off")]
        [InlineData(EmotionSituation.ShelterEntered, "shelter on")]
        [InlineData(EmotionSituation.SwampEntered, "biome Swamp")]
        [InlineData(EmotionSituation.PlainsEntered, "biome Plains")]
        [InlineData(EmotionSituation.MountainsEntered, "biome Mountain")]
        [InlineData(EmotionSituation.MistlandsEntered, "biome Mistlands")]
        public void RisingEdgesOfPlayerUpdateSpeak(EmotionSituation situation, params string[] actions) =>
            AssertSays(situation, actions);

        [Theory]
        [InlineData(EmotionSituation.CauldronOpened, "cauldron")]
        [InlineData(EmotionSituation.CauldronCookingStarted, "cauldron", "craft")]
        [InlineData(EmotionSituation.CauldronCookingFinished, "cauldron", "craft", "wait 1.2")]
        [InlineData(EmotionSituation.CraftingCompleted, "workbench", "craft", "wait 1.2")]
        [InlineData(EmotionSituation.FoodEaten, "eat")]
        [InlineData(EmotionSituation.DeathsquitoAttack, "hit Deathsquito")]
        [InlineData(EmotionSituation.PortalUsed, "teleport")]
        [InlineData(EmotionSituation.RaidStarted, "event army_eikthyr")]
        [InlineData(EmotionSituation.PlayerDeath, "die")]
        [InlineData(EmotionSituation.PlayerRespawned, "respawn")]
        [InlineData(EmotionSituation.FallDamageTaken, "fall")]
        [InlineData(EmotionSituation.TreeFelled, "tree")]
        public void GameEventsSpeak(EmotionSituation situation, params string[] actions) =>
            AssertSays(situation, actions);

        [Theory]
        [InlineData(EmotionSituation.HostileCreatureAttack, "hit", "Greyling")]
        [InlineData(EmotionSituation.BossSummoned, "boss", "Eikthyr")]
        [InlineData(EmotionSituation.FishingCatch, "fish", "Pike")]
        [InlineData(EmotionSituation.TamedCreature, "tame", "Boar")]
        [InlineData(EmotionSituation.PlantHarvested, "harvest", "Carrot")]
        [InlineData(EmotionSituation.WildPlantGathered, "pick", "Raspberry")]
        public void GameEventsThatPassANameSpeakIt(EmotionSituation situation, string action, string name) =>
            AssertSays(situation, new[] { $"{action} {name}" }, name: name);

        [Fact]
        public void TheGamesLanguagePicksThePhrases()
        {
            // The game's language "Russian" picks the RU phrases, and switching back to English
            // picks the EN ones again.
            AssertSays(EmotionSituation.FoodEaten, new[] { "language Russian", "eat" }, "RU");
            AssertSays(EmotionSituation.FoodEaten, new[] { "language English", "eat" });
        }

        [Fact]
        public void SettingsEditsTakeEffectAtOnce()
        {
            // The literal \n splits the text into two phrases, and the last line shown must be one
            // of them.
            Assert.Contains(Shown(@"set EN.Situations.FoodEaten Phrases Tasty\nFilling", "eat")[^1], new[] { "Tasty", "Filling" });
            // Disabling the situation through the config silences the next meal.
            Assert.Empty(Shown("set EN.Situations.FoodEaten Enabled false", "eat"));
        }
    }
}
