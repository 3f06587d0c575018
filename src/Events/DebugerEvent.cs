/*
 * Carries a single message string.
 */
namespace Server.Events
{
    public class DebugerEvent : BaseEventArgs
    {
        public string Message;
        public DebugerEvent(string message)
        {
            Message = message;

        }
    }
}
