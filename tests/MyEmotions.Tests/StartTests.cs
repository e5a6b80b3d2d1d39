/*
 * Checks that a GameHost started on a fresh temp path writes per-language JSON configs, binds both
 * languages' sections, shows a phrase on "eat" and leaves an edited file untouched on restart. It
 * also checks that a blocked config path is logged as an error and produces no chat text. Each
 * test gets its own random temp path.
 */
using System;
using System.IO;
using MyEmotions.Example;
using Xunit;

namespace MyEmotions.Tests
{
    public sealed class StartTests : IDisposable
    {
        private readonly string _configPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            // The failure test plants a file at the path, while the other test creates a folder
            // there, so cleanup handles both.
            if (File.Exists(_configPath)) File.Delete(_configPath);
            else Directory.Delete(_configPath, true);
        }

        [Fact]
        public void FirstStartWritesBothFilesBindsBothLanguagesAndShowsAPhrase_NextStartKeepsAnEditedFile()
        {
            var host = new GameHost(_configPath);
            Assert.True(File.Exists(Path.Combine(_configPath, "emotionsConfigs.RU.json")));
            var englishFile = Path.Combine(_configPath, "emotionsConfigs.EN.json");
            Assert.NotNull(host.Plugin.Config["RU.Situations.FoodEaten", "Phrases"]);
            Assert.NotNull(host.Plugin.Config["EN.General", "Enabled"]);

            host.Do("eat");
            host.Stop();
            // Either default phrase may be shown.
            Assert.Contains(Chat.instance!.m_worldTexts[^1], new[] { "Delicious!", "That hit the spot." });

            // Both defaults are replaced, so whichever phrase is picked, the restarted host must
            // show "Edited.".
            var edited = File.ReadAllText(englishFile).Replace("That hit the spot.", "Edited.").Replace("Delicious!", "Edited.");
            File.WriteAllText(englishFile, edited);
            host = new GameHost(_configPath);
            host.Do("eat");
            host.Stop();
            Assert.Equal("Edited.", Chat.instance!.m_worldTexts[^1]);
            Assert.Equal(edited, File.ReadAllText(englishFile));
        }

        [Fact]
        public void WhenTheFilesCannotBeWrittenThePluginLogsItAndStaysInert()
        {
            // A plain file at the path blocks creating the config folder.
            File.WriteAllText(_configPath, "a file where the config folder should be");
            GameHost host = null!;
            var output = HostTest.ConsoleOutput(() => host = new GameHost(_configPath));
            Assert.Contains("[Error:MyEmotions] Could not create language configurations", output);
            host.Do("eat");
            host.Stop();
            Assert.Empty(Chat.instance!.m_worldTexts);
        }
    }
}
