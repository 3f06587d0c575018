using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The robot link end to end: the library's ComPort on a virtual serial line, or its
    /// HttpClientDevice, against the stand-in robot.
    /// </summary>
    public class RobotLinkTests
    {
        static readonly string[] RS = { "--family", "1", "--configuration", "3", "--release", "300", "--mainboard", "7", "--board-version", "MB-7", "--robot-serial", "RS123", "--mainboard-serial", "M456" };

        static RsAPI Found_rs(RobotLine line)
        {
            RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);
            Assert.Equal(GlobalVariables.RobotType.RS_robot, rs.Find_robot(line.Tool_end));
            return rs;
        }

        static long Read_parameter(RobotAPI robot, int id)
        {
            // Reset before sending, so that a signal left over from an earlier reply cannot
            // satisfy the wait below.
            robot.Eeprom_params_received.Reset();
            robot.Robot_get_eeprom_param(id);
            Assert.True(robot.Eeprom_params_received.WaitOne(2000));
            // The value is taken from a static field rather than from the call, so it reflects
            // whichever eeprom reply was handled last.
            return RobotAPI.Requested_eeprom_param_value;
        }

        [Fact]
        public void Rs_and_rc_robots_are_found_with_their_configuration()
        {
            // The two lines run one after the other, and each Find_robot overwrites the shared
            // Manager.Robot_info, so each block checks its own values right after finding.
            using (RobotLine line = new RobotLine(RS))
            {
                RsAPI rs = Found_rs(line);
                Assert.True(Manager.Robot_info.Is_connected);
                Assert.Equal(3, Manager.Robot_info.Software_configuration_id);
                Assert.Equal(300, Manager.Robot_info.Software_release_id);
                Assert.Equal(7, Manager.Robot_info.Mainboard_version);
                Assert.Equal(GlobalVariables.RobotType.RS_robot, rs.Robot_get_configuration(true));
            }
            // Family 2 gives an RC robot. Here configuration 4 is read back as Robot_configuration
            // rather than Software_configuration_id.
            using (RobotLine line = new RobotLine("--family", "2", "--configuration", "4", "--release", "12", "--mainboard", "3"))
            {
                RcAPI rc = new RcAPI(GlobalVariables.ConnectionType.Serial_port);
                Assert.Equal(GlobalVariables.RobotType.RC_robot, rc.Find_robot(line.Tool_end));
                Assert.Equal(GlobalVariables.RobotType.RC_robot, Manager.Robot_info.Robot_type);
                Assert.Equal(4, Manager.Robot_info.Robot_configuration);
                Assert.Equal(GlobalVariables.RobotType.RC_robot, rc.Robot_get_configuration(true));
            }
        }

        [Fact]
        public void Acknowledged_commands_are_true_and_false_when_no_acknowledge_comes()
        {
            using (RobotLine line = new RobotLine(RS))
            {
                RsAPI rs = Found_rs(line);
                // Miscellaneous packets keep ids 0/0, which match the expected ids only before
                // any request with random ids.
                Assert.True(rs.Robot_send_miscellaneous(3, new List<byte>(), true));
                Assert.True(rs.Dummy());
                Assert.True(rs.Reset(true));
                Assert.True(rs.Factory_default_performe(GlobalVariables.FactoryDefaultType.Parameters, true));
                Assert.True(rs.Robot_set_eeprom_param(50, 9, true));

                line.Stop_robot();
                Assert.False(rs.Dummy());
            }
        }

        [Fact]
        public void Eeprom_parameters_are_read_written_and_read_back()
        {
            // Parameter 60 holds 1500 and 61 holds -4; parameter 62 is never set and is read back
            // as 0 below.
            using (RobotLine line = new RobotLine(RS.Concat(new[] { "--param", "60=1500", "--param", "61=-4" }).ToArray()))
            {
                RsAPI rs = Found_rs(line);
                Assert.Equal(1500, Read_parameter(rs, 60));
                // The same reply is stored in three places: the static result, the per-id slot
                // under eeprom_param_get, and Manager's lookup by index.
                Assert.Equal(1500, Manager.Response_info[(int)RsAPI.ApiMessageId.eeprom_param_get].api_parameters[60].parameter);
                Assert.Equal(1500, Manager.Get_robot_eeprom_parameter_value_by_index(60));

                // The debug bitmap reply lands under its own id, not the one asked for before.
                rs.Eeprom_params_received.Reset();
                rs.Robot_get_debug_misc_bitmap(61);
                Assert.True(rs.Eeprom_params_received.WaitOne(2000));
                Assert.Equal(-4, Manager.Response_info[(int)RsAPI.ApiMessageId.eeprom_param_get].api_parameters[61].parameter);
                // Parameter 60's slot still holds 1500 after the bitmap reply, so writing slot 61
                // leaves the other slots alone.
                Assert.Equal(1500, Manager.Response_info[(int)RsAPI.ApiMessageId.eeprom_param_get].api_parameters[60].parameter);

                // Range 60 to 62 inclusive: slot 0 holds the count 3, then 1500, -4 and 0 for the
                // unset parameter 62.
                Assert.True(rs.Robot_get_eeprom_params((int)RsAPI.ApiMessageId.eeprom_params_get, 60, 62, false, true));
                Assert.Equal(new long[] { 3, 1500, -4, 0 }, Manager.Response_info[(int)RsAPI.ApiMessageId.eeprom_params_get].api_parameters.Take(4).Select(p => p.parameter));

                Assert.True(rs.Robot_set_eeprom_param(60, 1750, true));
                Assert.Equal(1750, Read_parameter(rs, 60));
                // Update_eeprom is checked once on a value the robot already holds. Its second
                // call is checked only through the read-back of 33.
                Assert.True(rs.Update_eeprom(60, 1750));
                rs.Update_eeprom(62, 33);
                Assert.Equal(33, Read_parameter(rs, 62));
            }
        }

        [Fact]
        public void Eeprom_strings_fill_robot_info_and_are_written()
        {
            using (RobotLine line = new RobotLine(RS))
            {
                RsAPI rs = Found_rs(line);
                // String ids 0 to 2 are requested one by one, and each reply is awaited through
                // Received_string_id before the next request.
                for (int id = 0; id < 3; id++)
                {
                    Assert.True(rs.Robot_get_eeprom_string(id, true));
                    Assert.True(RobotLine.Until(() => rs.Received_string_id == id));
                }
                // Waiting on the mainboard serial, the value filled last, means the earlier string
                // replies have also been copied into Robot_info.
                Assert.True(RobotLine.Until(() => Manager.Robot_info.Mainboard_serial_number == "M456"));
                Assert.Equal("RS123", Manager.Robot_info.Robot_serial_number);
                Assert.Equal("MB-7", Manager.Robot_info.Mainboard_version_name);

                // The write is confirmed by reading string 1 back until Robot_info shows the new
                // serial.
                Assert.True(rs.Robot_set_eeprom_string(1, "RS999"));
                rs.Robot_get_eeprom_string(1);
                Assert.True(RobotLine.Until(() => Manager.Robot_info.Robot_serial_number == "RS999"));
            }
        }

        [Fact]
        public void Rc_robot_copies_its_strings_into_robot_info()
        {
            using (RobotLine line = new RobotLine("--family", "2", "--configuration", "4", "--release", "12", "--mainboard", "3", "--robot-serial", "RC777"))
            {
                RcAPI rc = new RcAPI(GlobalVariables.ConnectionType.Serial_port);
                // The find result is not asserted here; the test only checks that an RC reply to
                // string 1 lands in Robot_serial_number.
                rc.Find_robot(line.Tool_end);
                rc.Robot_get_eeprom_string(1);
                Assert.True(RobotLine.Until(() => Manager.Robot_info.Robot_serial_number == "RC777"));
            }
        }

        [Fact]
        public void Analog_data_markers_rom_crc_and_miscellaneous_replies_are_decoded()
        {
            // The --misc payload is the same one RobotProtocolTests unpacks directly, so the 14
            // slots expected below match there.
            using (RobotLine line = new RobotLine(RS.Concat(new[] { "--analog", "100,2000", "--markers", "5,-6", "--rom-crc", "48879", "--misc", "14=B61D8501020304" }).ToArray()))
            {
                RsAPI rs = Found_rs(line);
                rs.Robot_get_analog_data();
                // Waiting on the second analog value covers the first one too, because both come
                // in the same reply.
                Assert.True(RobotLine.Until(() => Manager.Response_info[(int)RsAPI.ApiMessageId.a2d].api_parameters[1].parameter == 2000));
                Assert.Equal(100, Manager.Response_info[(int)RsAPI.ApiMessageId.a2d].api_parameters[0].parameter);

                // Sent as a raw packet with a trailing argument of 2. The reply fills slots 0 to 3
                // with 2, 2 and the markers 5 and -6.
                rs.Robot_packet_send(rs.Robot_prepare_packet_to_send((int)RsAPI.ApiMessageId.special_information, 0, 0, null, 2));
                Assert.True(RobotLine.Until(() => Manager.Response_info[(int)RsAPI.ApiMessageId.special_information].api_parameters[3].parameter == -6));
                Assert.Equal(new long[] { 2, 2, 5 }, Manager.Response_info[(int)RsAPI.ApiMessageId.special_information].api_parameters.Take(3).Select(p => p.parameter));

                // The acknowledged form blocks until the reply arrives, so the CRC slot can be
                // checked without polling.
                Assert.True(rs.Robot_get_rom_crc(true));
                Assert.Equal(48879, Manager.Response_info[(int)RsAPI.ApiMessageId.rom_memory_test].api_parameters[0].parameter);

                rs.Robot_send_miscellaneous((int)Management.MiscellaneousType.robot_state, new List<byte>());
                Assert.True(RobotLine.Until(() => Manager.Response_info[(int)RsAPI.ApiMessageId.miscellaneous].api_parameters[0].parameter == 14));
                Assert.Equal(new long[] { 14, 2, 1, 0, 1, 1, 0, 1, 1, 5, 3, 0x85, 0x0102, 0x0304 }, Manager.Response_info[(int)RsAPI.ApiMessageId.miscellaneous].api_parameters.Take(14).Select(p => p.parameter));
            }
        }

        [Fact]
        public void Bit_report_reaches_a_result_event_with_named_values()
        {
            using (RobotLine line = new RobotLine(RS))
            {
                RsAPI rs = Found_rs(line);
                // robot_type 1 matches the RS robot. Input entry 0 is left unnamed; with two
                // inputs the names come from entries 1 and 2.
                GlobalVariables.Bit_input_params_table.Add(new GlobalVariables.BitTestInputParam() { test_id = 0, robot_type = 1, input_params = { new GlobalVariables.InputParamType(), new GlobalVariables.InputParamType() { param_name = "Test type" }, new GlobalVariables.InputParamType() { param_name = "Test id" } } });
                GlobalVariables.Bit_output_params_table.Add(new GlobalVariables.BitTestOutputParam() { test_id = 0, robot_type = 1, output_param_names = { "Sum" } });
                try
                {
                    List<BaseEventArgs> published = TestFrames.Published(
                        () => rs.Robot_packet_send(rs.Robot_prepare_packet_to_send((int)RsAPI.ApiMessageId.bit, 0, 0, new List<byte>() { 1, 6 })),
                        events => events.OfType<BitTestResultsEvent>().Any());
                    BitTestResultsEvent result = published.OfType<BitTestResultsEvent>().Single();
                    Assert.True(result.Test_pass);
                    Assert.Equal(new[] { "Number of output parameters", "Number of input parameters", "Test Errors", "Test Warnings", "Test type", "Test id", "Sum" }, result.Output_names);
                    // Errors and warnings are shown as uppercase hex with a 0X prefix, and zero
                    // gives "0X0". Test_pass is true because both are zero.
                    Assert.Equal(new[] { "8", "2", "0X0", "0X0", "1", "6", "7" }, result.Output_values);
                }
                finally
                {
                    GlobalVariables.Bit_input_params_table.Clear();
                    GlobalVariables.Bit_output_params_table.Clear();
                }
            }
        }

        [Fact]
        public void User_message_system_failure_notifies_and_stops_the_test()
        {
            using (RobotLine line = new RobotLine(RS.Concat(new[] { "--messages", "3,1,0,7" }).ToArray()))
            {
                RsAPI rs = Found_rs(line);
                GlobalVariables.Robot_user_messages.Add(new GlobalVariables.RobotUserMessageType() { Message_type = GlobalVariables.RobotMessageType.System_failure, Robot_type = GlobalVariables.RobotType.RS_robot, Message_id = 7, Message = "Wire signal lost" });
                try
                {
                    // A single user-message request yields both a notification carrying the text
                    // and a failed BIT result. The wait lasts until the BIT result is published.
                    List<BaseEventArgs> published = TestFrames.Published(rs.Robot_get_user_messages, events => events.OfType<BitTestResultsEvent>().Any());
                    Assert.Equal("Wire signal lost", published.OfType<UserNotificationEvent>().Single().Robot_system_failure);
                    BitTestResultsEvent stopped = published.OfType<BitTestResultsEvent>().Single();
                    Assert.False(stopped.Test_pass);
                    Assert.Equal(new[] { "Wire signal lost" }, stopped.Errors_messages);
                }
                finally
                {
                    GlobalVariables.Robot_user_messages.Clear();
                }
            }
        }

        [Fact]
        public void Debug_stream_fills_the_file_the_tables_and_debug_events()
        {
            using (RobotLine line = new RobotLine(RS.Concat(new[] { "--debug-interval", "150" }).ToArray()))
            {
                RsAPI rs = Found_rs(line);
                // Debug id 1 with row prefix "100" and row number 1. Only Counter has Show_param
                // set, which is why only it appears as a column of "User Selection".
                GlobalVariables.Debug_info_Table.Add(new GlobalVariables.DebugInfoType() { Robot_type = GlobalVariables.RobotType.RS_robot, Debug_id = 1, Row_prefix = "100", Debug_row_number = 1, Debug_string = "Telemetry", Debug_data = { new GlobalVariables.DebugDataType() { Name = "Counter", Show_param = true }, new GlobalVariables.DebugDataType() { Name = "Seven" } } });
                // Without this flag the debug stream is not handled. It is switched back off in
                // finally because it is static.
                Manager.Robot_debug_enable = true;
                try
                {
                    List<BaseEventArgs> published = TestFrames.Published(() => RobotLine.Until(() => Manager.Debug_params_to_save["User Selection"].Rows.Count >= 2, 4000));
                    List<DebugEvent> debug_events = published.OfType<DebugEvent>().ToList();
                    Assert.Contains(debug_events, e => e.Is_title && e.Debug_raw_data.StartsWith("robot debug "));
                    Assert.Contains(debug_events, e => !e.Is_title && e.Debug_info != null && e.Debug_info.Debug_data[1].Value == "7");

                    DataTable telemetry = Manager.Debug_params_to_save["Telemetry"];
                    // The newest row of the per-debug table is checked, so the check holds however
                    // many rows arrived before the wait ended.
                    Assert.Equal("7", telemetry.Rows[telemetry.Rows.Count - 1]["Seven"]);
                    Assert.True(Manager.Debug_params_to_save["User Selection"].Columns.Contains("Counter"));

                    // One file a session: the name carries the 24-hour clock.
                    Assert.InRange((DateTime.ParseExact(RobotAPI.Debug_date_time_now, "yyyyMMdd_HHmmss", null) - DateTime.Now).TotalMinutes, -60, 1);
                    // The debug file is named after the session timestamp and sits in the Temp
                    // folder under the application's local folder.
                    string[] debug_file = File.ReadAllLines(Path.Combine(Manager.Application_local_folder_path, "Temp", RobotAPI.Debug_date_time_now + ".txt"));
                    Assert.Contains(debug_file, row => row.StartsWith("robot debug "));
                    // A data row begins with the row prefix "100" and the numbers 1 1, and ends
                    // with the value 7.
                    Assert.Contains(debug_file, row => row.StartsWith("100 1 1 ") && row.EndsWith(" 7"));
                }
                finally
                {
                    Manager.Robot_debug_enable = false;
                    GlobalVariables.Debug_info_Table.Clear();
                }
            }
        }

        [Fact]
        public void Fire_and_forget_commands_reach_the_robot_as_built()
        {
            using (RobotLine line = new RobotLine(RS))
            {
                RsAPI rs = Found_rs(line);
                // Eleven sends, plus the find request, give the 12 frames waited for below.
                rs.Robot_get_telemetry();
                rs.Remote_control_enable(true, false, true, false, false);
                // Sent twice on purpose: the two frames are identical apart from their packet id
                // bytes, which are checked on the raw frames at indices 2 and 3.
                rs.Remote_control_enable(true, false, true, false, false);
                rs.Robot_automatic_operation(new List<byte>() { 2, 0 });
                rs.Robot_fake_button_press(3);
                rs.Final_test_enable();
                rs.Robot_connector_keep_alive(9);
                rs.Robot_reset_sleep_counter(8);
                rs.Set_robot_date_time();
                rs.Robot_get_debug_misc_bitmap(70);
                rs.Robot_set_debug_misc_bitmap(5, 70);
                Assert.True(RobotLine.Until(() => line.Frames().Count(f => f.StartsWith("AA-")) >= 12));

                // Header and payload of each frame, past the packet ids.
                List<string> frames = line.Frames().Skip(1).Select(f => f.Split('-')).Select(b => b[2] + "-" + b[3] + "|" + string.Join("-", b.Skip(6).Take(b.Length - 7))).ToList();
                Assert.Equal("1E-02|", frames[0]);
                // The payload begins with 0x64, which is 100.
                Assert.Equal("1E-1A|64-00-00", frames[1]);
                Assert.StartsWith("AA-0A-1E-1A-06-00-", line.Frames()[2]);
                Assert.StartsWith("AA-0A-1E-1A-16-00-", line.Frames()[3]);
                Assert.Equal("1E-15|02-00", frames[3]);
                Assert.Equal("1E-0B|03-FE", frames[4]);
                Assert.Equal("1E-0D|", frames[5]);
                // Keep-alive 9 goes out as 00-09 followed by 3C.
                Assert.Equal("1E-16|00-09-3C", frames[6]);
                Assert.Equal("1E-16|00-08", frames[7]);
                // Only the date part is compared, day then month in hex, so a send just before
                // midnight can fail this check.
                Assert.StartsWith("1E-1D|00-00-" + DateTime.Now.Day.ToString("X2") + "-" + DateTime.Now.Month.ToString("X2"), frames[8]);
                // Bitmap id 70 is 0x46.
                Assert.Equal("1E-06|00-46-FE", frames[9]);
                // Value 5 is written as four bytes, high byte first, after the id bytes.
                Assert.Equal("1E-07|00-46-FE-00-00-00-05", frames[10]);
            }
        }

        [Fact]
        public void Battery_run_time_log_is_read_from_the_robot_and_both_logs_erased()
        {
            List<string> arguments = RS.ToList();
            int[] log_ids = { 32, 117, 107, 131, 97 };
            // The date is packed as year << 16 | month << 8 | day; 615 and 125 are minutes. The
            // table below shows them as "09/03/2026", "10:15" and "02:05".
            long[] first_row = { (2026 << 16) | (3 << 8) | 9, 615, 251, 90, 125 };
            for (int i = 0; i < 10; i++)
                for (int field = 0; field < log_ids.Length; field++)
                    arguments.AddRange(new[] { "--param", (log_ids[field] + i) + "=" + (i == 0 ? first_row[field] : field == 0 ? -1 : 65535) });
            using (RobotLine line = new RobotLine(arguments.ToArray()))
            {
                RsAPI rs = Found_rs(line);
                // The table is built from cached values, so all 50 parameters must be read from
                // the robot first.
                foreach (int id in log_ids.SelectMany(id => Enumerable.Range(id, 10)))
                    Read_parameter(rs, id);

                DataTable log = rs.Get_battery_run_time_log_table();
                Assert.Equal(new object[] { "1", "09/03/2026", "10:15", "251", "90", "02:05" }, log.Rows[0].ItemArray);
                Assert.Equal(new object[] { "2", "Not Set", "Not Set", "Not Set", "Not Set", "Not Set" }, log.Rows[1].ItemArray);

                rs.Erase_battery_run_time_log();
                rs.Erase_operation_log();
                // The wait counts the find frame, the 50 reads, and 110 frames from the two erase
                // calls.
                Assert.True(RobotLine.Until(() => line.Frames().Count >= 1 + 50 + 50 + 60));
                Assert.Equal(65535, Read_parameter(rs, 117));
                Assert.Equal(-1, Read_parameter(rs, 32));
                // Parameters 22 and 247 were never set, and unset parameters read 0. Reading -1
                // and 255 shows the erase wrote them.
                Assert.Equal(-1, Read_parameter(rs, 22));
                Assert.Equal(255, Read_parameter(rs, 247));
            }
        }

        [Fact]
        public void Robot_is_found_over_http()
        {
            TcpListener free_port = new TcpListener(IPAddress.Loopback, 0);
            free_port.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)free_port.LocalEndpoint).Port + "/";
            free_port.Stop();
            // No arguments, so only the pty pair is started, and the robot runs as an HTTP server.
            using (RobotLine line = new RobotLine())
            {
                line.Start_robot(new[] { "--http", address }.Concat(RS).ToArray());
                Properties.Settings.Default.Robot_http_address = address;
                RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Http_client);
                // With an HTTP client the path argument is not used; the address comes from the
                // settings set above.
                Assert.Equal(GlobalVariables.RobotType.RS_robot, rs.Find_robot(""));
                Assert.Equal(300, Manager.Robot_info.Software_release_id);
                Assert.True(rs.Dummy());
            }
        }

        [Fact]
        public void No_robot_is_none_and_bad_or_garbled_frames_do_not_break_the_link()
        {
            using (RobotLine line = new RobotLine())
            {
                RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);
                // With nothing on the robot end, no reply comes and the find gives None.
                Assert.Equal(GlobalVariables.RobotType.None, rs.Find_robot(line.Tool_end));

                rs.Robot_communication_device.Update_port_parameters(line.Tool_end, GlobalVariables.RobotType.RS_robot);
                Assert.True(rs.Robot_communication_device.Open(5, false));
                // Payload 1, 3, 0, 1, 5 would set mainboard 5, but XOR with 0x5A corrupts its last
                // byte, the checksum.
                byte[] bad = TestFrames.Frame(30, 15, 2, 3, 0, 1, 5);
                bad[bad.Length - 1] ^= 0x5A;
                // Leading noise, including a stray 0xAA start byte, then a good frame with
                // mainboard 4, then the bad frame, then a rom frame with 0x12, 0x34.
                byte[] robot_bytes = new byte[] { 0x13, 0xAA, 0x02, 0x55, 0x01 }
                    .Concat(TestFrames.Frame(30, 15, 1, 3, 0, 1, 4)).Concat(bad).Concat(TestFrames.Frame(30, 34, 0, 0, 0x12, 0x34)).ToArray();
                // A buffer size of 1 means each write goes straight to the pty.
                using (FileStream robot_end = new FileStream(line.Robot_end, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                    robot_end.Write(robot_bytes, 0, robot_bytes.Length);

                // The rom frame that comes after the bad one is still decoded, so the parser
                // resynchronises after the garbage.
                Assert.True(RobotLine.Until(() => Manager.Response_info[(int)RsAPI.ApiMessageId.rom_memory_test].api_parameters[0].parameter == 0x1234));
                Assert.Equal(GlobalVariables.RobotType.RS_robot, Manager.Robot_info.Robot_type);
                // The value 4 from the good frame remains, so the frame with the bad checksum
                // (mainboard 5) was dropped.
                Assert.Equal(4, Manager.Robot_info.Mainboard_version);
            }
        }
    }
}
