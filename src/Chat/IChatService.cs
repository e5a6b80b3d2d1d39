/*
 * Single-method contract that EmotionSituationHandler uses to pass each chosen phrase on for
 * display.
 */
namespace MyEmotions.Emotions.Chat
{
    public interface IChatService
    {
        void Send(string message);
    }
}
