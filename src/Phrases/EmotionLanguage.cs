using System;

namespace MyEmotions.Emotions.Phrases
{
    /// <summary>
    /// The game's selected language, which picks the Russian or the English phrases.
    /// </summary>
    public static class EmotionLanguage
    {
        private const string DefaultLanguage = "English";

        /// <summary>
        /// English while the game's localization is not available yet.
        /// </summary>
        public static string GetSelectedGameLanguage()
        {
            return Localization.instance?.GetSelectedLanguage() ?? DefaultLanguage;
        }

        public static bool IsRussian(string? language)
        {
            return string.Equals(language, "Russian", StringComparison.OrdinalIgnoreCase);
        }
    }
}
