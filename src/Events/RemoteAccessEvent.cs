/*
 * Carries a connection state, a station name and a session id, which the constructor requires,
 * plus optional details. Omitted options default to null for the serial number, false for the
 * update flag, an empty string for the user message, and zero for both counts.
 */
namespace Server.Events
{
    public class RemoteAccessEvent : BaseEventArgs
    {
        public bool Is_connected;
        public string Station_name;
        public int Session_id;
        public string Robot_serial_number;
        public bool Is_update_setting_proccess;
        public string User_message;
        public int Eeprom_count;
        public int Recived_eeprom_index;

        public RemoteAccessEvent(bool is_connected, string station_name, int session_id, string robot_serial_number = null, bool is_update_setting_proccess = false, string user_message = "", int eeprom_count = 0, int recived_eeprom_index = 0)
        {
            Is_connected = is_connected;
            Station_name = station_name;
            Session_id = session_id;
            Robot_serial_number = robot_serial_number;
            Is_update_setting_proccess = is_update_setting_proccess;
            User_message = user_message;
            Eeprom_count = eeprom_count;
            Recived_eeprom_index = recived_eeprom_index;
        }
    }
}
