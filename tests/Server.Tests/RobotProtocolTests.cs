/*
 * Checks the frame rules of RsAPI and RcAPI with no port open. It builds outgoing frames with
 * Robot_prepare_packet_to_send and feeds frames from TestFrames.Frame straight into
 * Analyze_incoming_communication_packet. Results are read from the static Manager state, the
 * cached eeprom values, and the events gathered by TestFrames.Published. Tests that add rows to
 * static GlobalVariables tables clear them afterwards, so no test sees another's rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The protocol rules the robot link rests on, through RsAPI and RcAPI with no port open.
    /// </summary>
    public class RobotProtocolTests
    {
        [Fact]
        public void Prepared_frame_has_length_checksum_and_random_ids_but_for_configuration_and_miscellaneous()
        {
            RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);

            // Frame layout: 0xAA, length 10, 30, message id 6, two id bytes, payload, checksum.
            // The value 300 goes out high byte first as 1, 44 (0x012C), followed by 254.
            byte[] frame = rs.Robot_prepare_packet_to_send((int)RsAPI.ApiMessageId.eeprom_param_get, 0, 0, null, 300, 254);
            Assert.Equal(new byte[] { 0xAA, 10, 30, 6 }, frame.Take(4));
            Assert.Equal(new byte[] { 1, 44, 254 }, frame.Skip(6).Take(3));
            // The checksum is the bitwise complement of the sum of the first nine bytes, cut to
            // one byte.
            Assert.Equal((byte)~frame.Take(9).Sum(b => b), frame[9]);

            // Random ids: five requests in a row don't all get 0/0.
            Assert.Contains(Enumerable.Range(0, 5).Select(i => rs.Robot_prepare_packet_to_send((int)RsAPI.ApiMessageId.dummy)), f => f[4] != 0 || f[5] != 0);
            foreach (int fixed_id in new[] { (int)RsAPI.ApiMessageId.robot_configuration, (int)RsAPI.ApiMessageId.miscellaneous })
            {
                byte[] fixed_frame = rs.Robot_prepare_packet_to_send(fixed_id, 0, 0, new List<byte>() { 60 }, 0);
                // For configuration and miscellaneous frames, both id bytes are always 0, even
                // with a payload.
                Assert.Equal(0, fixed_frame[4] | fixed_frame[5]);
            }
        }

        [Fact]
        public void Incoming_frame_is_dispatched_and_one_with_a_bad_checksum_dropped()
        {
            RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);
            // Robot_type is cleared first, so the RC type checked below can only have come from
            // the good frame.
            Manager.Robot_info.Robot_type = GlobalVariables.RobotType.None;

            byte[] bad = TestFrames.Frame(30, 15, 2, 3, 0x01, 0x2C, 9, 1);
            bad[bad.Length - 1] ^= 0xFF;
            rs.Analyze_incoming_communication_packet(bad);
            Assert.False(Manager.Robot_info.Is_connected);

            // Payload bytes 0x01, 0x2C are read as release 300, high byte first. The leading 2
            // goes to slot 0 and comes out as an RC robot.
            rs.Analyze_incoming_communication_packet(TestFrames.Frame(30, 15, 2, 3, 0x01, 0x2C, 9, 1));
            Assert.Equal(GlobalVariables.RobotType.RC_robot, Manager.Robot_info.Robot_type);
            Assert.True(Manager.Robot_info.Is_connected);
            Assert.Equal(3, Manager.Robot_info.Software_configuration_id);
            Assert.Equal(300, Manager.Robot_info.Software_release_id);
            Assert.Equal(9, Manager.Robot_info.Mainboard_version);
            Assert.Equal(2, Manager.Response_info[(int)RsAPI.ApiMessageId.robot_configuration].api_parameters[0].parameter);
        }

        [Fact]
        public void Miscellaneous_robot_state_is_unpacked_into_slots()
        {
            RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);

            // Slot 0 holds the type byte 14. The two bytes 0xB6, 0x1D are spread over slots 1 to
            // 10, 0x85 stays whole, and pairs 1,2 and 3,4 are joined high byte first into 0x0102
            // and 0x0304.
            rs.Analyze_incoming_communication_packet(TestFrames.Frame(30, 22, 0, 0, 0, 14, 0xB6, 0x1D, 0x85, 1, 2, 3, 4));

            long[] slots = Manager.Response_info[(int)RsAPI.ApiMessageId.miscellaneous].api_parameters.Take(14).Select(p => p.parameter).ToArray();
            Assert.Equal(new long[] { 14, 2, 1, 0, 1, 1, 0, 1, 1, 5, 3, 0x85, 0x0102, 0x0304 }, slots);
        }

        [Fact]
        public void Miscellaneous_battery_current_calibration_keeps_both_words()
        {
            RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);

            // 0xFF, 0xFE read as a signed 16-bit word, high byte first, give -2; 0x00, 0x07 give
            // 7.
            rs.Analyze_incoming_communication_packet(TestFrames.Frame(30, 22, 0, 0, 0, 4, 0xFF, 0xFE, 0x00, 0x07));

            Assert.Equal(-2, Manager.Response_info[(int)RsAPI.ApiMessageId.miscellaneous].api_parameters[1].parameter);
            Assert.Equal(7, Manager.Response_info[(int)RsAPI.ApiMessageId.miscellaneous].api_parameters[2].parameter);
        }

        [Theory]
        [InlineData(GlobalVariables.RobotType.RS_robot, 3)]
        [InlineData(GlobalVariables.RobotType.RC_robot, 4)]
        public void Full_bit_reply_reaches_a_named_result_event(GlobalVariables.RobotType robot_type, int configuration)
        {
            RobotAPI robot = Robot(robot_type);
            Manager.Robot_info.Robot_type = robot_type;
            Manager.Robot_info.Software_configuration_id = configuration;
            // Input entry 0 is left unnamed; with one input, the name comes from entry 1.
            GlobalVariables.Bit_input_params_table.Add(new GlobalVariables.BitTestInputParam() { test_id = 0, robot_type = (int)robot_type, input_params = { new GlobalVariables.InputParamType(), new GlobalVariables.InputParamType() { param_name = "Left speed" } } });
            GlobalVariables.Bit_output_params_table.Add(new GlobalVariables.BitTestOutputParam() { test_id = 0, robot_type = (int)robot_type, output_param_names = { "Left current" } });
            try
            {
                // Word count 7, input count 1, errors 0x00010002, warnings 0, input -5, output 300.
                byte[] frame = TestFrames.Frame(30, 3, 0, 0, 0, 0, 0, 7, 0, 1, 0, 1, 0, 2, 0, 0, 0, 0, 0xFF, 0xFB, 0x01, 0x2C);
                BitTestResultsEvent result = TestFrames.Published(() => robot.Analyze_incoming_communication_packet(frame)).OfType<BitTestResultsEvent>().Single();

                Assert.False(result.Test_pass);
                Assert.Equal(new[] { "Number of output parameters", "Number of input parameters", "Test Errors", "Test Warnings", "Left speed", "Left current" }, result.Output_names);
                // Errors 0x00010002 are non-zero, so Test_pass is false. The errors are shown as
                // "0X10002"; 0xFF, 0xFB give -5 and 0x01, 0x2C give 300.
                Assert.Equal(new[] { "7", "1", "0X10002", "0X0", "-5", "300" }, result.Output_values);
            }
            finally
            {
                GlobalVariables.Bit_input_params_table.Clear();
                GlobalVariables.Bit_output_params_table.Clear();
            }
        }

        [Theory]
        [InlineData(GlobalVariables.RobotType.RS_robot, 2)]
        [InlineData(GlobalVariables.RobotType.RC_robot, 3)]
        public void Short_bit_reply_reports_the_result_word_alone(GlobalVariables.RobotType robot_type, int configuration)
        {
            RobotAPI robot = Robot(robot_type);
            Manager.Robot_info.Robot_type = robot_type;
            Manager.Robot_info.Software_configuration_id = configuration;

            // At these configurations, the reply is a single result word. Word 4 fails, with "0X4"
            // as its only error and no output names, while word 0 passes.
            BitTestResultsEvent failed = TestFrames.Published(() => robot.Analyze_incoming_communication_packet(TestFrames.Frame(30, 3, 0, 0, 0, 4))).OfType<BitTestResultsEvent>().Single();
            BitTestResultsEvent passed = TestFrames.Published(() => robot.Analyze_incoming_communication_packet(TestFrames.Frame(30, 3, 0, 0, 0, 0))).OfType<BitTestResultsEvent>().Single();

            Assert.False(failed.Test_pass);
            Assert.Null(failed.Output_names);
            Assert.Equal(new[] { "0X4" }, failed.Errors_messages);
            Assert.True(passed.Test_pass);
        }

        [Fact]
        public void Battery_run_time_log_shows_cached_values_and_not_set_rows()
        {
            RsAPI rs = new RsAPI(GlobalVariables.ConnectionType.Serial_port);
            // The cache is static and shared, so it is emptied before the test and again after it.
            GlobalVariables.Eeprom_param_values.Clear();
            for (int i = 0; i < 10; i++)
            {
                Cache(32 + i, -1);
                foreach (int id in new[] { 117, 107, 131, 97 })
                    Cache(id + i, 65535);
            }
            // The date is packed as year << 16 | month << 8 | day, and the table shows it as
            // "14/12/2026". Time 600 minutes gives "10:00", and 95 minutes gives "01:35".
            Cache(32, (2026 << 16) | (12 << 8) | 14);
            Cache(117, 600);
            Cache(107, 254);
            Cache(131, 80);
            Cache(97, 95);

            DataTable log = rs.Get_battery_run_time_log_table();

            Assert.Equal(new[] { "index", "date", "time", "battery_voltage", "battery_capacity", "operation_time_minutes" }, log.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "1", "14/12/2026", "10:00", "254", "80", "01:35" }, log.Rows[0].ItemArray);
            // Row 10 reads ids 41, 126, 116, 140 and 106. They still hold the unset markers, so
            // each field shows "Not Set".
            Assert.Equal(new object[] { "10", "Not Set", "Not Set", "Not Set", "Not Set", "Not Set" }, log.Rows[9].ItemArray);
            GlobalVariables.Eeprom_param_values.Clear();
        }

        static void Cache(int id, long value)
        {
            // Removing the old entry first keeps one value per id, so a later Cache call overrides
            // the -1 or 65535 default.
            GlobalVariables.Eeprom_param_values.RemoveAll(p => p.parameter_id == id);
            GlobalVariables.Eeprom_param_values.Add(new GlobalVariables.APIEepromParameterType() { parameter_id = id, parameter_value = value });
        }

        static RobotAPI Robot(GlobalVariables.RobotType robot_type)
        {
            if (robot_type == GlobalVariables.RobotType.RS_robot)
                return new RsAPI(GlobalVariables.ConnectionType.Serial_port);
            return new RcAPI(GlobalVariables.ConnectionType.Serial_port);
        }
    }
}
