/*
 * Carries a header and a message for the user, with an image path that stays null unless given.
 */
namespace Server.Events
{
    public class UserMessageEvent : BaseEventArgs
    {

        public string Header;
        public string Message;
        public string Image_path;




        public UserMessageEvent(string header, string message, string image_path = null)
        {
            Header = header;
            Message = message;
            Image_path = image_path;
        }
    }
}
