/*
 * Builds and erases the robot's two ten-slot EEPROM logs and requests a ROM CRC, on top of
 * RobotAPI. The battery run-time log table is filled from GlobalVariables.Eeprom_param_values,
 * while both erase methods write sentinel values through Update_eeprom. The battery log's read and
 * erase use the same five id ranges, so an erased slot reads back as "Not Set". The nested enums
 * give the numeric codes for A2D channels, message ids, operation modes and zones, built-in tests
 * and drive commands. BatteryRunTimeLogColumns also fixes the log table's column names and order.
 */
using System;
using System.Data;
using System.Threading;
using System.IO.Compression;

namespace Server
{
    public partial class RsAPI : RobotAPI
    {
        /// <summary>
        /// Adds no state of its own and passes the connection type straight to the base class.
        /// </summary>
        public RsAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type)
        {
        }

        /// <summary>
        /// The column names follow BatteryRunTimeLogColumns, in its order.
        /// </summary>
        public override string[] Battery_run_time_log_table_columns { get { return Enum.GetNames(typeof(BatteryRunTimeLogColumns)); } }

        /// <summary>
        /// Returns exactly ten rows, one per log slot, whatever the stored values are.
        /// </summary>
        public override DataTable Get_battery_run_time_log_table()
        {
            // Enum.GetNames orders names by underlying value, so the columns come out index, date,
            // time, battery_voltage, battery_capacity, operation_time_minutes, matching the
            // positional row[0] to row[5] writes below.
            DataTable return_table = GlobalFunctions.Get_table_with_columns(Battery_run_time_log_table_columns);
            for (int i = 0; i < 10; i++)
            {
                DataRow row = return_table.NewRow();
                // Each field has its own block of ten consecutive ids, offset by i: for i = 0 the
                // ids are 32, 117, 107, 131 and 97, and for i = 9 they are 41, 126, 116, 140 and
                // 106. The five blocks do not overlap.
                long value_1 = GlobalFunctions.Get_eeprom_value_by_id(32 + i, GlobalVariables.Eeprom_param_values, false);
                long value_2 = GlobalFunctions.Get_eeprom_value_by_id(117 + i, GlobalVariables.Eeprom_param_values, false);
                long value_3 = GlobalFunctions.Get_eeprom_value_by_id(107 + i, GlobalVariables.Eeprom_param_values, false);
                long value_4 = GlobalFunctions.Get_eeprom_value_by_id(131 + i, GlobalVariables.Eeprom_param_values, false);
                long value_5 = GlobalFunctions.Get_eeprom_value_by_id(97 + i, GlobalVariables.Eeprom_param_values, false);
                // The index column is 1-based, so slot i = 0 shows as row 1.
                row[0] = i + 1;
                // The date field uses -1 as its empty marker, while the other four fields use
                // 65535. Erase_battery_run_time_log writes exactly these values.
                row[1] = value_1 != -1L ? GlobalFunctions.Convert_date_robot_to_pc(value_1) : "Not Set";
                row[2] = value_2 != 65535L ? GlobalFunctions.Convert_time_minutes_robot_to_pc(value_2) : "Not Set";
                // Voltage and capacity are shown as the raw stored number, with no unit
                // conversion.
                row[3] = value_3 != 65535L ? value_3.ToString() : "Not Set";
                row[4] = value_4 != 65535L ? value_4.ToString() : "Not Set";
                row[5] = value_5 != 65535L ? GlobalFunctions.Convert_time_minutes_robot_to_pc(value_5) : "Not Set";
                return_table.Rows.Add(row);
            }
            return return_table;
        }

        /// <summary>
        /// For each of the ten slots, this writes six ids: 22..31 get -1, 77..86 and 87..96 get
        /// 65535, and 227..236, 237..246 and 247..256 get 255. None of these ids falls in the
        /// blocks the battery table reads, so that log is left intact.
        /// </summary>
        public override void Erase_operation_log()
        {
            for (int i = 0; i < 10; i++)
            {
                Update_eeprom(22 + i, -1L);
                Update_eeprom(77 + i, 65535L);
                Update_eeprom(87 + i, 65535L);
                Update_eeprom(227 + i, 255L);
                Update_eeprom(237 + i, 255L);
                Update_eeprom(247 + i, 255L);
            }
        }

        public override void Erase_battery_run_time_log()
        {
            for (int i = 0; i < 10; i++)
            {
                // The ids match the ones the table reads, and each is set to the value the table
                // shows as "Not Set".
                Update_eeprom(32 + i, -1L);
                // Erasing only calls Update_eeprom. The table reads
                // GlobalVariables.Eeprom_param_values, so it shows "Not Set" only once those
                // values reflect the writes.
                Update_eeprom(117 + i, 65535L);
                Update_eeprom(107 + i, 65535L);
                Update_eeprom(131 + i, 65535L);
                Update_eeprom(97 + i, 65535L);
            }
        }

        /// <summary>
        /// Returns true as soon as the packet is sent when wait_for_ack is false, so true then says
        /// nothing about a reply. With waiting on, false means the event was not signalled within
        /// max_waiting_time milliseconds.
        /// </summary>
        public override bool Robot_get_rom_crc(bool wait_for_ack = false, Int32 max_waiting_time = 500)
        {
            // The event is static and shared through RobotAPI, so it is cleared before sending.
            // Otherwise a signal left from an earlier request would let WaitOne return
            // immediately.
            RobotAPI.Get_rom_crc_reset_event.Reset();
            // The message id is looked up by the name "rom_memory_test" through Manager rather
            // than taken from the ApiMessageId enum.
            Byte[] packet_to_send = Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("rom_memory_test"), 0, 0, null, 0, 0);
            Robot_packet_send(packet_to_send);
            if (wait_for_ack)
            {
                if (!RobotAPI.Get_rom_crc_reset_event.WaitOne(max_waiting_time))
                    return false;
                else
                    Thread.Sleep(100);
            }
            return true;
        }

        private static readonly Object lockObj = new Object();

        /// <summary>
        /// Channels 0 to 29 are contiguous. all_parameters sits apart at 255, outside that range.
        /// </summary>
        public enum A2dType : int
        {
            humidity = 0,
            mainboard_temperature = 1,
            battery_cell_1_voltage = 2,
            battery_cell_1_2_voltage = 3,
            battery_cell_1_3_voltage = 4,
            battery_cell_1_4_voltage = 5,
            battery_cell_1_5_voltage = 6,
            battery_cell_1_6_voltage = 7,
            battery_cell_1_7_voltage = 8,
            battery_cell_1_8_voltage = 9,
            handle_state = 10,
            bumper_left = 11,
            bumper_right = 12,
            front_wheel_dropoff = 13,
            charge_voltage = 14,
            wire_amplitude = 15,
            mow_left_current = 16,
            drive_left_current = 17,
            drive_right_current = 18,
            mow_right_current = 19,
            mow_right_temperature = 20,
            mow_left_temperature = 21,
            mainboard_version = 22,
            battery_temperature = 23,
            system_switch_voltage = 24,
            multiplexer_4 = 25,
            multiplexer_5 = 26,
            battery_high_current = 27,
            front_wheel_odometer = 28,
            battery_low_current = 29,

            all_parameters = 255
        };

        /// <summary>
        /// Ids run without gaps from 1 to 34.
        /// </summary>
        public enum ApiMessageId
        {
            a2d = 1,
            telemetry = 2,
            bit = 3,
            acknowledge = 4,
            dummy = 5,
            eeprom_param_get = 6,
            eeprom_param_set = 7,
            factory_default = 8,
            eeprom_string_get = 9,
            menu_place_set = 10,
            fake_button_press = 11,
            eeprom_param_get_default = 12,
            final_test_enable = 13,
            reset = 14,
            robot_configuration = 15,
            sleep = 16,
            charge_prepare = 17,
            charge_exit = 18,
            mow_motor = 19,
            drive_navigation = 20,
            automatic_operation = 21,
            miscellaneous = 22,
            eeprom_string_set = 23,
            drive_motor = 24,
            eeprom_params_get = 25,
            remote_control = 26,
            user_message = 27,
            special_information = 28,
            external_data = 29,
            eeprom_default_params_get = 30,
            eeprom_params_set = 31,
            eeprom_params_get_1 = 32,
            robot_operation_information_get = 33,
            rom_memory_test = 34,
        }

        public enum AutomaticOperationMode
        {
            automatic_operation_edge = 1,
            automatic_operation_scan = 2,
            automatic_operation_go_to_base = 3,
            automatic_operation_learn_subzone_entry_point = 4,
            automatic_operation_learn_zone_edge_distance = 5,
            automatic_operation_edge_terminate_test = 6,
            automatic_operation_follow_wire_near_wire_test = 7
        }

        /// <summary>
        /// Zones 0 to 6 are contiguous, and automatic_operation_zone_current is the separate value
        /// 255.
        /// </summary>
        public enum AutomaticOperationZone : int
        {
            automatic_operation_zone_main = 0,
            automatic_operation_zone_a = 1,
            automatic_operation_zone_b = 2,
            automatic_operation_zone_main_subzone_1 = 3,
            automatic_operation_zone_main_subzone_2 = 4,
            automatic_operation_zone_main_subzone_3 = 5,
            automatic_operation_zone_main_subzone_4 = 6,
            automatic_operation_zone_current = 255
        }

        /// <summary>
        /// Reordering or renumbering these members changes the order of the battery log table's
        /// column names. Get_battery_run_time_log_table would still fill cells by position, so data
        /// would land under the wrong headings.
        /// </summary>
        public enum BatteryRunTimeLogColumns
        {
            index = 0,
            date = 1,
            time = 2,
            battery_voltage = 3,
            battery_capacity = 4,
            operation_time_minutes = 5
        }

        public enum BitFailureNumber
        {
            system = 0,
            wire = 1,
            front_wheel = 2,
            bumper = 3,
            mow = 4,
            drive = 5,
            tilt = 6,
            battery = 7
        }

        /// <summary>
        /// Value 0 is none, and the tests and calibrations run from 1 to 25.
        /// </summary>
        public enum BitNormalNumber
        {
            none = 0,
            calibrate_wire = 1,
            calibrate_front_wheel = 2,
            calibrate_bumper = 3,
            calibrate_battery_voltage = 4,
            calibrate_tilt = 5,
            test_drive = 6,
            test_mow = 7,
            test_bumper = 8,
            test_front_wheel_dropoff = 9,
            test_tilt = 10,
            test_humidity = 11,
            test_ir = 12,
            test_wire_on = 13,
            test_wire_off = 14,
            test_button = 15,
            test_battery = 16,
            test_gsm_email = 17,
            test_ui = 18,
            test_gsm_http = 19,
            calibration_wire_maximal_signal = 20,
            test_bluetooth = 21,
            calibration_battery_current_1 = 22,
            calibration_battery_current_2 = 23,
            test_floater = 24,
            gsm_activate = 25,
        }

        public enum BitType
        {
            normal_test = 1,
            failure_test = 2,
            final_test = 3
        }

        public enum ExternalDataType
        {
            /// <summary>
            /// current_date_and_time is the only member, with value 0.
            /// </summary>
            current_date_and_time = 0
        }

        public enum DriveCommandIdType
        {
            drive_command_id_stop = 1,
            drive_command_id_forward = 2,
            drive_command_id_backward = 3,
            drive_command_id_left = 4,
            drive_command_id_right = 5,
            drive_command_id_curve = 6
        }
    }
}
