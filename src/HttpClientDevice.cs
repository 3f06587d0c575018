using System;
using System.Net;
using System.Threading;

namespace Server
{
    /// <summary>
    /// The HTTP link. Each written packet is posted to the robot's address (a user setting), and
    /// the reply body's bytes land in the ring.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        private static HttpClientDevice instance;

        public static HttpClientDevice Instance(ref AutoResetEvent incoming_byte_auto_reset_event)
        {
            if (instance == null)
                instance = new HttpClientDevice();
            // The new API's reader starts at the ring's beginning, so the ring starts anew too.
            instance.Receive_buffer_cyclic_index = 0;
            incoming_byte_auto_reset_event = instance.Incoming_byte_auto_reset_event;
            return instance;
        }

        public override bool Update_port_parameters(string port, GlobalVariables.RobotType robot_type)
        {
            return true;
        }

        public override bool Open(int max_retries, bool show_message)
        {
            return true;
        }

        public override void Close(string caller) { }

        public override bool Is_open()
        {
            return true;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Communication_port = Properties.Settings.Default.Robot_http_address;
            byte[] packet = new byte[count];
            Array.Copy(buffer, offset, packet, 0, count);
            try
            {
                using (WebClient web_client = new WebClient())
                {
                    byte[] reply = web_client.UploadData((string)Communication_port, packet);
                    Add_incoming_bytes(reply, reply.Length);
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "HttpClientDevice.Write");
            }
        }

        public override void Discard_in_buffer() { }
    }
}
