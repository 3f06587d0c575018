/*
 * Decodes reply packets from the robot into the shared Response_info table. For built-in test
 * replies it also builds a name and value report and hands it to Manager.Test_result_handler. Each
 * handler looks up its message's slot with Manager.Get_robot_api_message_id and writes fields read
 * from fixed byte offsets. The bit and miscellaneous handlers read their first field at offset 6,
 * and the miscellaneous handler uses that field to choose the layout of the rest of the packet.
 * Nothing is cleared before writing, so any api_parameters entry a reply does not touch keeps its
 * value from an earlier reply.
 */
using System;
using System.Collections.Generic;
using Management;

namespace Server 
{
    public partial class RsAPI : RobotAPI 
    {
        #region INCOMING MESSAGE HANDLERS
        #region Bit Incoming Packet Handler
        /// <summary>
        /// Stores the word at offset 6 in parameter 0. On robot configurations 3 and above it then
        /// unpacks a list of words starting at offset 8 and builds a labelled test report. On older
        /// configurations it reports only that first word as the error value, with no warnings and
        /// no lists.
        /// </summary>
        public override void Analyze_incoming_bit_message(byte[] incoming_packet)
        {
            // Parameter 0 is filled for every configuration, and the older branch below reports it
            // as the error value.
            Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[0].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);

            if (Manager.Robot_info.Robot_configuration >= 3)
            {
                // The first word of the list is its own length field. It is also copied into
                // parameter 1 and read back below as the output parameter count.
                int output_parameters_count = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                // Runs count + 1 times because the count word itself is copied too: for a count of
                // 10 it copies the words at offsets 8, 10, ..., 28 into parameters 1 to 11. The
                // other two tests stop early when the parameter array or the packet runs out, so a
                // short packet leaves the remaining parameters holding older values.
                for (int i = 0;
                     i <= output_parameters_count
                     && i + 1 < Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters.Length
                     && 8 + (i * 2) + 1 < incoming_packet.Length;
                     i++)
                {
                    Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[i + 1].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8 + (i * 2)));
                }

                // Layout after the copy: parameter 1 is the output count and 2 the input count.
                // Parameters 3 and 4 are the high and low halves of the error mask, and 5 and 6
                // the same for warnings. Input values follow from 7 on, then output values.
                long Number_of_output_parameters = Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[1].parameter;
                long Number_of_input_parameters = Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[2].parameter;
                // Each half is masked to 16 bits before joining, so a half stored as a negative
                // value adds only its bit pattern. With 0x0001 and -1 the result is (1 << 16) |
                // 0xFFFF = 0x1FFFF.
                long test_Errors = ((Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[3].parameter & 0xFFFF) << 16) | (Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[4].parameter & 0xFFFF);
                long test_Warnings = ((Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[5].parameter & 0xFFFF) << 16) | (Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[6].parameter & 0xFFFF);
                // The two lists run in parallel: entry n of the names list labels entry n of the
                // results list, so every Add to one must be matched by an Add to the other.
                List<string> test_result_params = new List<string>();
                List<string> test_result_results = new List<string>();

                test_result_params.Add("Number of output parameters");
                test_result_params.Add("Number of input parameters");
                test_result_params.Add("Test Errors");
                test_result_params.Add("Test Warnings");
                test_result_results.Add(Number_of_output_parameters.ToString());
                test_result_results.Add(Number_of_input_parameters.ToString());
                // Masks are shown in hex with an upper-case 0X prefix, so 0x1FFFF becomes
                // "0X1FFFF".
                test_result_results.Add(String.Format("0X{0:X}", test_Errors));
                test_result_results.Add(String.Format("0X{0:X}", test_Warnings));
                // Labels come from tables keyed by test id and robot type. Every matching entry
                // appends its own rows, and with no match the report holds only the four summary
                // rows above.
                foreach (GlobalVariables.BitTestInputParam input_param in GlobalVariables.Bit_input_params_table)
                {
                    if (input_param.test_id == Bit_test_id
                        && input_param.robot_type == (int)Manager.Robot_info.Robot_type)
                    {
                        // Input values sit at parameters 7, 8, and so on, while their names come
                        // from input_params starting at index 1, so index 0 of that list is not
                        // used here. A zero or negative input count adds no rows.
                        for (int index = 0;
                             index < Number_of_input_parameters
                             && 7 + index < Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters.Length;
                             index++)
                        {
                            test_result_params.Add(input_param.input_params[index + 1].param_name);
                            test_result_results.Add(Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[7 + index].parameter.ToString());
                        }
                    }
                }
                // Output rows are appended after all input rows, matching the parameter order,
                // where outputs follow the inputs.
                foreach (GlobalVariables.BitTestOutputParam output_param in GlobalVariables.Bit_output_params_table)
                {
                    if (output_param.test_id == Bit_test_id
                        && output_param.robot_type == (int)Manager.Robot_info.Robot_type)
                    {
                        // Output values follow directly after the inputs, so with 2 inputs they
                        // start at parameter 9. The >= 0 test keeps a negative input count from
                        // producing a negative index. The loop stops at whichever ends first, the
                        // name list or the parameter array.
                        for (int index = 0;
                             index < output_param.output_param_names.Count
                             && index + Number_of_input_parameters + 7 >= 0
                             && index + Number_of_input_parameters + 7 < Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters.Length;
                             index++)
                        {
                            test_result_params.Add(output_param.output_param_names[index]);
                            test_result_results.Add(Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[index + Number_of_input_parameters + 7].parameter.ToString());
                        }
                    }
                }
                // The true flag marks the detailed form: the label and value lists plus the
                // combined error and warning masks.
                Manager.Test_result_handler(Bit_test_id, test_result_params, test_result_results, test_Errors, test_Warnings, true);
            }
            else
            {
                // Older configurations send no list, so the handler gets null lists, the offset-6
                // word as the error value and zero warnings.
                Manager.Test_result_handler(Bit_test_id, null, null, Response_info[Manager.Get_robot_api_message_id("bit")].api_parameters[0].parameter, 0, false);
            }
        }
        #endregion

        #region EEPROM_String_Get incoming packet
        /// <summary>
        /// Lets the base handler fill the eeprom_string_get slot, then copies three of its strings
        /// into Manager.Robot_info so other code can read them from there.
        /// </summary>
        public override void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            // This call must run first, because it fills the eeprom_string_get entry. Reading the
            // strings before it would pick up the values from the previous reply.
            base.Analyze_incoming_eeprom_string_get_message(incoming_packet);
            // Index mapping: string 1 goes to the robot serial number, string 2 to the mainboard
            // serial number and string 0 to the mainboard version name.
            Manager.Robot_info.Robot_serial_number = Response_info[Manager.Get_robot_api_message_id("eeprom_string_get")].api_parameters[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number = Response_info[Manager.Get_robot_api_message_id("eeprom_string_get")].api_parameters[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name = Response_info[Manager.Get_robot_api_message_id("eeprom_string_get")].api_parameters[0].parameter_string;
        }
        #endregion

        #region Miscellaneous Incoming Packet Handler
        /// <summary>
        /// The word at offset 6 selects the subtype, and each case reads its own fixed layout from
        /// offset 8 onward into parameters 1 and up. The numeric value of parameter 0 always holds
        /// the subtype number. A subtype with no case updates only parameter 0.
        /// </summary>
        public override void Analyze_incoming_miscellaneous_message(byte[] incoming_packet)
        {
            // The raw word is cast to the enum without a range check, so a value with no matching
            // member falls through the switch untouched.
            MiscellaneousType miscellaneous_type = (MiscellaneousType)GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);

            // Stored before the switch so that readers of the slot can tell which layout the other
            // parameters follow.
            Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[0].parameter = (int)miscellaneous_type;
            switch (miscellaneous_type)
            {
                case MiscellaneousType.ds_nearby:
                    // Cases that read a single byte at offset 8 store it as-is in parameter 1, as
                    // a value from 0 to 255.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    break;
                case MiscellaneousType.vb_on_off:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[0].parameter = (int)miscellaneous_type;
                    break;
                case MiscellaneousType.eeprom_param_id_number:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10);
                    break;
                case MiscellaneousType.mainboard_current_consumption:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    break;
                case MiscellaneousType.battery_current_calibration:
                    // Calibration values go through Convert_ushort_to_short, unlike the unsigned
                    // counts and ids elsewhere in this switch.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10));
                    break;
                case MiscellaneousType.mow_configuration:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    // The word here starts at the odd offset 9, right after the one-byte field at
                    // 8, and spans bytes 9 and 10, with byte 11 after it. Fields are packed with
                    // no padding between them.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = incoming_packet[11];
                    break;
                case MiscellaneousType.drive_configuration:
                    // Packed layout: words at 8 and 10, one byte at 12, then a word spanning bytes
                    // 13 and 14.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = incoming_packet[12];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[4].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 13));
                    break;
                case MiscellaneousType.bluetooth_mainboard_serial_number:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    break;
                case MiscellaneousType.bluetooth_device_name:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    break;
                case MiscellaneousType.bluetooth_test:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    // The string is reset first because the loop below appends to it; without the
                    // reset, the text from the previous reply would stay in front.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter_string = String.Empty;
                    // Reads twelve bytes, offsets 9 through 20, turning each byte into the
                    // character with the same code, so this case needs a packet of at least 21
                    // bytes.
                    for (int index = 0; index <= 11; index++)
                    {
                        Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter_string += Convert.ToChar(incoming_packet[9 + index]).ToString();
                    }
                    break;
                case MiscellaneousType.bluetooth_final_test:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    break;
                case MiscellaneousType.battery_current:
                    // The packet order differs from the parameter order: the words at offsets 8,
                    // 10, 12 and 14 go to parameters 2, 1, 4 and 3, so each pair is swapped.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[4].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 12));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 14));
                    break;
                case MiscellaneousType.zones_information:
                    // Fifteen single bytes at offsets 8 to 22 fill parameters 1 to 15 in order.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = incoming_packet[9];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = incoming_packet[10];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[4].parameter = incoming_packet[11];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[5].parameter = incoming_packet[12];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[6].parameter = incoming_packet[13];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[7].parameter = incoming_packet[14];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[8].parameter = incoming_packet[15];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[9].parameter = incoming_packet[16];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[10].parameter = incoming_packet[17];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[11].parameter = incoming_packet[18];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[12].parameter = incoming_packet[19];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[13].parameter = incoming_packet[20];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[14].parameter = incoming_packet[21];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[15].parameter = incoming_packet[22];
                    // Eight wider fields start four bytes apart, at offsets 23 to 51, and
                    // alternate between two groups. Offsets 23, 31, 39 and 47 feed parameters 16
                    // to 19, and offsets 27, 35, 43 and 51 feed parameters 20 to 23. Each result
                    // is cast to int before storing.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[16].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 23);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[17].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 31);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[19].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 47);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[18].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 39);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[20].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 27);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[21].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 35);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[22].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 43);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[23].parameter = (int)GlobalFunctions.Convert_byte_array_to_ulong_value(incoming_packet, 51);
                    // After the wide fields, bytes 55 to 69 fill parameters 24 to 38 one to one.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[24].parameter = incoming_packet[55];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[25].parameter = incoming_packet[56];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[26].parameter = incoming_packet[57];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[27].parameter = incoming_packet[58];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[28].parameter = incoming_packet[59];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[29].parameter = incoming_packet[60];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[30].parameter = incoming_packet[61];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[31].parameter = incoming_packet[62];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[32].parameter = incoming_packet[63];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[33].parameter = incoming_packet[64];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[34].parameter = incoming_packet[65];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[35].parameter = incoming_packet[66];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[36].parameter = incoming_packet[67];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[37].parameter = incoming_packet[68];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[38].parameter = incoming_packet[69];
                    // Byte 70 is a flag byte: bits 0 to 6 become parameters 39 to 45, each 0 or 1,
                    // and bit 7 is not read. For 0x05 this gives 1, 0, 1 and then zeros.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[39].parameter = incoming_packet[70] & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[40].parameter = (incoming_packet[70] >> 1) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[41].parameter = (incoming_packet[70] >> 2) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[42].parameter = (incoming_packet[70] >> 3) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[43].parameter = (incoming_packet[70] >> 4) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[44].parameter = (incoming_packet[70] >> 5) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[45].parameter = (incoming_packet[70] >> 6) & 0x01;
                    // A word at 71 and single bytes at 73 to 75 end the layout, so this case reads
                    // up to offset 75 and needs a packet of at least 76 bytes.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[46].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 71);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[47].parameter = incoming_packet[73];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[48].parameter = incoming_packet[74];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[49].parameter = incoming_packet[75];
                    break;
                case MiscellaneousType.bluetooth_robot_mac_address:
                    // Reset before appending, as in the bluetooth_test case. The text goes into
                    // parameter 0's string, so the subtype number in parameter 0 stays as it is.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[0].parameter_string = String.Empty;
                    // Twelve bytes, offsets 8 to 19, each turned into the character with the same
                    // code.
                    for (int index = 0; index <= 11; index++)
                    {
                        Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[0].parameter_string += Convert.ToChar(incoming_packet[8 + index]).ToString();
                    }
                    break;
                case MiscellaneousType.robot_state:
                    // Byte 8 splits into a two-bit field in bits 0 and 1 (value 0 to 3) and six
                    // one-bit flags in bits 2 to 7 for parameters 2 to 7. For 0xB6 this gives 2,
                    // then 1, 0, 1, 1, 0, 1.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8] & 0x03;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = (incoming_packet[8] >> 2) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = (incoming_packet[8] >> 3) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[4].parameter = (incoming_packet[8] >> 4) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[5].parameter = (incoming_packet[8] >> 5) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[6].parameter = (incoming_packet[8] >> 6) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[7].parameter = (incoming_packet[8] >> 7) & 0x01;
                    // Byte 9 holds a three-bit field in bits 0 to 2 (0 to 7) and a two-bit field
                    // in bits 3 and 4 (0 to 3). Bits 5 to 7 are not read.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[9].parameter = incoming_packet[9] & 0x07;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[10].parameter = (incoming_packet[9] >> 3) & 0x03;
                    // Parameter 11 takes the whole of byte 10, including bit 7, and that bit is
                    // also copied on its own into parameter 8. For 0x85, parameter 11 is 133 and
                    // parameter 8 is 1.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[11].parameter = incoming_packet[10];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[8].parameter = (incoming_packet[10] >> 7) & 0x01;
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[12].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 11);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[13].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 13);
                    break;
                case MiscellaneousType.eeprom_params_check_default:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    break;
                case MiscellaneousType.rom_memory_partition_crc:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10);
                    break;
                case MiscellaneousType.menu_place_id_get:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    break;
                case MiscellaneousType.inactive_time_set:
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    break;
                case MiscellaneousType.coprocessor_get_wire_history_frequencies_table:
                    // Decoding happens only when byte 1 is above 40; otherwise parameters 1 and up
                    // keep the values of an earlier reply.
                    if (incoming_packet[1] > 40)
                    {
                        // The loop steps over even offsets from 0 up to loops inclusive and stores
                        // one word per step in parameter index/2 + 1. With byte 1 equal to 49,
                        // loops is 40, so 21 words at offsets 8 to 48 go to parameters 1 to 21.
                        // The loop also stops if the second byte of a word would lie past the
                        // packet or the parameter array is full.
                        int loops = incoming_packet[1] - 9;
                        for (int index = 0;
                             index <= loops
                             && 8 + index + 1 < incoming_packet.Length
                             && (index / 2) + 1 < Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters.Length;
                             index += 2)
                        {
                            Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[(index / 2) + 1].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8 + index));
                        }
                    }
                    break;
                case MiscellaneousType.coprocessor_get_settings:
                    // Packed settings layout: one byte at 8, unsigned words at 9 and 11, then
                    // three words at 13, 15 and 17 passed through Convert_ushort_to_short. The
                    // last word ends at byte 18.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = incoming_packet[8];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 9);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 11);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[4].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 13));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[5].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 15));
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[6].parameter = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 17));
                    break;
                case MiscellaneousType.coprocessor_get_version:
                    // A word at offset 8 is followed by two single bytes at 10 and 11.
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[1].parameter = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[2].parameter = incoming_packet[10];
                    Response_info[Manager.Get_robot_api_message_id("miscellaneous")].api_parameters[3].parameter = incoming_packet[11];
                    break;
            }
        }
        #endregion
        #endregion
    }
}
