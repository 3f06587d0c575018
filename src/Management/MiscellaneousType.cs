/*
 * Numbers the miscellaneous reply's subtypes from 0 to 21 with no gaps, so a subtype word can be
 * cast directly to this enum; a value above 21 still casts without error but matches no member.
 */
namespace Management
{
    /// <summary>
    /// Subtypes of the miscellaneous message. The value is the word at offset 6 of the reply.
    /// </summary>
    public enum MiscellaneousType
    {
        ds_nearby = 0,
        vb_on_off = 1,
        eeprom_param_id_number = 2,
        mainboard_current_consumption = 3,
        battery_current_calibration = 4,
        mow_configuration = 5,
        drive_configuration = 6,
        bluetooth_mainboard_serial_number = 7,
        bluetooth_device_name = 8,
        bluetooth_test = 9,
        bluetooth_final_test = 10,
        battery_current = 11,
        zones_information = 12,
        bluetooth_robot_mac_address = 13,
        robot_state = 14,
        eeprom_params_check_default = 15,
        rom_memory_partition_crc = 16,
        menu_place_id_get = 17,
        inactive_time_set = 18,
        coprocessor_get_wire_history_frequencies_table = 19,
        coprocessor_get_settings = 20,
        coprocessor_get_version = 21,
    }
}
