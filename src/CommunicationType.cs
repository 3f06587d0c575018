using System.Collections.Generic;
using System.Threading;

namespace Server
{
    /// <summary>
    /// A link to the robot. Received bytes go into a ring of MAX_INCOMING_BUFFER_SIZE bytes;
    /// Receive_buffer_cyclic_index is the next write position, and the event is set on new bytes.
    /// </summary>
    public abstract class CommunicationType
    {
        public byte[] Incomming_buffer = new byte[GlobalVariables.MAX_INCOMING_BUFFER_SIZE];
        public volatile int Receive_buffer_cyclic_index = 0;
        public AutoResetEvent Incoming_byte_auto_reset_event = new AutoResetEvent(false);
        public object Communication_port;
        /// <summary>
        /// Milliseconds Find_robot waits for the configuration reply.
        /// </summary>
        public int Robot_get_configuration_wait_time = 1000;
        public List<string> Locked_comports = new List<string>();

        public abstract bool Open(int max_retries, bool show_message);
        public abstract void Close(string caller);
        public abstract bool Is_open();
        public abstract void Write(byte[] buffer, int offset, int count);
        public abstract void Discard_in_buffer();
        public abstract bool Update_port_parameters(string port, GlobalVariables.RobotType robot_type);

        public void Add_new_locked_comport(string port)
        {
            if (!Locked_comports.Contains(port))
                Locked_comports.Add(port);
        }

        protected void Add_incoming_bytes(byte[] buffer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Incomming_buffer[Receive_buffer_cyclic_index] = buffer[i];
                Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % GlobalVariables.MAX_INCOMING_BUFFER_SIZE;
            }
            if (count > 0)
                Incoming_byte_auto_reset_event.Set();
        }
    }
}
