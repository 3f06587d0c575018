// Stand-in for the OLE DB classes with the Jet provider (not part of the library); see
// SqliteBridge.cs. The .mdb file of the Data Source (backslashes as the code writes them) is the
// SQLite file.
using StandIn.Data;

namespace System.Data.OleDb
{
    public class OleDbConnection : BridgeConnection
    {
        protected override string Database_file(out string server_folder)
        {
            server_folder = null;
            return Connection_value("Data Source").Replace('\\', '/');
        }
    }

    public class OleDbCommand : BridgeCommand<OleDbConnection>
    {
        public OleDbCommand() { }

        public OleDbCommand(string command_text, OleDbConnection connection)
        {
            CommandText = command_text;
            Connection = connection;
        }
    }

    public class OleDbDataAdapter : BridgeDataAdapter<OleDbCommand, OleDbConnection>
    {
        public OleDbDataAdapter() { }

        public OleDbDataAdapter(OleDbCommand select_command)
        {
            SelectCommand = select_command;
        }
    }
}
