using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Server
{
    /// <summary>
    /// Conversions between the robot's byte layout and PC values. Multi-byte values are
    /// big-endian.
    /// </summary>
    public static class GlobalFunctions
    {
        #region Packet
        /// <summary>
        /// The low byte of the sum of the bytes before the checksum, inverted. The length counts
        /// the checksum itself, so length - 1 bytes are summed.
        /// </summary>
        public static byte Check_sum(byte[] packet, int length)
        {
            int sum = 0;
            for (int i = 0; i < length - 1; i++)
                sum += packet[i];
            return (byte)~sum;
        }
        #endregion

        #region Byte conversions
        public static ushort Convert_byte_array_to_ushort_value(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        public static uint Convert_byte_array_to_ulong_value(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        public static int Convert_byte_array_to_slong_value(byte[] data, int offset)
        {
            return Convert_ulong_to_slong(Convert_byte_array_to_ulong_value(data, offset));
        }

        public static short Convert_ushort_to_short(ushort value)
        {
            return unchecked((short)value);
        }

        public static int Convert_ulong_to_slong(uint value)
        {
            return unchecked((int)value);
        }

        public static sbyte Convert_ubyte_to_sbyte(byte value)
        {
            return unchecked((sbyte)value);
        }

        public static byte[] Convert_short_value_to_byte_array(short value)
        {
            return new byte[2] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// The low 32 bits of the value.
        /// </summary>
        public static byte[] Convert_long_value_to_byte_array(long value)
        {
            return new byte[4] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
        #endregion

        #region Date and time
        /// <summary>
        /// The robot keeps a date as year (high word), month and day (one byte each).
        /// </summary>
        public static string Convert_date_robot_to_pc(long date)
        {
            return string.Format("{0:00}/{1:00}/{2:0000}", date & 0xFF, (date >> 8) & 0xFF, (date >> 16) & 0xFFFF);
        }

        /// <summary>
        /// Minutes from midnight, shown in the clock the user chose.
        /// </summary>
        public static string Convert_time_minutes_robot_to_pc(long minutes)
        {
            string format = Properties.Settings.Default.time_format_twelve_hours ? "hh:mm tt" : "HH:mm";
            return DateTime.MinValue.AddMinutes(minutes).ToString(format, CultureInfo.InvariantCulture);
        }
        #endregion

        #region EEPROM and tables
        /// <summary>
        /// The cached value of a parameter, or -1 when the robot has not returned it.
        /// </summary>
        public static long Get_eeprom_value_by_id(int parameter_id, List<GlobalVariables.APIEepromParameterType> eeprom_param_values, bool is_unsigned)
        {
            GlobalVariables.APIEepromParameterType eeprom_param = eeprom_param_values.Find(param => param.parameter_id == parameter_id);
            if (eeprom_param == null)
                return -1L;
            return is_unsigned ? eeprom_param.parameter_value & 0xFFFFFFFFL : eeprom_param.parameter_value;
        }

        public static DataTable Get_table_with_columns(string[] columns)
        {
            DataTable table = new DataTable();
            if (columns != null)
            {
                foreach (string column in columns)
                    table.Columns.Add(column);
            }
            return table;
        }
        #endregion
    }
}
