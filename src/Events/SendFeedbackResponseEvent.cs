/*
 * Carries a single success flag set by the constructor.
 */
namespace Server.Events
{
    public class SendFeedbackResponseEvent : BaseEventArgs
    {
        public bool Success;

        public SendFeedbackResponseEvent(bool success)
        {
            Success = success;
        }
    }
}
