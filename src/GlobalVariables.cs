using System;
using System.Collections.Generic;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Types, constants and reference tables shared by the robot link. The tables hold reference
    /// data that the caller loads, for example from its database; they start empty.
    /// </summary>
    public static class GlobalVariables
    {
        #region Constants
        public const byte START_OF_PACKET = 0xAA;
        public const int OFFSET_CONNECTION_PACKET_DATA_LENGTH = 1;
        public const int OFFSET_ROBOT_API_MESSAGE_ID = 3;
        public const int OFFSET_ROBOT_API_PACKET_ID1 = 4;
        public const int OFFSET_ROBOT_API_PACKET_ID2 = 5;
        /// <summary>
        /// The value of a single parameter reply starts here, as in the range reply.
        /// </summary>
        public const int ROBOT_EEPROM_PARAM_OFFSET = 6;
        /// <summary>
        /// User message reply: the welcome/text id, then the stop reason id at +2 and the system
        /// failure id at +4.
        /// </summary>
        public const int USER_MESSAGE_OFFSET = 5;
        /// <summary>
        /// Frame types of the debug stream, beside 30 (API) and 32 (BLE link).
        /// </summary>
        public const byte ROBOT_DEBUG_MESSAGE_STM8 = 20;
        public const byte ROBOT_DEBUG_MESSAGE_COSMOS = 21;
        public const int MAX_INCOMING_BUFFER_SIZE = 4096;
        /// <summary>
        /// Slots in each Response_info entry, enough for the longest reply and parameter id.
        /// </summary>
        public const int MAX_API_PARAMETERS = 512;
        #endregion

        #region Enums
        public enum ConnectionType { No_connection, Serial_port, Http_client, Ble }

        public enum DeviceType { Robot }

        /// <summary>
        /// The value is the robot's family byte.
        /// </summary>
        public enum RobotType { None = 0, RS_robot = 1, RC_robot = 2, RK_robot }

        public enum RobotMessageType { Welcome_message, System_failure, Stop_reason, User_message }

        public enum DialogsUserButton { Ok, Cancel }

        public enum FactoryDefaultType { Parameters = 0, Parameters_and_strings = 1 }

        public enum API_response_type { RESPONSE_EEPROM_GET_STRING = 9 }
        #endregion

        #region Types
        public class APIParameterType
        {
            public long parameter;
            public string parameter_string = string.Empty;
        }

        public class ResponseInfoType
        {
            public APIParameterType[] api_parameters;
            public int[] packet_id = new int[2];

            public ResponseInfoType()
            {
                api_parameters = new APIParameterType[MAX_API_PARAMETERS];
                for (int i = 0; i < api_parameters.Length; i++)
                    api_parameters[i] = new APIParameterType();
            }
        }

        public class APIEepromParameterType
        {
            public int parameter_id;
            public long parameter_value;
        }

        public class TestType { }
        public class SoftwareVerions { }
        public class TestTreeType { }
        public class LawnOptionsInfo { }
        public class LawnOptionsAlternativeInfo { }

        public class DebugDataType
        {
            public string Name;
            public string Value;
            public bool Show_param;
        }

        public class DebugInfoType
        {
            public RobotType Robot_type;
            public int Debug_id;
            public string Row_prefix;
            public int Debug_row_number;
            public string Debug_string;
            public DateTime Time_stamp;
            public List<DebugDataType> Debug_data = new List<DebugDataType>();
        }

        public class InputParamType
        {
            public string param_name;
        }

        public class BitTestInputParam
        {
            public int test_id;
            public int robot_type;
            public List<InputParamType> input_params = new List<InputParamType>();
        }

        public class BitTestOutputParam
        {
            public int test_id;
            public int robot_type;
            public List<string> output_param_names = new List<string>();
        }

        public class RobotUserMessageType
        {
            public RobotMessageType Message_type;
            public RobotType Robot_type;
            public int Message_id;
            public string Message;
        }

        /// <summary>
        /// Thread-safe queue of outgoing packets. The highest priority goes first, and packets of
        /// equal priority go in the order they came.
        /// </summary>
        public class OutgoingPacketsQueue
        {
            public class OutgoingPacketsQueueItem
            {
                public byte[] Values;
                public object Port;
                public int Priority;
                public DateTime Timeout_time;
            }

            public AutoResetEvent m_outgoing_communication_auto_reset_event = new AutoResetEvent(false);
            private readonly List<OutgoingPacketsQueueItem> items = new List<OutgoingPacketsQueueItem>();

            /// <summary>
            /// The timeout is in seconds from now.
            /// </summary>
            public void Enqueue(byte[] values, ref object port, int priority, int timeout)
            {
                lock (items)
                {
                    items.Add(new OutgoingPacketsQueueItem() { Values = values, Port = port, Priority = priority, Timeout_time = DateTime.Now.AddSeconds(timeout) });
                }
                m_outgoing_communication_auto_reset_event.Set();
            }

            public int Count
            {
                get { lock (items) { return items.Count; } }
            }

            public int Index_get_by_priority()
            {
                lock (items)
                {
                    int index = -1;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (index < 0 || items[i].Priority > items[index].Priority)
                            index = i;
                    }
                    return index;
                }
            }

            public bool Item_is_timeout(int index)
            {
                lock (items)
                {
                    return index >= 0 && index < items.Count && items[index].Timeout_time < DateTime.Now;
                }
            }

            /// <summary>
            /// Returns null for an index outside the queue.
            /// </summary>
            public OutgoingPacketsQueueItem Dequeue(int index)
            {
                lock (items)
                {
                    if (index < 0 || index >= items.Count)
                        return null;
                    OutgoingPacketsQueueItem item = items[index];
                    items.RemoveAt(index);
                    return item;
                }
            }
        }
        #endregion

        #region Tables and flags
        public static List<BitTestInputParam> Bit_input_params_table = new List<BitTestInputParam>();
        public static List<BitTestOutputParam> Bit_output_params_table = new List<BitTestOutputParam>();
        public static List<DebugInfoType> Debug_info_Table = new List<DebugInfoType>();
        public static List<RobotUserMessageType> Robot_user_messages = new List<RobotUserMessageType>();
        /// <summary>
        /// The robot's parameter values by id, filled by single parameter replies.
        /// </summary>
        public static List<APIEepromParameterType> Eeprom_param_values = new List<APIEepromParameterType>();
        public static bool Received_all_robot_settings = false;
        public static int Number_of_eeproms_in_robot = 0;
        #endregion
    }
}
