/*
 * Carries a pass flag and a message that defaults to an empty string.
 */
namespace Server.Events
{
    public class RomCrcTestEvent : BaseEventArgs
    {
        public bool Pass;
        public string Message;

        public RomCrcTestEvent(bool pass, string message = "")
        {
            Pass = pass;
            Message = message;
        }


    }
}
