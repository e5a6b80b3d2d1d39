/*
 * Connects a situation to display: it asks the phrase provider for text and passes any phrase to
 * the chat service.
 */
using System;
using System.Collections.Generic;
using MyEmotions.Emotions.Chat;
using MyEmotions.Emotions.Phrases;

namespace MyEmotions.Emotions.Situations
{
    public sealed class EmotionSituationHandler
    {
        private readonly EmotionPhraseProvider _phraseProvider;
        private readonly IChatService _chatService;

        public EmotionSituationHandler(EmotionPhraseProvider phraseProvider, IChatService chatService)
        {
            _phraseProvider = phraseProvider ?? throw new ArgumentNullException(nameof(phraseProvider));
            _chatService = chatService ?? throw new ArgumentNullException(nameof(chatService));
        }

        /// <summary>
        /// True means a phrase was handed to the chat service, whose cooldowns have then started.
        /// It does not mean the text was shown. False means the provider returned nothing.
        /// </summary>
        public bool TryHandle(
            EmotionSituation situation,
            IReadOnlyDictionary<string, string>? context = null)
        {
            var phrase = _phraseProvider.GetPhrase(situation, context);
            if (phrase is null)
            {
                return false;
            }

            _chatService.Send(phrase);
            return true;
        }
    }
}
