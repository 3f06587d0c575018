/*
 * Holds a list of strings and a SoftwareVerions list, both left null by the parameterless
 * constructor until a publisher assigns them.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class ServerSettingEvent : BaseEventArgs
    {
        public List<string> Server_com_ports;
        public List<GlobalVariables.SoftwareVerions> Software_verions_table;
        public ServerSettingEvent()
        {

        }
    }
}
