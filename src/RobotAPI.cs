/*
 * Abstract base for talking to a robot over a serial port or an HTTP client device. Callers build
 * request frames with Robot_prepare_packet_to_send and put them on a shared priority queue, which
 * a background sender thread drains to the device. A background receiver thread rebuilds frames
 * from the device's ring buffer, checks them and dispatches them by message id. The handlers write
 * into the shared Response_info slots, Manager.Robot_info, the debug files and tables, and then
 * set AutoResetEvents that waiting request methods block on. The threads, queue and most events
 * are static, so every instance shares them, and constructing a new instance restarts both
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace Server
{
    /// <summary>
    /// Subclasses supply the robot-specific parts: the tables, names and columns returned as null
    /// or empty here, and the handlers that are empty here (bit, telemetry, miscellaneous). The
    /// framing, queueing, acknowledge matching and debug logging are shared.
    /// </summary>
    public abstract class RobotAPI : DeviceTypeAPI, Interfaces.IRobotAPI
    {
        public const uint EMPTY_EEPROM = 0xFFFFFFFF;
        public const int SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE = 10;
        public const int BATTERY_RUN_TIME_HISTORY_SIZE = 10;
        private static Thread incoming_communication_buffer_handler_thread;
        private static Thread outgoing_communication_handler_thread;

        /// <summary>
        /// The value is sent as the bitmap byte that follows the two-byte parameter id in eeprom
        /// get and set frames. Values 1 to 128 are single bits and can be OR-ed together. 254 and
        /// 255 lie outside those bits and select whole modes; the request methods here always send
        /// bitmap_type_fixed_id.
        /// </summary>
        public enum EepromParameterBitmap
        {
            bitmap_type_eeprom_index = 255, //for reading/ writing parameter that still not updated to fw_def, the fw will read/ write release parameters db instead (if exist, if not will perform dummy operation)
            bitmap_type_fixed_id = 254, //default
            bitmap_type_bitmap_bit_0 = 1,
            bitmap_type_bitmap_bit_1 = 2,
            bitmap_type_bitmap_bit_2 = 4,
            bitmap_type_bitmap_bit_3 = 8,
            bitmap_type_bitmap_bit_4 = 16,
            bitmap_type_bitmap_bit_5 = 32,
            bitmap_type_bitmap_bit_6 = 64,
            bitmap_type_bitmap_bit_7 = 128,
        }

        /// <summary>
        /// Positions in api_parameters of the robot_configuration Response_info slot.
        /// Update_robot_configuration writes the first four of them.
        /// </summary>
        private enum RobotConfigurationParameters
        {
            family_type = 0,
            software_configuration_id = 1,
            software_version_release_id = 2,
            mainboard_version = 3,
            Configuration = 4,
        }

        /// <summary>
        /// Created by the first constructor and kept by later ones. Robot_packet_send fills it and
        /// Outgoing_communication_handler empties it.
        /// </summary>
        private static GlobalVariables.OutgoingPacketsQueue outgoing_packets_queue;

        public enum Markers
        {
            MARKER_ID_DS_ZONE_MAIN = 0,
            MARKER_ID_DS_ZONE_A,
            MARKER_ID_DS_ZONE_B,
            MARKER_ID_MISC_1,
            MARKER_ID_MISC_2,
            MARKER_ID_MISC_3,
            MARKER_ID_MISC_4,
            MARKER_ID_MISC_5,
            MARKER_ID_MISC_6,
            MARKER_ID_MISC_7,
            MARKER_ID_MISC_8,
            MARKER_ID_MISC_9,
            MARKER_ID_MISC_10
        };

        /// <summary>
        /// Set from the string id byte of each eeprom_string_get reply. The string text itself is
        /// stored under Requested_string_id, not under this value.
        /// </summary>
        public int Received_string_id = -1;
        public CommunicationType Robot_communication_device;
        /// <summary>
        /// Passed by ref to the device's Instance call in Set_Connection_Type. The receive loop,
        /// however, waits on the device's own Incoming_byte_auto_reset_event property.
        /// </summary>
        public static AutoResetEvent Incoming_byte_auto_reset_event;
        public static AutoResetEvent Find_robot_auto_reset_event;
        public static AutoResetEvent Get_rom_crc_reset_event;
        public static int Bit_test_id = 0;
        public bool Is_smart_test = false;
        /// <summary>
        /// Static, so the connection type given to the most recently constructed instance, or to
        /// the last Set_Connection_Type call, applies to every instance.
        /// </summary>
        static GlobalVariables.ConnectionType Robot_connection_type = GlobalVariables.ConnectionType.No_connection;
        /// <summary>
        /// Holds the same list object as Manager.Response_info, so slots filled by the handlers
        /// here can be read through Manager. Indexes are message ids.
        /// </summary>
        public List<GlobalVariables.ResponseInfoType> Response_info = Manager.Response_info;
        /// <summary>
        /// The random packet ids of the last request that got them. Acknowledge and
        /// eeprom_params_get replies count only when their id bytes equal these.
        /// </summary>
        private byte Packet_id_1, Packet_id_2;
        /// <summary>
        /// Static and created signaled, so a WaitOne made before any Reset returns at once. The
        /// wait methods here reset it first.
        /// </summary>
        private static AutoResetEvent Acknowledge_recived_auto_reset_event;
        public AutoResetEvent ble_connection_type;
        public AutoResetEvent uart_connection_type;
        public AutoResetEvent Eeprom_params_received;
        public static Boolean Acknowledge_recived = false;
        /// <summary>
        /// Requested_eeprom_param_index is the Response_info slot and cache id for the next
        /// eeprom_param_get reply. Requested_eeprom_param_value keeps the last value received.
        /// </summary>
        public static int Requested_eeprom_param_index = 0, Requested_eeprom_param_value = 0;
        GlobalVariables.RobotType found_robot = GlobalVariables.RobotType.None;
        public virtual string[] Language_name { get { return null; } }
        public virtual string[] Lawn_options_table_columns { get { return null; } }
        public virtual string[] Operation_events_log_table_columns { get { return null; } }
        public virtual string[] Battery_run_time_log_table_columns { get { return null; } }
        public virtual string[] Zone_area_name_in_meters { get { return null; } }
        public virtual string[] Zone_area_name_in_feet { get { return null; } }
        /// <summary>
        /// For each debug string, the row numbers merged into the current table row since that row
        /// was started. Add_debug_param_to_excel_saving_dictionary uses it to decide when to start
        /// a new row.
        /// </summary>
        private static Dictionary<string, List<int>> Debug_last_rows_recived;
        public static string Debug_date_time_now;
        public int Requested_string_id = 0;
        string debug_raw_data = string.Empty;
        /// <summary>
        /// Goes into the top four bits of the remote control flags byte and cycles through 0 to 14,
        /// one step per command.
        /// </summary>
        public static byte Remote_control_safety_counter = 0;
        private GlobalVariables.DebugInfoType Debug_info;
        private int fail = 0;

        /// <summary>
        /// Steps run in this order: settings reset, events, then the device choice.
        /// Set_Connection_Type must run before the threads start, because the receive loop reads
        /// Robot_communication_device straight away. The acknowledge, connection-type and eeprom
        /// events start signaled. The incoming byte, find robot and ROM CRC events start
        /// unsignaled, so their first wait blocks.
        /// </summary>
        public RobotAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type, GlobalVariables.DeviceType.Robot)
        {
            Init_Robot_settings();
            Acknowledge_recived_auto_reset_event = new AutoResetEvent(true);
            uart_connection_type = new AutoResetEvent(true);
            ble_connection_type = new AutoResetEvent(true);
            Eeprom_params_received = new AutoResetEvent(true);
            Incoming_byte_auto_reset_event = new AutoResetEvent(false);
            Find_robot_auto_reset_event = new AutoResetEvent(false);
            Get_rom_crc_reset_event = new AutoResetEvent(false);
            Set_Connection_Type(connection_type);

            if (outgoing_packets_queue == null)
                outgoing_packets_queue = new GlobalVariables.OutgoingPacketsQueue();
            Bit_test_id = 0;

            // The thread fields are static, so any pair left by an earlier instance is aborted
            // before the new pair starts. This leaves one receiver and one sender at a time.
            if (incoming_communication_buffer_handler_thread != null)
                incoming_communication_buffer_handler_thread.Abort();
            incoming_communication_buffer_handler_thread =
                new Thread(Incoming_communication_handler) { IsBackground = true, Name = "Robot Api Incomming thread" };
            incoming_communication_buffer_handler_thread.Start();
            if (outgoing_communication_handler_thread != null)
                outgoing_communication_handler_thread.Abort();
            outgoing_communication_handler_thread =
                new Thread(Outgoing_communication_handler) { IsBackground = true, Name = "Robot Api Outgoing thread" };
            outgoing_communication_handler_thread.Start();
        }
        /// <summary>
        /// Clears the per-session state: the packet ids, the requested ids, the eeprom count, the
        /// acknowledge flag, found_robot and the debug row tracking. It also starts a new debug
        /// text file name. The "User Selection" entry is seeded so that this debug table always has
        /// a row-tracking list.
        /// </summary>
        public void Init_Robot_settings()
        {
            debug_raw_data = string.Empty;
            Requested_string_id = 0;
            Packet_id_1 = 0;
            Packet_id_2 = 0;
            GlobalVariables.Received_all_robot_settings = false;
            GlobalVariables.Number_of_eeproms_in_robot = 0;
            Requested_eeprom_param_index = 0;
            Requested_eeprom_param_value = 0;
            Remote_control_safety_counter = 0;
            Acknowledge_recived = false;
            Debug_info = new GlobalVariables.DebugInfoType();
            found_robot = GlobalVariables.RobotType.None;
            // The HH format is a 24-hour clock, so every session gets its own debug text file.
            Debug_date_time_now = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            Debug_last_rows_recived = new Dictionary<string, List<int>>();
            Debug_last_rows_recived.Add("User Selection", new List<int>());
        }
        /// <summary>
        /// Only Serial_port and Http_client pick a device, each through its Instance method with
        /// the shared incoming byte event. Any other connection type leaves
        /// Robot_communication_device as it was, while Robot_connection_type still changes.
        /// </summary>
        public void Set_Connection_Type(GlobalVariables.ConnectionType connection_type)
        {
            Robot_connection_type = connection_type;

            switch (connection_type)
            {
                case GlobalVariables.ConnectionType.Serial_port:
                    Robot_communication_device = ComPort.Instance(ref Incoming_byte_auto_reset_event);
                    break;
                case GlobalVariables.ConnectionType.Http_client:
                    Robot_communication_device = HttpClientDevice.Instance(ref Incoming_byte_auto_reset_event);
                    break;
            }
        }
        /// <summary>
        /// Frame reassembly as a state machine. State 0 skips bytes until START_OF_PACKET. State 1
        /// stores the next byte at index 1. State 2 stores the frame type at index 2 and goes on
        /// only for the listed types, otherwise it drops back to state 0. State 3 collects bytes
        /// until index equals the length byte. For example, if that byte holds 8, bytes 3 to 7 are
        /// stored, and the frame is handed off after the eighth byte. The buffer is reused for
        /// every frame and Analyze runs on this thread, so each frame is fully handled before the
        /// next one overwrites it.
        /// </summary>
        public override void Incoming_communication_handler()
        {
            byte tempbyte = 0;
            int receive_buffer_cyclic_index = 0;
            byte[] incomming_packet = new byte[255];
            byte state = 0;
            byte index = 0;

            while (true)
            {
                if (Robot_communication_device.Incoming_byte_auto_reset_event != null)
                {
                    Robot_communication_device.Incoming_byte_auto_reset_event.WaitOne();
                    // The local cursor follows the device's write index around the ring buffer and
                    // wraps at MAX_INCOMING_BUFFER_SIZE. Every byte received so far is consumed
                    // before the loop waits again.
                    while (Robot_communication_device.Receive_buffer_cyclic_index != receive_buffer_cyclic_index)
                    {
                        tempbyte = Robot_communication_device.Incomming_buffer[receive_buffer_cyclic_index];
                        receive_buffer_cyclic_index = (receive_buffer_cyclic_index + 1) % GlobalVariables.MAX_INCOMING_BUFFER_SIZE;
                        switch (state)
                        {
                            case 0:
                                if (tempbyte == GlobalVariables.START_OF_PACKET)
                                {
                                    incomming_packet[0] = tempbyte;
                                    state = 1;
                                }
                                break;
                            case 1:
                                state = 2;
                                incomming_packet[1] = tempbyte;
                                index = 2;
                                break;
                            case 2:
                                incomming_packet[2] = tempbyte;
                                if (tempbyte == 7 ||
                                    tempbyte == GlobalVariables.ROBOT_DEBUG_MESSAGE_STM8 ||
                                    tempbyte == GlobalVariables.ROBOT_DEBUG_MESSAGE_COSMOS ||
                                    tempbyte == 30 ||
                                    tempbyte == 31 ||
                                    tempbyte == 32)
                                {
                                    index++;
                                    state = 3;
                                }
                                else
                                    state = 0;
                                break;
                            case 3:
                                // index is a byte and the buffer holds 255 entries. Once index
                                // reaches 255 the partial frame is dropped and the search restarts
                                // at state 0.
                                if (index < 255)
                                {
                                    incomming_packet[index] = tempbyte;
                                    index++;
                                    if (index == incomming_packet[GlobalVariables.OFFSET_CONNECTION_PACKET_DATA_LENGTH])
                                    {
                                        state = 0;
                                        index = 0;
                                        Analyze_incoming_communication_packet(incomming_packet);
                                        // The signal is cleared after a frame is handled. Bytes
                                        // already in the ring are still drained by the inner loop,
                                        // because it compares indexes rather than relying on the
                                        // event.
                                        Robot_communication_device.Incoming_byte_auto_reset_event.Reset();
                                    }
                                }
                                else
                                {
                                    Robot_communication_device.Incoming_byte_auto_reset_event.Reset();
                                    state = 0;
                                    index = 0;
                                }
                                break;
                            default:
                                state = 0;
                                index = 0;
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Wakes on the queue's event, then sends queued packets one at a time, in the order
        /// Index_get_by_priority picks, until the queue is empty. An index outside the current
        /// count ends this round, and the loop waits for the next signal. A packet is written only
        /// when it has more than one byte, its length byte does not exceed the array size, and the
        /// port is open. Otherwise the packet has already been dequeued and is not sent.
        /// </summary>
        public override void Outgoing_communication_handler()
        {
            while (true)
            {
                outgoing_packets_queue.m_outgoing_communication_auto_reset_event.WaitOne();
                int packets_number = outgoing_packets_queue.Count;
                while (packets_number > 0)
                {
                    int index = outgoing_packets_queue.Index_get_by_priority();
                    if (index < 0 || index > packets_number - 1)
                    {
                        break; //command accepted, need to wait for semaphore up
                    }

                    // A timed-out item is removed without logging, and a fresh priority index
                    // replaces it before the dequeue below.
                    if (outgoing_packets_queue.Item_is_timeout(index))
                    {
                        outgoing_packets_queue.Dequeue(index); //no log entry for packets that was timeout but dont try to send them
                        index = outgoing_packets_queue.Index_get_by_priority(); //look for packets that wasnt timeout
                    }

                    GlobalVariables.OutgoingPacketsQueue.OutgoingPacketsQueueItem outgoing_packet_queue_item = outgoing_packets_queue.Dequeue(index);
                    byte[] outgoing_packet = null;
                    if (outgoing_packet_queue_item != null)
                    {
                        outgoing_packet = outgoing_packet_queue_item.Values;
                    }

                    if (outgoing_packet != null)
                    {
                        if (outgoing_packet.Count() > 1 && outgoing_packet.Count() >= outgoing_packet[GlobalVariables.OFFSET_CONNECTION_PACKET_DATA_LENGTH])
                        {
                            if (Robot_communication_device.Is_open())
                            {
                                // Writes exactly as many bytes as the length byte says, starting
                                // at offset 0, so extra array bytes after the checksum are not
                                // sent.
                                Robot_communication_device.Write(outgoing_packet, 0, outgoing_packet[GlobalVariables.OFFSET_CONNECTION_PACKET_DATA_LENGTH]);
                            }
                        }
                    }
                    packets_number = outgoing_packets_queue.Count;
                }
            }
        }
        /// <summary>
        /// Only queues the packet with the current port object and the fixed arguments 5 and 1. The
        /// sender thread writes it later, so returning from here does not mean the bytes have left.
        /// </summary>
        public void Robot_packet_send(byte[] outgoing_packet)
        {
            object port = Robot_communication_device.Communication_port;
            outgoing_packets_queue.Enqueue(outgoing_packet, ref port, 5, 1);
        }
        /// <summary>
        /// Waits at most 5 ms and returns false if the mutex was not acquired. Mutex_unlock must
        /// then be called on the same thread, since ReleaseMutex throws for a thread that does not
        /// own the mutex.
        /// </summary>
        public bool Mutex_lock(System.Threading.Mutex mutex)
        {
            return mutex.WaitOne(5);
        }
        public void Mutex_unlock(System.Threading.Mutex mutex)
        {
            mutex.ReleaseMutex();
        }
        /// <summary>
        /// Tries every RobotType value except None. For a serial port, each try sets the port
        /// parameters for that type, opens it, sends a robot_configuration request and waits the
        /// device's configuration wait time. It returns found_robot, which holds the type reported
        /// in the reply, not the loop variable. A try that times out closes the port and moves on.
        /// Over HTTP the same request is repeated once per type with a 200 ms pause. For Ble
        /// nothing is sent. None is returned when no try gets a reply.
        /// </summary>
        public GlobalVariables.RobotType Find_robot(string port)
        {
            Robot_communication_device.Discard_in_buffer();
            Stopwatch stopwatch = new Stopwatch();
            foreach (var robot_type in Enum.GetValues(typeof(GlobalVariables.RobotType)))
            {
                if ((int)robot_type != (int)GlobalVariables.RobotType.None)
                {
                    try
                    {
                        switch (Robot_connection_type)
                        {
                            case GlobalVariables.ConnectionType.Serial_port:
                                Manager.Add_line_to_log_file("Search Robot " + Robot_connection_type, "search for " + robot_type + " on " + port);
                                Boolean is_open = true;
                                Boolean is_updated = Robot_communication_device.Update_port_parameters(port, (GlobalVariables.RobotType)robot_type);
                                is_open = Robot_communication_device.Open(5, false);
                                stopwatch.Restart();
                                // Cleared before sending, so a signal left from an earlier
                                // configuration reply cannot count as this robot's answer.
                                Find_robot_auto_reset_event.Reset();
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("robot_configuration"), 0, 0, null, 0, 0));
                                if (Find_robot_auto_reset_event.WaitOne(Robot_communication_device.Robot_get_configuration_wait_time))
                                {
                                    stopwatch.Stop();
                                    Manager.Add_line_to_log_file("Found Robot", robot_type + " Found in " + stopwatch.ElapsedMilliseconds + " MilSec");
                                    return found_robot;
                                }
                                else
                                {
                                    Robot_communication_device.Close("Find_robot");
                                }
                                break;
                            case GlobalVariables.ConnectionType.Http_client:
                                Find_robot_auto_reset_event.Reset();
                                Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("robot_configuration"), 0, 0, null, 0, 0));
                                if (Find_robot_auto_reset_event.WaitOne(Robot_communication_device.Robot_get_configuration_wait_time))
                                {
                                    return found_robot;
                                }
                                Thread.Sleep(200);
                                break;
                            case GlobalVariables.ConnectionType.Ble:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // When the exception type passes the IsAssignableFrom check against
                        // UnauthorizedAccessException, the port is recorded as locked. In every
                        // case the exception is logged, the port is closed and the next robot type
                        // is tried.
                        if (ex.GetType().IsAssignableFrom(typeof(UnauthorizedAccessException)))
                        {
                            Robot_communication_device.Add_new_locked_comport(port);
                        }
                        Manager.Catch_exception(ex, "Find_robot");
                        Robot_communication_device.Close("Find_robot");
                        continue;
                    }
                }
            }
            return GlobalVariables.RobotType.None;
        }
        /// <summary>
        /// A frame is accepted when it starts with START_OF_PACKET, its length byte is above zero,
        /// and the byte at length minus 1 equals Check_sum over length bytes. For example, a length
        /// of 9 puts the checksum at index 8. Rejected frames only increment fail. Debug frame
        /// types are handled only while robot debug is enabled. Type 32 frames only signal the BLE
        /// event. Type 30 frames signal the UART event and are then dispatched by the message id
        /// name. Frames of types 7 and 31, which the receiver lets through, reach the default case
        /// and are ignored.
        /// </summary>
        public virtual void Analyze_incoming_communication_packet(byte[] incoming_packet)
        {
            try
            {
                if (incoming_packet[0] == GlobalVariables.START_OF_PACKET && incoming_packet[1] > 0 && incoming_packet[incoming_packet[1] - 1] == GlobalFunctions.Check_sum(incoming_packet, incoming_packet[1]))
                {
                    int message_id = incoming_packet[2];
                    int[] packet_id = new int[2] { 0, 0 };
                    // Packet ids are read only from frames longer than 5 bytes. Shorter frames
                    // keep 0 and 0.
                    if (incoming_packet[GlobalVariables.OFFSET_CONNECTION_PACKET_DATA_LENGTH] > 5)
                    {
                        packet_id[0] = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID1];
                        packet_id[1] = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID2];
                    }
                    switch (message_id)
                    {
                        case GlobalVariables.ROBOT_DEBUG_MESSAGE_STM8:
                        case GlobalVariables.ROBOT_DEBUG_MESSAGE_COSMOS:
                            if (Manager.Get_robot_debug_enable())
                            {
                                Analyze_incoming_communication_packet_debug(incoming_packet);
                            }
                            break;
                        case 32:
                            ble_connection_type.Set();
                            break;
                        case 30:
                            // This id indexes Response_info below. A message id without a slot in
                            // that list throws, and the exception is logged by the catch at the
                            // end of this method.
                            int message_return_id = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID];
                            uart_connection_type.Set();
                            switch (Manager.Get_robot_api_message_id(incoming_packet[GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID]))
                            {
                                case "a2d":
                                    Analyze_incoming_a2d_message(incoming_packet);
                                    break;
                                case "telemetry":
                                    Analyze_incoming_telemetry_message(incoming_packet);
                                    break;
                                case "bit":
                                    Analyze_incoming_bit_message(incoming_packet);
                                    break;
                                case "acknowledge":
                                    Analyze_incoming_acknowledge_message(incoming_packet);
                                    break;
                                case "eeprom_param_get_default":
                                case "eeprom_param_get":
                                    Analyze_incoming_eeprom_param_get_message(incoming_packet, message_return_id);
                                    break;
                                case "eeprom_default_params_get":
                                case "eeprom_params_get":
                                case "external_data":
                                case "eeprom_params_get_1":
                                    Analyze_incoming_eeprom_params_get_message(incoming_packet, message_return_id);
                                    break;
                                case "robot_configuration":
                                    // A configuration reply also releases anyone waiting for an
                                    // acknowledge, before the robot data is stored.
                                    Acknowledge_recived_auto_reset_event.Set();
                                    Update_robot_configuration(incoming_packet);
                                    break;
                                case "remote_control":
                                    break;
                                case "eeprom_string_get":
                                    Analyze_incoming_eeprom_string_get_message(incoming_packet); //different in robot types
                                    // The string reply is the acknowledge of its request.
                                    Acknowledge_recived_auto_reset_event.Set();
                                    break;
                                case "miscellaneous":
                                    Analyze_incoming_miscellaneous_message(incoming_packet);
                                    break;
                                case "special_information":
                                    Analyze_incoming_special_information_message(incoming_packet);
                                    break;
                                case "rom_memory_test":
                                    Analyze_incoming_rom_memory_test_message(incoming_packet);
                                    break;
                                case "user_message":
                                    if (Manager.Robot_info.Robot_type != GlobalVariables.RobotType.None)
                                        Analyze_incoming_user_message(incoming_packet);
                                    break;
                                default:
                                    // An unknown message name returns here, so neither
                                    // Api_params_returned nor the packet ids of that slot are
                                    // touched.
                                    return;
                            }
                            // Set for every known API reply, whatever its handler did. This
                            // includes eeprom replies whose packet ids did not match and were
                            // therefore ignored.
                            Manager.Api_params_returned.Set();
                            Response_info[message_return_id].packet_id[0] = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID1];
                            Response_info[message_return_id].packet_id[1] = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID2];
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    fail++;
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Analyze_incoming_communication_packet", "Analyze incoming communication packet ");
            }
        }
        /// <summary>
        /// Byte 6 holds the count, and each value is a two-byte unsigned number starting at byte 7.
        /// For example, a count of 3 fills slots 0 to 2 from bytes 7–8, 9–10 and 11–12.
        /// </summary>
        public virtual void Analyze_incoming_a2d_message(byte[] incoming_packet)
        {
            int values_number = incoming_packet[6];
            for (int i = 0; i < values_number; i++)
            {
                Response_info[Manager.Get_robot_api_message_id("a2d")].api_parameters[i].parameter =
                    GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 7 + i * 2);
            }
        }
        /// <summary>
        /// Handles the reply only when its packet ids equal the last random ids, so a late reply to
        /// an older request is skipped. Slot 0 gets the value count, (length − 7) / 4. Slots 1 and
        /// up get four-byte signed values starting at byte 6. For example, a length of 15 gives a
        /// count of 2: i runs 6 and 10, and i = 14 would pass length − 5 = 10, so the checksum byte
        /// is not read.
        /// </summary>
        public virtual void Analyze_incoming_eeprom_params_get_message(byte[] incoming_packet, int message_id)
        {
            if (incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID1] == Packet_id_1 && incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID2] == Packet_id_2)
            {
                int parameter_index = 1;

                Response_info[message_id].api_parameters[0].parameter = (incoming_packet[1] - 7) / 4;
                for (int i = 6; i <= incoming_packet[1] - 5; i += 4)
                {
                    long parameter_value = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, i);
                    Response_info[message_id].api_parameters[parameter_index].parameter = parameter_value;
                    parameter_index++;
                }
                Eeprom_params_received.Set();
            }
        }
        public virtual void Analyze_incoming_bit_message(byte[] incoming_packet){}
        public virtual void Analyze_incoming_telemetry_message(byte[] incoming_packet){}
        /// <summary>
        /// Both reply ids are always stored in slots 0 and 1. The acknowledge event is set only
        /// when they equal the ids of the last request that was given random ids. Requests sent
        /// with fixed ids, such as miscellaneous or remote control, are still compared against
        /// those older ids.
        /// </summary>
        public virtual void Analyze_incoming_acknowledge_message(byte[] incoming_packet)
        {
            Response_info[Manager.Get_robot_api_message_id("acknowledge")].api_parameters[0].parameter = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID1]; //packet_id1
            Response_info[Manager.Get_robot_api_message_id("acknowledge")].api_parameters[1].parameter = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID2]; //packet_id2
            if (incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID1] == Packet_id_1 && incoming_packet[GlobalVariables.OFFSET_ROBOT_API_PACKET_ID2] == Packet_id_2)
            {
                Acknowledge_recived_auto_reset_event.Set();
            }
        }
        public virtual void Analyze_incoming_eeprom_param_get_message(byte[] incoming_packet, int message_id)
        {
            // The value is stored under the index given by the last Robot_get_eeprom_param or
            // Robot_get_debug_misc_bitmap call. A reply to an older request therefore lands in the
            // newest slot.
            Response_info[message_id].api_parameters[Requested_eeprom_param_index].parameter = GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, GlobalVariables.ROBOT_EEPROM_PARAM_OFFSET);
            // The same four bytes as above, narrowed to int for the shared value and the cache.
            Requested_eeprom_param_value = (int)GlobalFunctions.Convert_byte_array_to_slong_value(incoming_packet, GlobalVariables.ROBOT_EEPROM_PARAM_OFFSET);
            // The value is also cached by id for the logs and Manager.
            GlobalVariables.APIEepromParameterType cached_param = GlobalVariables.Eeprom_param_values.Find(param => param.parameter_id == Requested_eeprom_param_index);
            // A new id adds one cache entry, and a repeated id updates that entry, so this method
            // never adds two entries for the same id.
            if (cached_param == null)
                GlobalVariables.Eeprom_param_values.Add(cached_param = new GlobalVariables.APIEepromParameterType() { parameter_id = Requested_eeprom_param_index });
            cached_param.parameter_value = Requested_eeprom_param_value;
            Eeprom_params_received.Set();
        }
        /// <summary>
        /// The text is written into the slot of the last requested string id, not the id carried in
        /// the reply. There are length − 7 characters, read from the message id offset + 3. For
        /// example, a length of 12 gives 5 characters. Each byte becomes the char with the same
        /// code. If an exception is raised, it is logged and the string is left as far as it got.
        /// </summary>
        public virtual void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            Received_string_id = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID + 2];
            try
            {
                Response_info[Manager.Get_robot_api_message_id("eeprom_string_get")].api_parameters[Requested_string_id].parameter_string = string.Empty;
                int string_length = incoming_packet[1] - 7; //remove header and check sum
                for (int i = 0; i < string_length; i++)
                {
                    Response_info[Manager.Get_robot_api_message_id("eeprom_string_get")].api_parameters[Requested_string_id].parameter_string +=
                    Convert.ToChar(incoming_packet[GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID + 3 + i]).ToString();
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Analyze_incoming_eeprom_string_get_message");
            }
        }
        public virtual void Analyze_incoming_miscellaneous_message(byte[] incoming_packet) { }
        /// <summary>
        /// Slot 0 holds the special message type, slot 1 the marker count (length − 8) / 2, and
        /// slots 2 and up the signed 16-bit marker values from the message id offset + 4. For
        /// example, a length of 14 gives 3 markers, read from offsets +4, +6 and +8.
        /// </summary>
        public virtual void Analyze_incoming_special_information_message(byte[] incoming_packet)
        {
            int marker_number = (incoming_packet[GlobalVariables.OFFSET_CONNECTION_PACKET_DATA_LENGTH] - 8) / 2;
            Response_info[Manager.Get_robot_api_message_id("special_information")].api_parameters[0].parameter = incoming_packet[GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID + 3]; //Special message type
            Response_info[Manager.Get_robot_api_message_id("special_information")].api_parameters[1].parameter = marker_number;
            for (int i = 0; i < marker_number; i++)
            {
                Response_info[Manager.Get_robot_api_message_id("special_information")].api_parameters[2 + i].parameter = 
                    GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID + 4 + i * 2));
            }
        }
        /// <summary>
        /// A CRC of zero is ignored and wakes nobody. Otherwise the value is stored in slot 0
        /// first, and after a 50 ms pause Get_rom_crc_reset_event is set.
        /// </summary>
        public virtual void Analyze_incoming_rom_memory_test_message(byte[] incoming_packet)
        {
            if (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID + 3) != 0)
            {
                Response_info[Manager.Get_robot_api_message_id("rom_memory_test")].api_parameters[0].parameter =
                        GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.OFFSET_ROBOT_API_MESSAGE_ID + 3);
                Thread.Sleep(50);
                Get_rom_crc_reset_event.Set();
            }
        }
        /// <summary>
        /// Byte 4 is a bit mask that the loop tests with 1, 2 and 4. Bit 0 sends the welcome
        /// message whose id is at USER_MESSAGE_OFFSET, except on RS_robot. Bit 1 sends the system
        /// failure message with the id at offset + 4 and stops the running test. Bit 2 sends the
        /// stop reason with the id at offset + 2, but only when the failure id is zero. For
        /// example, a mask of 5 checks the welcome message and the stop reason. Nothing runs for a
        /// zero mask, an unknown robot type or RK_robot. Ids with no entry in Robot_user_messages
        /// are skipped.
        /// </summary>
        public virtual void Analyze_incoming_user_message(byte[] incoming_packet)
        {
            GlobalVariables.RobotUserMessageType robot_user_message;
            string message = string.Empty;
            long message_type = 1;
            int message_types_possibilies = 3;

            if (incoming_packet[4] != 0 && 
                Manager.Robot_info.Robot_type != GlobalVariables.RobotType.None &&
                Manager.Robot_info.Robot_type != GlobalVariables.RobotType.RK_robot)
            {
                for (int i = 0; i < message_types_possibilies; i++)
                {
                    if (i == 0 && ((incoming_packet[4] & message_type) != 0))
                    {
                        if (Manager.Robot_info.Robot_type != GlobalVariables.RobotType.RS_robot)
                        {
                            robot_user_message = GlobalVariables.Robot_user_messages.Find(message1 => message1.Message_type == GlobalVariables.RobotMessageType.Welcome_message && message1.Robot_type == Manager.Robot_info.Robot_type && message1.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.USER_MESSAGE_OFFSET));
                            if (robot_user_message != null)
                            {
                                message = robot_user_message.Message;
                                Manager.Send_robot_message_Notification(message, GlobalVariables.RobotMessageType.User_message);
                            }
                        }
                    }
                    else if (i == 1 && ((incoming_packet[4] & message_type) != 0))
                    {
                        robot_user_message = GlobalVariables.Robot_user_messages.Find(message1 => message1.Message_type == GlobalVariables.RobotMessageType.System_failure && message1.Robot_type == Manager.Robot_info.Robot_type && message1.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.USER_MESSAGE_OFFSET + 4));
                        if (robot_user_message != null)
                        {
                            message = robot_user_message.Message;
                            Manager.Send_robot_message_Notification(message, GlobalVariables.RobotMessageType.System_failure);
                            Manager.Stop_test_by_system_failure(message);

                        }
                    }
                    else if (i == 2 && ((incoming_packet[4] & message_type) != 0) && GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.USER_MESSAGE_OFFSET + 4) == 0)
                    {
                        robot_user_message = GlobalVariables.Robot_user_messages.Find(message1 => message1.Message_type == GlobalVariables.RobotMessageType.Stop_reason && message1.Robot_type == Manager.Robot_info.Robot_type && message1.Message_id == GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, GlobalVariables.USER_MESSAGE_OFFSET + 2));

                        if (robot_user_message != null)
                        {
                            message = robot_user_message.Message;
                            Manager.Send_robot_message_Notification(message, GlobalVariables.RobotMessageType.Stop_reason);
                        }
                    }
                    message_type <<= 1;
                }
            }
        }
        /// <summary>
        /// Does nothing unless the robot is connected. STM8 frames carry text: length − 4 bytes
        /// from index 3, which leaves out the checksum. The text is appended to the debug file and
        /// published with the raw flag true. For COSMOS frames, byte 3 selects the element width: 0
        /// for signed bytes, 1 for signed 16-bit values, 2 for signed 32-bit values. The elements
        /// are joined with spaces, then written to the file, parsed against Debug_info_Table and
        /// published.
        /// </summary>
        public void Analyze_incoming_communication_packet_debug(byte[] incoming_packet)
        {
            List<string> debug_params = new List<string>();
            UTF8Encoding encoder = new UTF8Encoding();
            Debug_info = new GlobalVariables.DebugInfoType();

            if (Manager.Robot_info.Is_connected)
            {
                switch (incoming_packet[2])
                {
                    case GlobalVariables.ROBOT_DEBUG_MESSAGE_STM8:
                        debug_raw_data += Environment.NewLine;
                        debug_raw_data = encoder.GetString(incoming_packet, 3, incoming_packet[1] - 3 - 1);
                        Add_debug_param_to_text_saving_file(debug_raw_data);
                        Manager.Publish(new Events.DebugEvent(debug_raw_data, null, DateTime.Now, true));
                        break;
                    case GlobalVariables.ROBOT_DEBUG_MESSAGE_COSMOS:
                        switch (incoming_packet[3])
                        {
                            case 0:
                                debug_raw_data = string.Empty;
                                // The loop runs i from 1 to length − 5, which reads bytes 4 to
                                // length − 2. For example, a length of 10 reads bytes 4 to 8 and
                                // leaves the checksum at 9 alone.
                                for (int i = 1; i <= incoming_packet[1] - 3 - 2; i++)
                                {
                                    debug_raw_data += GlobalFunctions.Convert_ubyte_to_sbyte(incoming_packet[3 + i]) + " ";
                                }
                                break;
                            case 1:
                                debug_raw_data = string.Empty;
                                for (int i = 1; i <= incoming_packet[1] - 3 - 2; i += 2)
                                {
                                    byte[] byte_param = new byte[2] { incoming_packet[3 + i], incoming_packet[3 + i + 1] };
                                    debug_raw_data +=
                                        GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(byte_param, 0)) + " ";
                                }
                                break;
                            case 2:
                                debug_raw_data = string.Empty;
                                for (int i = 1; i <= incoming_packet[1] - 3 - 2;  i += 4)
                                {
                                    byte[] byte_param = new byte[4] { incoming_packet[3 + i], incoming_packet[3 + i + 1], incoming_packet[3 + i + 2], incoming_packet[3 + i + 3] };
                                    debug_raw_data +=
                                        GlobalFunctions.Convert_ulong_to_slong(GlobalFunctions.Convert_byte_array_to_ulong_value(byte_param, 0))+" ";
                                }
                                break;
                        }
                        try
                        {
                            if(debug_raw_data.EndsWith(" "))
                                debug_raw_data = debug_raw_data.Remove(debug_raw_data.Count() - 1);
                            Add_debug_param_to_text_saving_file(debug_raw_data);
                            // After the split, field 0 is the row prefix, field 1 the debug type
                            // number and field 2 the row number.
                            debug_params = debug_raw_data.Split(' ').ToList();
                            if (debug_raw_data != "" && debug_params.Count() > 1)
                            {
                                int.TryParse(debug_params[1], out int debug_type_number);
                                int.TryParse(debug_params[2], out int debug_row);
                                string debug_prefix = debug_params[0];


                                // Prefix "100" rows are matched by robot type, debug id, prefix
                                // and row number, and their values start at field 3. Any other
                                // prefix is matched by robot type and prefix alone, and its values
                                // start at field 2, where the row number would be. A row with
                                // fewer fields than the matched entry throws, and the catch logs
                                // it, so no event is published for that frame.
                                if (debug_prefix == "100") //telemetry debug
                                {
                                    Debug_info = GlobalVariables.Debug_info_Table.Find(recived_debug => recived_debug.Robot_type == Manager.Robot_info.Robot_type && recived_debug.Debug_id == debug_type_number && recived_debug.Row_prefix == debug_prefix && recived_debug.Debug_row_number == debug_row);
                                    if (Debug_info != null)
                                    {
                                        Debug_info.Time_stamp = DateTime.Now;
                                        for (int i = 0; i < Debug_info.Debug_data.Count; i++)
                                        {
                                            Debug_info.Debug_data[i].Value = debug_params[i + 3];
                                        }
                                        Add_debug_param_to_excel_saving_dictionary(Debug_info);
                                    }
                                }
                                else
                                {
                                    Debug_info = GlobalVariables.Debug_info_Table.Find(recived_debug => recived_debug.Robot_type == Manager.Robot_info.Robot_type && recived_debug.Row_prefix == debug_prefix);
                                    if (Debug_info != null)
                                    {
                                        Debug_info.Time_stamp = DateTime.Now;
                                        for (int i = 0; i < Debug_info.Debug_data.Count; i++)
                                        {
                                            Debug_info.Debug_data[i].Value = debug_params[i + 2];
                                        }
                                        Add_debug_param_to_excel_saving_dictionary(Debug_info);
                                    }
                                }
                            }
                            // Published even when no table entry matched, in which case Debug_info
                            // is null and only the raw text is carried.
                            Manager.Publish(new Events.DebugEvent(debug_raw_data, Debug_info, DateTime.Now, false));
                        }
                        catch (Exception ex)
                        {
                            Manager.Catch_exception(ex, "Analyze_incoming_communication_packet_debug");
                        }
                        break;
                    default: break;
                }
            }
        }
        /// <summary>
        /// Every debug line of the session goes to the Temp folder file named by the session
        /// timestamp. A newline is added when the line does not end with one.
        /// </summary>
        private void Add_debug_param_to_text_saving_file(string row_data)
        {
            if (!row_data.EndsWith(Environment.NewLine))
                row_data += Environment.NewLine;
            File.AppendAllText(Manager.Application_local_folder_path + "Temp\\" + Debug_date_time_now + ".txt", row_data);
        }
        /// <summary>
        /// Keeps one DataTable per debug string in Manager.Debug_params_to_save, with a "Time
        /// Stamp" column plus one column per parameter. Debug rows with different row numbers are
        /// merged into the same table row until a number repeats, and then a new row starts. For
        /// example, rows 1, 2 and 3 fill one table row, and the next row 1 opens a second one.
        /// Parameters marked Show_param are also copied into the last row of the "User Selection"
        /// table, which gains one row per call. Exceptions are swallowed.
        /// </summary>
        private void Add_debug_param_to_excel_saving_dictionary(GlobalVariables.DebugInfoType debug_info_type)
        {
            try
            {
                System.Data.DataTable debug_data_table = new System.Data.DataTable();
                System.Data.DataRow debug_data_row;
                System.Data.DataColumn debug_data_column = new System.Data.DataColumn();

                if (debug_info_type == null)
                {
                    return;
                }

                if (Manager.Debug_params_to_save == null || !Manager.Debug_params_to_save.ContainsKey(debug_info_type.Debug_string))
                {
                    // The row list is created only the first time a debug string is seen, so a
                    // table that is created again keeps its old list.
                    if (!Debug_last_rows_recived.ContainsKey(debug_info_type.Debug_string))
                    {
                        Debug_last_rows_recived.Add(debug_info_type.Debug_string, new List<int>() { debug_info_type.Debug_row_number });
                    }
                    debug_data_table = new System.Data.DataTable();
                    debug_data_table.Columns.Add("Time Stamp");
                    debug_data_row = debug_data_table.NewRow();
                    debug_data_row["Time Stamp"] = debug_info_type.Time_stamp;

                    foreach (var debug_param in debug_info_type.Debug_data)
                    {
                        if (!debug_data_table.Columns.Contains(debug_param.Name))
                            debug_data_table.Columns.Add(debug_param.Name);
                        debug_data_row[debug_param.Name] = debug_param.Value;
                    }
                    debug_data_table.Rows.Add(debug_data_row);
                    Manager.Debug_params_to_save.Add(debug_info_type.Debug_string, debug_data_table);
                }
                else
                {
                    debug_data_table = Manager.Debug_params_to_save[debug_info_type.Debug_string];
                    bool is_used = false;

                    // A repeated row number means the current table row is complete. The tracking
                    // list restarts with just this number, and a new row is created, which is
                    // added to the table at the end.
                    if (Debug_last_rows_recived[debug_info_type.Debug_string].Contains(debug_info_type.Debug_row_number))
                    {
                        Debug_last_rows_recived[debug_info_type.Debug_string] = new List<int>() { debug_info_type.Debug_row_number  };
                        debug_data_row = debug_data_table.NewRow();
                        debug_data_row["Time Stamp"] = debug_info_type.Time_stamp;
                    }
                    else
                    {
                        Debug_last_rows_recived[debug_info_type.Debug_string].Add(debug_info_type.Debug_row_number);
                        debug_data_row = debug_data_table.Rows[debug_data_table.Rows.Count - 1];
                    }
                    foreach (var debug_param in debug_info_type.Debug_data)
                    {
                        if (debug_param.Show_param)
                        {
                            if (!is_used)  //in order to prevent a row to be empty
                            {
                                Manager.Debug_params_to_save["User Selection"].Rows.Add(); 
                                is_used = true;
                            }
                            if (!Manager.Debug_params_to_save["User Selection"].Columns.Contains(debug_param.Name))
                                Manager.Debug_params_to_save["User Selection"].Columns.Add(debug_param.Name);
                            Manager.Debug_params_to_save["User Selection"].Rows[Manager.Debug_params_to_save["User Selection"].Rows.Count - 1]["Time Stamp"] = debug_info_type.Time_stamp;
                            Manager.Debug_params_to_save["User Selection"].Rows[Manager.Debug_params_to_save["User Selection"].Rows.Count - 1][debug_param.Name] = debug_param.Value;
                        }

                        if (!debug_data_table.Columns.Contains(debug_param.Name))
                            debug_data_table.Columns.Add(debug_param.Name);
                        debug_data_row[debug_param.Name] = debug_param.Value;
                    }
                    // Only a newly created row is still detached. A reused last row already
                    // belongs to the table.
                    if (debug_data_row.RowState == System.Data.DataRowState.Detached)
                        debug_data_table.Rows.Add(debug_data_row);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Picks the feet or meter names from the user setting. An area below 0, or at or past the
        /// end of the array, falls back to entry 0. For example, area 7 with five names returns the
        /// first name. The base properties return null, so a subclass must override them before
        /// calling this.
        /// </summary>
        public string Convert_area_robot_to_pc(long area)
        {
            string[] zone_area;
            if (Properties.Settings.Default.distance_format_feet)
            {
                zone_area = Zone_area_name_in_feet;
            }
            else
            {
                zone_area = Zone_area_name_in_meters;
            }

            if (area >= 0 && area < zone_area.Length)
                return zone_area[area];
            else
                return zone_area[0];
        }
        public virtual System.Data.DataTable Get_lawn_options_table() { return null; }
        public virtual System.Data.DataTable Get_operation_events_log_table() { return null; }
        public virtual System.Data.DataTable Get_battery_run_time_log_table() { return null; }
        public virtual GlobalVariables.LawnOptionsInfo Get_lawn_options_info() { return null; }
        public virtual GlobalVariables.LawnOptionsAlternativeInfo Get_lawn_options_alternative_info() { return null; }
        public virtual bool Send_lawn_options_info(GlobalVariables.LawnOptionsInfo lawn_options_info) { return false; }
        public virtual bool Send_lawn_options_info(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info) { return false; }
        /// <summary>
        /// Accepts the reply only when byte 4 is nonzero and a defined RobotType, and the two-byte
        /// release id at bytes 6–7 is nonzero. Byte 5 is the configuration id and byte 8 the
        /// mainboard version. Other replies change nothing and signal nothing, so Find_robot and
        /// Robot_get_configuration keep waiting until they time out.
        /// </summary>
        public virtual void Update_robot_configuration(byte[] incoming_packet)
        {
            if (incoming_packet[4] != 0 && Enum.IsDefined(typeof(GlobalVariables.RobotType), (int)incoming_packet[4]) && GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet,6) != 0)
            {
                Manager.Robot_info.Software_configuration_id = incoming_packet[5];
                Manager.Robot_info.Software_release_id = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);
                Manager.Robot_info.Mainboard_version = incoming_packet[8];

                Manager.Add_line_to_log_file("Robot Connection", ((GlobalVariables.RobotType)(incoming_packet[4])).ToString());
                Manager.Add_data_to_log("Robot Connection", ((GlobalVariables.RobotType)(incoming_packet[4])).ToString(), "Update_robot_configuration");

                // The family byte sets Manager.Robot_info.Robot_type, which the family slot stores.
                Manager.Robot_info.Robot_type = (GlobalVariables.RobotType)incoming_packet[4];
                Response_info[Manager.Get_robot_api_message_id("robot_configuration")].api_parameters[(int)RobotConfigurationParameters.family_type].parameter = (int)Manager.Robot_info.Robot_type;
                Response_info[Manager.Get_robot_api_message_id("robot_configuration")].api_parameters[(int)RobotConfigurationParameters.software_configuration_id].parameter = Manager.Robot_info.Software_configuration_id;
                Response_info[Manager.Get_robot_api_message_id("robot_configuration")].api_parameters[(int)RobotConfigurationParameters.software_version_release_id].parameter = Manager.Robot_info.Software_release_id;
                Response_info[Manager.Get_robot_api_message_id("robot_configuration")].api_parameters[(int)RobotConfigurationParameters.mainboard_version].parameter = Manager.Robot_info.Mainboard_version;

                // found_robot is set before the event, so a waiter that wakes up reads the new
                // type.
                found_robot = (GlobalVariables.RobotType)(incoming_packet[4]);
                Find_robot_auto_reset_event.Set();
            }
        }
        /// <summary>
        /// Builds a frame: start, length, 30, message id, packet id 1, packet id 2, a payload that
        /// depends on the message, then the checksum. Packet ids 0/0 are replaced by random ones
        /// that are also saved as the expected reply ids, except for the miscellaneous and
        /// robot_configuration messages.
        /// </summary>
        public virtual byte[] Robot_prepare_packet_to_send(int message_id, byte packet_id1 = 0, byte packet_id2 = 0, List<byte> parameters = null, int parameter_id = 0, byte bitmap = 0)
        {
            List<byte> outgoing_packets = new List<byte>();
            if (packet_id1 == 0 && packet_id2 == 0 && message_id != Manager.Get_robot_api_message_id("miscellaneous") && message_id != Manager.Get_robot_api_message_id("robot_configuration"))
            {
                // The new ids are saved before the header is built, so the reply handlers can
                // compare against them as soon as the frame is queued.
                var rnd = new System.Random();
                byte[] packet_id = new byte[2];
                rnd.NextBytes(packet_id);
                Packet_id_1 = packet_id[0];
                Packet_id_2 = packet_id[1];
                packet_id1 = Packet_id_1;
                packet_id2 = Packet_id_2;
            }

            outgoing_packets.Add(GlobalVariables.START_OF_PACKET);
            // A placeholder for the length, filled in once the payload size is known.
            outgoing_packets.Add(0);
            outgoing_packets.Add(30);
            outgoing_packets.Add((byte)message_id);
            outgoing_packets.Add(packet_id1);
            outgoing_packets.Add(packet_id2);
            // Payload by message name. Header-only messages add nothing. a2d adds one byte of 255,
            // and special_information adds one byte of parameter_id. The eeprom get messages add a
            // two-byte id and the bitmap, and the set messages add the same plus their data.
            // miscellaneous and external_data add a two-byte id and their data. Other listed
            // messages append the caller's bytes. Names not listed, such as dummy or user_message,
            // send only the header.
            switch (Manager.Get_robot_api_message_id(message_id))
            {
                case "telemetry":
                case "robot_configuration":
                case "reset":
                case "final_test_enable":
                case "rom_memory_test":
                    break;
                case "a2d":
                    outgoing_packets.Add(byte.MaxValue);
                    break;
                case "special_information":
                    outgoing_packets.Add((byte)parameter_id);
                    break;
                case "bit":
                case "factory_default":
                    outgoing_packets.AddRange(parameters);
                    break;
                case "eeprom_string_get":
                case "eeprom_param_get":
                    byte[] parameea_id = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packets.Add(parameea_id[0]);
                    outgoing_packets.Add(parameea_id[1]);
                    outgoing_packets.Add(bitmap);
                    break;
                case "eeprom_default_params_get":
                case "eeprom_params_get":
                case "fake_button_press":
                case "drive_motor":
                case "mow_motor":
                case "remote_control":
                case "automatic_operation":
                    if (parameters != null)
                    {
                        foreach (var outgoing_packet in parameters)
                        {
                            outgoing_packets.Add(outgoing_packet);
                        }
                    }
                    break;
                case "eeprom_param_set":
                case "eeprom_string_set":
                    byte[] param_id = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packets.Add(param_id[0]);
                    outgoing_packets.Add(param_id[1]);
                    outgoing_packets.Add(bitmap);
                    if (parameters != null)
                    {
                        foreach (var outgoing_packet in parameters)
                        {
                            outgoing_packets.Add(outgoing_packet);
                        }
                    }
                    break;
                case "miscellaneous":
                case "external_data":
                    byte[] misc_parameea_id = GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id);
                    outgoing_packets.Add(misc_parameea_id[0]);
                    outgoing_packets.Add(misc_parameea_id[1]);
                    if (parameters != null)
                    {
                        foreach (var outgoing_packet in parameters)
                        {
                            outgoing_packets.Add(outgoing_packet);
                        }
                    }
                    break;
            }
            // The length counts the checksum that is about to be added. For example, a header-only
            // frame has 6 bytes, so its length is 7 and the checksum lands at index 6. An
            // eeprom_param_get frame has 9 bytes, so its length is 10.
            outgoing_packets[1] = (byte)(outgoing_packets.Count + 1);
            outgoing_packets.Add(GlobalFunctions.Check_sum(outgoing_packets.ToArray(), outgoing_packets[1]));
            return outgoing_packets.ToArray();
        }
        
        /// <summary>
        /// Sends with ids 0/0, since the prepare method gives no random ids to robot_configuration.
        /// With wait_for_ack, it returns the reported type, or None after max_waiting_time. Without
        /// it, it returns found_robot as set by an earlier reply, which is None after
        /// Init_Robot_settings.
        /// </summary>
        public virtual GlobalVariables.RobotType Robot_get_configuration(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Find_robot_auto_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("robot_configuration")));
            if (wait_for_ack)
            {
                if (Find_robot_auto_reset_event.WaitOne(max_waiting_time))
                {
                    return found_robot;
                }
                else
                    return GlobalVariables.RobotType.None;
            }
            else
            {
                return found_robot;
            }
        }
        /// <summary>
        /// The payload is the single factory default type byte. With wait_for_ack, the result comes
        /// from Wait_for_acknowledge; otherwise it is true as soon as the request is queued.
        /// </summary>
        public virtual bool Factory_default_performe(GlobalVariables.FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("factory_default"), 0, 0, new List<byte>() { (byte)factory_default_type }, 0, 0));

            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        /// <summary>
        /// A miscellaneous message with a one-byte payload of 60. Robot_reset_sleep_counter below
        /// sends the same message with no payload.
        /// </summary>
        public virtual void Robot_connector_keep_alive(int parameter_id = 0)
        { 
                List<byte> parameters = new List<byte>();
                parameters.Add(60);
                Robot_send_miscellaneous(parameter_id, parameters);
        }
        public virtual void Robot_reset_sleep_counter(int parameter_id = 0)
        {
                List<byte> parameters = new List<byte>();
                Robot_send_miscellaneous(parameter_id, parameters);
        }
        public virtual void Robot_get_user_messages()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("user_message")));
        }
        public virtual int Get_bit_test_id(string test_name)
        {
            return 0;
        }
        public virtual void Robot_get_telemetry()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("telemetry")));
        }
        public virtual bool Reset(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("reset")));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        /// <summary>
        /// A header-only frame, since "dummy" has no payload case, followed by an unconditional
        /// acknowledge wait.
        /// </summary>
        public virtual bool Dummy(int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("dummy")));
            return Wait_for_acknowledge(max_waiting_time);
        }
        public virtual void Robot_get_special_information(int type) { }
        public virtual bool Robot_get_rom_crc(bool wait_for_ack = false, Int32 max_waiting_time = 500) { return false; }
        public virtual bool Robot_get_eeprom_string(int string_id, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            // Requested_string_id is set before queuing, so the reply is stored under this id. The
            // second packet id byte is the second byte of the converted string id.
            byte[] string_id_byte = GlobalFunctions.Convert_short_value_to_byte_array((short)string_id);
            Requested_string_id = string_id;
            // The fixed first packet id 70 skips the random id, so this reply is not checked
            // against Packet_id_1/2: the reply itself signals the acknowledge.
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_string_get"), 70, string_id_byte[1],null, string_id, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        public virtual void Robot_get_analog_data()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("a2d")));
        }
        /// <summary>
        /// The index is set before queuing, so the eeprom_param_get reply handler stores the value
        /// under this id and signals Eeprom_params_received.
        /// </summary>
        public virtual void Robot_get_eeprom_param(int param_id)
        {
            Requested_eeprom_param_index = param_id;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_param_get"), 0, 0, null, param_id, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id));
        }
        /// <summary>
        /// The payload is the first and last parameter ids, two bytes each. The caller passes the
        /// message id, so the same routine serves every range-read variant. Random ids are used,
        /// and the range reply is accepted only if it carries them. A wait here is on the
        /// acknowledge event.
        /// </summary>
        public virtual bool Robot_get_eeprom_params(int api_msg_id, short param_id_first, short param_id_last, bool get_defaults = false, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            List<byte> parameters = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            parameters.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last).ToList());
            Robot_packet_send(Robot_prepare_packet_to_send(api_msg_id, 0, 0, parameters, 0, 0));

            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        /// <summary>
        /// Same range payload as Robot_get_eeprom_params, but sent as eeprom_default_params_get and
        /// without waiting.
        /// </summary>
        public virtual void Robot_get_eeprom_params_default(short param_id_first, short param_id_last)
        {
            List<byte> parameters = GlobalFunctions.Convert_short_value_to_byte_array(param_id_first).ToList();
            parameters.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(param_id_last).ToList());
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_default_params_get"), 0, 0, parameters, 0, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id));

        }
        /// <summary>
        /// parameter_id goes in as two bytes ahead of the payload. Packet ids stay 0/0, because the
        /// prepare method gives no random ids to miscellaneous.
        /// </summary>
        public virtual bool Robot_send_miscellaneous(int parameter_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("miscellaneous"), 0, 0, parameters, parameter_id));

            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        public virtual void Robot_start_bit(byte bit_test_type, string test_name, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3) { }
        public virtual void Robot_start_bit(byte bit_test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = 1000, int max_retry = 3) { }
        /// <summary>
        /// The value is converted by Convert_long_value_to_byte_array and follows the two-byte id
        /// and the fixed-id bitmap.
        /// </summary>
        public virtual bool Robot_set_eeprom_param(int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            List<byte> parameters = GlobalFunctions.Convert_long_value_to_byte_array(param_value).ToList();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_param_set"), 0, 0, parameters, param_id, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id));
            if (wait_for_ack)
                return Wait_for_acknowledge(max_waiting_time);
            else
                return true;
        }
        /// <summary>
        /// The payload is a length byte followed by the ASCII bytes; Encoding.ASCII turns non-ASCII
        /// characters into '?'. It always waits up to 500 ms for the acknowledge and returns
        /// whether it came. An eeprom_string_get reply also sets that event.
        /// </summary>
        public virtual bool Robot_set_eeprom_string(int param_id, string param_value)
        {
            List<byte> outgoing_packets = new List<byte>();

            List<byte> parameters = Encoding.ASCII.GetBytes(param_value.ToCharArray()).ToList();

            outgoing_packets.Add((byte)parameters.Count);
            foreach (byte parameter in parameters)
            {
                outgoing_packets.Add(parameter);
            }

            // Reset before queuing, so an acknowledge that comes back very fast is not missed.
            Acknowledge_recived_auto_reset_event.Reset();
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_string_set"), 0, 0, outgoing_packets, param_id, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id));

            if (Acknowledge_recived_auto_reset_event.WaitOne(500))
            {
                return true;
            }
            else
                return false;
        }
        public virtual void Robot_get_debug_misc_bitmap(int parameter_id = 0)
        {
            // The reply is stored under this index, as for Robot_get_eeprom_param.
            Requested_eeprom_param_index = parameter_id;
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("eeprom_param_get"), 0, 0, null, parameter_id, (byte)RobotAPI.EepromParameterBitmap.bitmap_type_fixed_id));
        }
        /// <summary>
        /// Writes through Robot_set_eeprom_param without waiting, so this returns as soon as the
        /// frame is queued.
        /// </summary>
        public virtual void Robot_set_debug_misc_bitmap(uint param_value, int parameter_id = 0)
        {
            Robot_set_eeprom_param(parameter_id, param_value, false);
        }
        /// <summary>
        /// The payload is the button index followed by the fixed-id bitmap value.
        /// </summary>
        public virtual void Robot_fake_button_press(byte button_index)
        {
            List<byte> parameters = new List<byte>() { button_index, (byte)EepromParameterBitmap.bitmap_type_fixed_id };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("fake_button_press"), 0, 0, parameters));
        }
        public virtual void Final_test_enable()
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("final_test_enable")));
        }
        /// <summary>
        /// Zeroes the two acknowledge id slots, so that ids from an earlier acknowledge are not
        /// read as a new one.
        /// </summary>
        public virtual void Robot_response_init()
        {
            Response_info[Manager.Get_robot_api_message_id("acknowledge")].api_parameters[0].parameter = 0;
            Response_info[Manager.Get_robot_api_message_id("acknowledge")].api_parameters[1].parameter = 0;
        }
        public virtual void Mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction) { }
        public virtual void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm) { }
        /// <summary>
        /// Diagonal key pairs are tested before single keys. For example, up with right gives 22,
        /// and up alone gives 0. With no key pressed the heading stays 255 and the speed drops to
        /// 0. The flags byte and the heading are sent in the two packet id positions. The flags
        /// always include the source bit 2, so the pair is never 0/0 and no random ids replace
        /// them. The payload is speed, 0, 0.
        /// </summary>
        public virtual void Remote_control_enable(Boolean mow_enable, Boolean down_enable, Boolean up_enable, Boolean right_enable, Boolean left_enable)
        {
            int param_1 = 1;//0 None / 1 RC / 2 UART
            byte param_2 = 0;
            byte heading = 255;
            byte speed = 100;
            byte mow_enabled_left = mow_enable == true ? (byte)1 : (byte)0;

            if (up_enable && right_enable)
                heading = 22;
            else if (up_enable && left_enable)
                heading = 157;
            else if (down_enable && right_enable)
                heading = 67;
            else if (down_enable && left_enable)
                heading = 112;
            else if (up_enable)
                heading = 0;
            else if (right_enable)
                heading = 45;
            else if (left_enable)
                heading = 135;
            else if (down_enable)
                heading = 90;

            if (heading == 255)
                speed = 0;

            // For example, mow on with counter 3 gives 2 | 4 | 48 = 54.
            param_2 |= (byte)(mow_enabled_left << 1);//bit 1 = enable / disable left mow
            param_2 |= (byte)(param_1 << 2);//bit 2 and 3 = command source
            // The 4-bit counter goes into bits 4 to 7, above the source bits.
            param_2 |= (byte)(Remote_control_safety_counter << 4);

            List<byte> parameters = new List<byte>() { speed, 0, 0 };
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("remote_control"), param_2, heading, parameters));
            // Incremented after queuing and set back to 0 on reaching 15, so the values sent run
            // from 0 to 14.
            Remote_control_safety_counter++;
            if (Remote_control_safety_counter >= 15)
            {
                Remote_control_safety_counter = 0;
            }
        }
        public virtual void Robot_automatic_operation(List<byte> parameters)
        {
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("automatic_operation"), 0, 0, parameters, 0, 0));
        }
        /// <summary>
        /// An 8-byte external_data payload: day, month, two year bytes, day of week (Sunday is 0 in
        /// DayOfWeek), hour, minute and a flags byte. Bit 0 is set unless the culture's short time
        /// pattern is exactly "HH:mm". Bit 1 is set unless the short date pattern is exactly
        /// "dd/MM/yyyy". For example, en-US ("h:mm tt", "M/d/yyyy") gives 3.
        /// </summary>
        public virtual void Set_robot_date_time()
        {
            byte[] parameters = new byte[8];


            parameters[0] = (byte)DateTime.Now.Day;
            parameters[1] = (byte)DateTime.Now.Month;
            parameters[2] = GlobalFunctions.Convert_short_value_to_byte_array((short)DateTime.Now.Year)[0];
            parameters[3] = GlobalFunctions.Convert_short_value_to_byte_array((short)DateTime.Now.Year)[1];
            parameters[4] = (byte)DateTime.Now.DayOfWeek;
            parameters[5] = (byte)DateTime.Now.Hour;
            parameters[6] = (byte)DateTime.Now.Minute;
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.ToString() == "HH:mm")
                parameters[7] = 0;
            else
                parameters[7] = 1;
            
            if(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString() == "dd/MM/yyyy")
                parameters[7] = (byte)(parameters[7] | 0);
            else
                parameters[7] = (byte)(parameters[7] | 2);

            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("external_data"), 0, 0, parameters.ToList(), Manager.Get_index_of_enum_value("ExternalDataType", "current_date_and_time"), 0));
        }
        public virtual Dictionary<int, string> Get_eeprom_param_names() { return new Dictionary<int, string>(); }
        public virtual Dictionary<int, string> Get_eeprom_string_names() { return new Dictionary<int, string>(); }
        public virtual Dictionary<int, string> Get_miscellaneous_names() { return new Dictionary<int, string>(); }
        /// <summary>
        /// The set is sent without waiting, so r1 is true once it is queued. The result is then
        /// true only if Manager already holds new_value for this id when it is read just after
        /// queuing.
        /// </summary>
        public bool Update_eeprom(int parameter_id, long new_value)
        {
            bool r1 = Robot_set_eeprom_param(parameter_id, (uint)new_value);
            long current_parameter_value = Manager.Get_robot_eeprom_parameter_value_by_index((short)parameter_id);
            return (r1 && current_parameter_value == new_value);
        }
        public virtual void Erase_operation_log() { }
        public virtual void Erase_battery_run_time_log() { }
        public GlobalVariables.ConnectionType Get_robot_connection_type()
        {
            return Robot_connection_type;
        }
        /// <summary>
        /// Clears the event and waits for it. Any type 30 frame sets it, whatever its message id.
        /// </summary>
        public bool Wait_for_uart_connection(int max_waiting_time)
        {
            uart_connection_type.Reset();
            if (uart_connection_type.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Clears the event and waits for it. Type 32 frames set it.
        /// </summary>
        public bool Wait_for_ble_connection(int max_waiting_time)
        {
            ble_connection_type.Reset();

            if (ble_connection_type.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Clears the flag and the event before waiting, so only an acknowledge that arrives after
        /// the reset counts. The flag is set to true only when the wait succeeds.
        /// </summary>
        public bool Wait_for_acknowledge(int max_waiting_time = 500)
        {
            Acknowledge_recived = false;
            Acknowledge_recived_auto_reset_event.Reset();
            if (Acknowledge_recived_auto_reset_event.WaitOne(max_waiting_time))
            {
                Acknowledge_recived = true;
                return true;
            }
            else
                return false;
        }
    }
}
