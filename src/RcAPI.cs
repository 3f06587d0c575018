/*
 * Decodes incoming packets for this robot API and passes the results on to Manager. A BIT reply is
 * unpacked into the shared Response_info parameter slots for the "bit" message, then turned into
 * parallel name/value lists for Manager.Test_result_handler. An EEPROM string reply is parsed by
 * the base class first, and its strings are then copied into Manager.Robot_info.
 */
using System.Collections.Generic;
using System.Linq;

namespace Server {
    public partial class RcAPI : RobotAPI {
        private const int API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM = 16;

        public RcAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type) {
        }

        public override void Analyze_incoming_bit_message(byte[] incoming_packet) {
            // The word at byte offset 6 goes into slot 0; on older firmware this value alone is
            // reported as the error code.
            Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[0].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);

            if (Manager.Robot_info.Robot_configuration >= 4)   // Robots with signalling firmware send the full BIT message
            {
                /* Each Bit Message contains integer parametes and given byte */
                /* First convert integer parameters to 16 bit shorts for calculations */
                int Int_param_count = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                int Bit_param_count = Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters.Count();
                // Counts the 16-bit words after the 8-byte header, so a 20-byte packet gives 6.
                int Packet_param_count = (incoming_packet.Length - 8) / 2;
                // The loop runs up to Int_param_count inclusive, but it also stops at the end of
                // the packet or of the parameter slots, so a short packet or an oversized count
                // cannot index past either array. Word i at offset 8 + 2i lands in slot i + 1, so
                // slot 1 holds the count word itself, stored as a sign-extended short.
                for (int i = 0; i <= Int_param_count && i < Packet_param_count && i + 1 < Bit_param_count; i++) {
                    Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[i + 1].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8 + i * 2));
                }
                // Slots 1 to 6 are read by fixed index, so the "bit" parameter list must have at
                // least 7 entries.
                long Output_param_count = Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[1].parameter;
                long Input_param_count = Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[2].parameter;

                /* 32 bit test codes */
                long Test_errors = (Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[3].parameter & 0xffff) << 16 | (Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[4].parameter & 0xffff);
                long Test_warnings = (Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[5].parameter & 0xffff) << 16 | (Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[6].parameter & 0xffff);

                /* Lists used to print parameters */
                List<string> Parameter_name = new List<string>();
                List<string> Parameter_value = new List<string>();

                Parameter_name.Add("Number of output parameters");
                Parameter_name.Add("Number of input parameters");
                Parameter_name.Add("Test Errors");
                Parameter_name.Add("Test Warnings");
                Parameter_value.Add(Output_param_count.ToString());
                Parameter_value.Add(Input_param_count.ToString());
                Parameter_value.Add(string.Format("0X{0:X}", Test_errors));
                Parameter_value.Add(string.Format("0X{0:X}", Test_warnings));

                /* Add input parameters to the list */
                foreach (GlobalVariables.BitTestInputParam param_list in GlobalVariables.Bit_input_params_table) {
                    if (param_list.test_id == Bit_test_id && param_list.robot_type == (int)Manager.Robot_info.Robot_type) {
                        // Only table rows that match Bit_test_id and the robot type contribute.
                        // Input values start at slot 7, while names start at input_params[1], so
                        // name entry 0 is never shown.
                        for (int i = 0; i < Input_param_count && i + 1 < param_list.input_params.Count() && i + 7 < Bit_param_count; i++) {
                            Parameter_name.Add(param_list.input_params[i + 1].param_name);
                            Parameter_value.Add(Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[i + 7].parameter.ToString());
                        }
                    }
                }
                /* Add output parameters to the list */
                foreach (GlobalVariables.BitTestOutputParam param_list in GlobalVariables.Bit_output_params_table) {
                    if (param_list.test_id == Bit_test_id && param_list.robot_type == (int)Manager.Robot_info.Robot_type) {
                        // Output values follow the inputs and start at slot Input_param_count + 7,
                        // so with 3 inputs, output 0 is read from slot 10. The >= 0 check skips
                        // indices made negative by a negative sign-extended input count.
                        for (int i = 0; i < param_list.output_param_names.Count && i + Input_param_count + 7 >= 0 && i + Input_param_count + 7 < Bit_param_count; i++) {
                            Parameter_name.Add(param_list.output_param_names[i]);
                            Parameter_value.Add(Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[i + Input_param_count + 7].parameter.ToString());
                        }
                    }
                }
                /* Print test results */
                Manager.Test_result_handler(Bit_test_id, Parameter_name, Parameter_value, Test_errors, Test_warnings, true);
            }
            else  // Robots with firmware earlier than signalling did not have BIT message available
            {
                // The raw slot 0 value is passed as the error code, with zero warnings and no
                // parameter lists.
                Manager.Test_result_handler(Bit_test_id, null, null, Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[0].parameter, 0, false);
            }

        }

        public override void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet) {
            // The base parse must run first so that the EEPROM_GET_STRING slots hold this packet's
            // strings before they are copied below.
            base.Analyze_incoming_eeprom_string_get_message(incoming_packet);
            Manager.Robot_info.Robot_serial_number = Response_info[(int)GlobalVariables.API_response_type.RESPONSE_EEPROM_GET_STRING].api_parameters[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number = Response_info[(int)GlobalVariables.API_response_type.RESPONSE_EEPROM_GET_STRING].api_parameters[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name = Response_info[(int)GlobalVariables.API_response_type.RESPONSE_EEPROM_GET_STRING].api_parameters[0].parameter_string;

        }
    }
}
