/*
 * Sets up the plugin at startup: it makes sure the Russian and English option files exist, loads
 * both, and binds each to BepInEx config entries. It then builds the phrase provider and situation
 * handler from them and hooks detection into the game with Harmony.
 */
using System;
using System.IO;
using BepInEx;
using HarmonyLib;
using MyEmotions.Emotions.Chat;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Detection;
using MyEmotions.Emotions.Phrases;
using MyEmotions.Emotions.Situations;

namespace MyEmotions.Emotions
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class MyEmotionsPlugin : BaseUnityPlugin
    {
        private const string PluginGuid = "velvonex.MyEmotions";
        private const string PluginName = "MyEmotions";
        private const string PluginVersion = "0.1.4";

        /// <summary>
        /// Keyed by the plugin GUID, so UnpatchSelf later removes only the patches made under this
        /// id.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(PluginGuid);
        private EmotionPhraseProvider _phraseProvider;
        private EmotionSituationHandler _situationHandler;

        private void Awake()
        {
            try
            {
                MyEmotionsOptionsFile.EnsureLocalizedFiles(Paths.ConfigPath, Logger);
            }
            catch (Exception ex)
            {
                Logger.LogError($"Could not create language configurations: {ex}");
                // Returning here leaves the fields null and applies no patches, so the plugin does
                // nothing.
                return;
            }

            MyEmotionsOptions russianOptions = MyEmotionsOptionsFile.Load(Path.Combine(Paths.ConfigPath, "emotionsConfigs.RU.json"), Logger);
            MyEmotionsOptions englishOptions = MyEmotionsOptionsFile.Load(Path.Combine(Paths.ConfigPath, "emotionsConfigs.EN.json"), Logger);

            // The last argument keeps the RU and EN config entries apart.
            MyEmotionsConfigEntries.Bind(Config, russianOptions, Logger, "RU");
            MyEmotionsConfigEntries.Bind(Config, englishOptions, Logger, "EN");

            _phraseProvider = new EmotionPhraseProvider(russianOptions, englishOptions, null, null);
            _situationHandler = new EmotionSituationHandler(_phraseProvider, new ValheimChatService(Logger));

            // The patches get the handler and logger before ApplyPatches hooks them in.
            SituationDetectionPatches.Initialize(_situationHandler, Logger);
            SituationDetectionPatches.ApplyPatches(_harmony);

            Logger.LogInfo("MyEmotions initialized.");
        }

        private void OnDestroy()
        {
            SituationDetectionPatches.Shutdown();
            _harmony.UnpatchSelf();
        }
    }
}
