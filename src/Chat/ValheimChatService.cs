/*
 * Shows an emotion phrase by calling the game's Chat.AddInworldText through reflection, with the
 * local player's object, user ID and position. Send reads the chat singleton and the local player
 * again on each call. After the blank-message check, every failure is logged and the method
 * returns; nothing is thrown to the caller.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MyEmotions.Emotions.Chat
{
    public sealed class ValheimChatService : IChatService
    {
        private readonly ManualLogSource _logger;

        public ValheimChatService(ManualLogSource logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Send(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("A chat message is required.", nameof(message));
            }

            var chat = global::Chat.instance;
            var player = Player.m_localPlayer;
            if (chat == null || player == null)
            {
                _logger.LogWarning("Valheim world text is not available; the emotion phrase was not displayed.");
                return;
            }

            // AccessTools.Method also finds non-public methods. It is looked up on every call, and
            // a null result stops here instead of falling back to the chat window.
            var addInworldText = AccessTools.Method(typeof(global::Chat), "AddInworldText");
            if (addInworldText == null)
            {
                _logger.LogError("Valheim Chat.AddInworldText was not found; the emotion phrase was not displayed to avoid adding it to the chat window.");
                return;
            }

            try
            {
                var parameters = addInworldText.GetParameters();
                // The argument array below matches exactly six parameters in this order, so any
                // other count is refused before Invoke.
                if (parameters.Length != 6)
                {
                    _logger.LogError($"Valheim Chat.AddInworldText has an unexpected signature with {parameters.Length} parameters; the emotion phrase was not displayed.");
                    return;
                }

                // The fifth parameter's type is known only at run time, so a default instance is
                // built from it. Activator needs a struct or a type with a parameterless
                // constructor.
                var messageData = Activator.CreateInstance(parameters[4].ParameterType);
                var playerPosition = player.transform.position;
                var senderId = player.GetZDOID().UserID;

                addInworldText.Invoke(
                    chat,
                    new object[]
                    {
                        player.gameObject,
                        senderId,
                        playerPosition,
                        Talker.Type.Normal,
                        messageData,
                        message
                    });

                _logger.LogInfo($"Displayed emotion phrase above the player: '{message}'.");
            }
            catch (Exception exception)
            {
                // Exceptions thrown inside the invoked game method arrive wrapped in
                // TargetInvocationException, and ToString includes the inner one.
                _logger.LogError($"Could not display emotion phrase above the player: {exception}");
            }
        }
    }
}
