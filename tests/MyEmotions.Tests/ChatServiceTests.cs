/*
 * Checks ValheimChatService's guards: a blank message is rejected, and with no chat or no local
 * player it logs a warning and shows no world text.
 */
using System;
using BepInEx.Logging;
using MyEmotions.Emotions.Chat;
using Xunit;

namespace MyEmotions.Tests
{
    public sealed class ChatServiceTests : HostTest
    {
        private readonly ValheimChatService _chatService = new ValheimChatService(new ManualLogSource("Tests"));

        [Fact]
        public void AnEmptyMessageThrows() => Assert.Throws<ArgumentException>(() => _chatService.Send(" "));

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WithoutChatOrLocalPlayerItWarnsAndShowsNothing(bool withoutChat)
        {
            var chat = Chat.instance!;
            // Only one of the two is removed, and the chat object is kept so the test can confirm
            // that it received no world text.
            if (withoutChat) Chat.instance = null;
            else Player.m_localPlayer = null;

            var output = ConsoleOutput(() => _chatService.Send("Hello"));

            Assert.Contains("[Warning:Tests] Valheim world text is not available", output);
            Assert.Empty(chat.m_worldTexts);
        }
    }
}
