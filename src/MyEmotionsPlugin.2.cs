/*
 * Boots the plugin when Unity loads it: it makes sure a JSON configuration exists in the BepInEx
 * config folder, copying the embedded default if absent. It then loads that file, merges it with
 * BepInEx config entries, and wires a phrase provider and chat-backed situation handler into the
 * Harmony detection patches. If the file cannot be ensured, setup stops and no patches are
 * applied. OnDestroy shuts detection down and removes the patches made under this plugin's Harmony
 * id.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using MyEmotions.Emotions.Chat;
using MyEmotions.Emotions.Configuration;
using MyEmotions.Emotions.Detection;
using MyEmotions.Emotions.Phrases;
using MyEmotions.Emotions.Situations;
using UnityEngine;

namespace MyEmotions.Emotions;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public sealed class MyEmotionsPlugin : BaseUnityPlugin
{
    private const string PluginGuid = "velvonex.MyEmotions";
    private const string PluginName = "MyEmotions";
    private const string PluginVersion = "0.1.0";
    private const string ConfigurationFileName = "emotionsConfigs.json";
    /// <summary>
    /// Uses the plugin GUID as its Harmony id, so UnpatchSelf in OnDestroy removes the patches
    /// registered under that id.
    /// </summary>
    private readonly Harmony _harmony = new(PluginGuid);
    private EmotionPhraseProvider? _phraseProvider;
    private EmotionSituationHandler? _situationHandler;

    private void Awake()
    {
        string configurationPath = Path.Combine(Paths.ConfigPath, ConfigurationFileName);
        if (!EnsureConfigurationFile(configurationPath))
        {
            return;
        }

        MyEmotionsOptions options = MyEmotionsOptionsFile.Load(configurationPath, Logger);
        options = MyEmotionsConfigEntries.Bind(Config, options, Logger);
        _phraseProvider = new EmotionPhraseProvider(options, null);
        _situationHandler = new EmotionSituationHandler(_phraseProvider, new ValheimChatService(Logger));
        SituationDetectionPatches.Initialize(_situationHandler, Logger);
        SituationDetectionPatches.ApplyPatches(_harmony);
        Logger.LogInfo("MyEmotions initialized.");
    }

    private bool EnsureConfigurationFile(string configurationPath)
    {
        // An existing file is kept as is, so user edits are not replaced by the embedded default.
        if (File.Exists(configurationPath))
        {
            return true;
        }

        try
        {
            using Stream? resource = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("MyEmotions.emotionsConfigs.json");
            // GetManifestResourceStream returns null rather than throwing when the resource name
            // is absent, so that case is handled here.
            if (resource is null)
            {
                Logger.LogError("Embedded emotionsConfigs.json was not found; MyEmotions will not provide phrases.");
                return false;
            }

            // The config folder may not exist yet, and File.Create needs it.
            Directory.CreateDirectory(Paths.ConfigPath);
            using FileStream file = File.Create(configurationPath);
            resource.CopyTo(file);
            Logger.LogInfo($"Created default configuration at '{configurationPath}'.");
            return true;
        }
        catch (Exception exception)
        {
            Logger.LogError($"Could not create configuration file '{configurationPath}': {exception}");
            return false;
        }
    }

    private void OnDestroy()
    {
        SituationDetectionPatches.Shutdown();
        _harmony.UnpatchSelf();
    }
}
