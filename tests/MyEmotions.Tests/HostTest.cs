using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Situations;
using MyEmotions.Example;
using Xunit;

namespace MyEmotions.Tests
{
    /// <summary>
    /// Starts the plug-in in the host example on an empty config folder, with no global cooldown,
    /// and destroys it after the test.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string ConfigPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly GameHost Host;

        protected HostTest()
        {
            Host = new GameHost(ConfigPath);
            // Set without running a frame, so that each test decides what the first frame sees.
            foreach (var language in new[] { "EN", "RU" })
            {
                Host.Plugin.Config[$"{language}.General", "GlobalPhraseCooldownSeconds"].SetSerializedValue("0");
            }
        }

        public void Dispose()
        {
            Host.Stop();
            Directory.Delete(ConfigPath, true);
        }

        /// <summary>The texts shown above the player while the host's actions run.</summary>
        protected List<string> Shown(params string[] actions) => Shown(() =>
        {
            foreach (var action in actions) Host.Do(action);
        });

        /// <summary>The texts shown above the player while the game's calls run.</summary>
        protected static List<string> Shown(Action gameCalls)
        {
            var texts = Chat.instance!.m_worldTexts;
            var before = texts.Count;
            gameCalls();
            return texts.Skip(before).ToList();
        }

        /// <summary>What the log wrote to the console while the action ran.</summary>
        public static string ConsoleOutput(Action action)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }

            return output.ToString();
        }

        /// <summary>
        /// The last text shown is one of the situation's phrases in the default file of that
        /// language, with the name in its placeholder.
        /// </summary>
        protected void AssertSays(EmotionSituation situation, string[] actions, string language = "EN", string name = "")
        {
            var shown = Shown(actions);
            Assert.NotEmpty(shown);
            var options = MyEmotionsOptionsFile.Load(Path.Combine(ConfigPath, $"emotionsConfigs.{language}.json"), new ManualLogSource("Tests"));
            Assert.Contains(shown[^1], options.Phrases[situation].Phrases.Select(phrase => Regex.Replace(phrase, @"\{\w+\}", name)));
        }
    }
}
