/*
 * Carries two flags, Check_Fail and Have_update, with an error message and a version name, all set
 * once by the constructor.
 */
namespace Server.Events
{
    public class SoftwareUpdatesEvent : BaseEventArgs
    {
        public bool Check_Fail;
        public bool Have_update;
        public string Error_message;
        public string Version_name;

        public SoftwareUpdatesEvent(bool check_Fail, bool have_update, string error_message, string version_name)
        {
            Check_Fail = check_Fail;
            Have_update = have_update;
            Error_message = error_message;
            Version_name = version_name;

        }
        





    }
}
