/*
 * Carries up to five message strings and a Clear flag. Every argument is optional: the strings
 * default to empty rather than null and Clear defaults to false, so handlers can read any field
 * without a null check when the defaults are used.
 */
namespace Server.Events
{
    public class UserNotificationEvent : BaseEventArgs
    {
        public string Notification_message;

        public string Robot_message;

        public string Robot_system_failure;

        public string Robot_stop_reson;

        public string Notification_command_message;
        public bool Clear;


        public UserNotificationEvent(string notification_message = "", string robot_message = "", string robot_system_failure = "", string robot_stop_reson = "", bool clear = false, string notification_command_message = "")
        {
            Notification_message = notification_message;
            Robot_message = robot_message;
            Robot_system_failure = robot_system_failure;
            Robot_stop_reson = robot_stop_reson;
            Clear = clear;
            Notification_command_message = notification_command_message;
        }
    }
}
