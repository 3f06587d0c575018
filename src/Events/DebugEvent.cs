/*
 * Carries raw debug text with its info value, a title flag and its own Time_stamp, which is
 * separate from the inherited Publish_time.
 */
using System;

namespace Server.Events
{
    public class DebugEvent : BaseEventArgs
    {
        public string Debug_raw_data;
        public GlobalVariables.DebugInfoType Debug_info;
        public DateTime Time_stamp;
        public bool Is_title;

        public DebugEvent(string debug_raw_data, GlobalVariables.DebugInfoType debug_info, DateTime time_stamp, bool  is_title)
        {
            Debug_raw_data = debug_raw_data;
            Debug_info = debug_info;
            Time_stamp = time_stamp;
            Is_title = is_title;
        }
    }
}
