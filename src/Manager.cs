/*
 * Holds the process-wide state the robot APIs share: the connected robot's details, reply slots
 * indexed by message id, debug tables and a log file under the user's local application data
 * folder. The static constructor prepares that folder before any member is used, so logging works
 * from the first call. Robot messages and test outcomes become event objects handed to Publish,
 * which stamps the time and calls the Event_published subscribers synchronously.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Shared state of the connected robot, the reply slots, logging and the events the library
    /// publishes to its subscribers.
    /// </summary>
    public static class Manager
    {
        #region Robot info
        public class RobotInfo
        {
            public GlobalVariables.RobotType Robot_type = GlobalVariables.RobotType.None;
            public int Software_configuration_id;
            public int Software_release_id;
            public int Mainboard_version;
            public string Mainboard_version_name = string.Empty;
            public string Robot_serial_number = string.Empty;
            public string Mainboard_serial_number = string.Empty;

            /// <summary>
            /// A robot counts as connected once its configuration reply gave a known type.
            /// </summary>
            public bool Is_connected { get { return Robot_type != GlobalVariables.RobotType.None; } }

            /// <summary>
            /// The software configuration the robot reported; the BIT reply layout depends on it.
            /// </summary>
            public int Robot_configuration { get { return Software_configuration_id; } }
        }
        #endregion

        #region Members
        /// <summary>
        /// One entry per API message id.
        /// </summary>
        public static List<GlobalVariables.ResponseInfoType> Response_info =
            Enumerable.Range(0, Enum.GetValues(typeof(RsAPI.ApiMessageId)).Cast<int>().Max() + 1).Select(i => new GlobalVariables.ResponseInfoType()).ToList();
        public static RobotInfo Robot_info = new RobotInfo();
        public static AutoResetEvent Api_params_returned = new AutoResetEvent(false);
        /// <summary>
        /// Ends with a separator; its Temp folder holds the debug files.
        /// </summary>
        public static string Application_local_folder_path;
        /// <summary>
        /// Keyed by table name; the static constructor seeds a "User Selection" table holding only
        /// a Time Stamp column.
        /// </summary>
        public static Dictionary<string, DataTable> Debug_params_to_save = new Dictionary<string, DataTable>();
        public static bool Robot_debug_enable = false;
        public static event EventHandler<Events.BaseEventArgs> Event_published;
        /// <summary>
        /// Serializes appends so that lines logged from different threads do not interleave.
        /// </summary>
        private static readonly object log_lock = new object();

        /// <summary>
        /// Path.Combine adds no trailing separator, so one is appended; creating Temp also creates
        /// the Server folder itself, which log.txt needs.
        /// </summary>
        static Manager()
        {
            Application_local_folder_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Server") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Application_local_folder_path + "Temp");
            DataTable user_selection = new DataTable();
            user_selection.Columns.Add("Time Stamp");
            Debug_params_to_save.Add("User Selection", user_selection);
        }
        #endregion

        #region Robot API lookups
        public static int Get_robot_api_message_id(string message_name)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a member.
            return (int)Enum.Parse(typeof(RsAPI.ApiMessageId), message_name);
        }

        public static string Get_robot_api_message_id(int message_id)
        {
            // An id with no member gives an empty string rather than an exception.
            return Enum.IsDefined(typeof(RsAPI.ApiMessageId), message_id) ? ((RsAPI.ApiMessageId)message_id).ToString() : string.Empty;
        }

        /// <summary>
        /// The value of a member of an enum that the robot API classes declare.
        /// </summary>
        public static int Get_index_of_enum_value(string enum_name, string member_name)
        {
            // RsAPI's enums are searched before RcAPI's and RobotAPI's, so when two classes
            // declare an enum of the same name the RsAPI one wins; no match makes First throw
            // InvalidOperationException.
            Type enum_type = typeof(RsAPI).GetNestedTypes().Concat(typeof(RcAPI).GetNestedTypes()).Concat(typeof(RobotAPI).GetNestedTypes())
                .First(type => type.IsEnum && type.Name == enum_name);
            return (int)Enum.Parse(enum_type, member_name);
        }

        public static bool Get_robot_debug_enable()
        {
            return Robot_debug_enable;
        }

        public static long Get_robot_eeprom_parameter_value_by_index(short parameter_id)
        {
            // Signed lookup in the shared cache; a parameter never received gives -1.
            return GlobalFunctions.Get_eeprom_value_by_id(parameter_id, GlobalVariables.Eeprom_param_values, false);
        }
        #endregion

        #region Log
        public static void Catch_exception(Exception ex, string where = "", string message = "")
        {
            // The message is prefixed to ex.Message with no separator; for where "Open" the line's
            // title is "Exception Open".
            Add_line_to_log_file("Exception " + where, message + ex.Message);
        }

        public static void Add_line_to_log_file(string title, string line)
        {
            lock (log_lock)
            {
                // Each line is the timestamp to the millisecond, a space, the title, a colon and
                // the text.
                File.AppendAllText(Application_local_folder_path + "log.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + title + ": " + line + Environment.NewLine);
            }
        }

        public static void Add_data_to_log(string title, string data, string source)
        {
            // The source goes in parentheses after the data, giving "title: data (source)".
            Add_line_to_log_file(title, data + " (" + source + ")");
        }
        #endregion

        #region Events
        public static void Publish(Events.BaseEventArgs event_args)
        {
            event_args.Publish_time = DateTime.Now;
            // The null-conditional call skips publishing when nobody subscribes; subscribers run
            // on the publishing thread before Publish returns, with a null sender.
            Event_published?.Invoke(null, event_args);
        }

        public static void Send_robot_message_Notification(string message, GlobalVariables.RobotMessageType message_type)
        {
            // Welcome and user messages both fill robot_message; failures and stop reasons get
            // their own fields.
            switch (message_type)
            {
                case GlobalVariables.RobotMessageType.System_failure:
                    Publish(new Events.UserNotificationEvent(robot_system_failure: message));
                    break;
                case GlobalVariables.RobotMessageType.Stop_reason:
                    Publish(new Events.UserNotificationEvent(robot_stop_reson: message));
                    break;
                default:
                    Publish(new Events.UserNotificationEvent(robot_message: message));
                    break;
            }
        }

        /// <summary>
        /// Ends the running test as failed, with the failure as its error.
        /// </summary>
        public static void Stop_test_by_system_failure(string message)
        {
            // Null names and values mark a stopped test, which is how Program's handler tells it
            // apart from a result.
            Events.BitTestResultsEvent result = new Events.BitTestResultsEvent(null, null, false);
            result.Errors_messages.Add(message);
            // Cleared before publishing so that handlers already see the id as 0.
            RobotAPI.Bit_test_id = 0;
            Publish(result);
        }

        /// <summary>
        /// A test passes when its error code is 0.
        /// </summary>
        public static void Test_result_handler(int test_id, List<string> output_names, List<string> output_values, long test_errors, long test_warnings, bool is_extended)
        {
            // Only a zero error code passes; warnings never change pass or fail.
            Events.BitTestResultsEvent result = new Events.BitTestResultsEvent(output_names, output_values, test_errors == 0);
            if (test_errors != 0)
                result.Errors_messages.Add(string.Format("0X{0:X}", test_errors));
            if (test_warnings != 0)
                result.Warnings_messages.Add(string.Format("0X{0:X}", test_warnings));
            Publish(result);
        }
        #endregion
    }
}
