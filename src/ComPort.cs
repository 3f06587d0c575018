using System;
using System.IO.Ports;
using System.Threading;

namespace Server
{
    /// <summary>
    /// The serial link. A reader thread of its own fills the ring, since Mono raises no
    /// DataReceived event.
    /// </summary>
    public class ComPort : CommunicationType
    {
        private static ComPort instance;
        private readonly SerialPort serial_port = new SerialPort();
        private Thread reader_thread;

        /// <summary>
        /// One device for all robot APIs; the caller's event field gets the device's own event.
        /// </summary>
        public static ComPort Instance(ref AutoResetEvent incoming_byte_auto_reset_event)
        {
            if (instance == null)
                instance = new ComPort();
            // The new API's reader starts at the ring's beginning, so the ring starts anew too.
            instance.Receive_buffer_cyclic_index = 0;
            incoming_byte_auto_reset_event = instance.Incoming_byte_auto_reset_event;
            return instance;
        }

        /// <summary>
        /// RS robots talk at 115200 baud, RC robots at 38400.
        /// </summary>
        public override bool Update_port_parameters(string port, GlobalVariables.RobotType robot_type)
        {
            if (serial_port.IsOpen)
                Close("Update_port_parameters");
            serial_port.PortName = port;
            serial_port.BaudRate = robot_type == GlobalVariables.RobotType.RC_robot ? 38400 : 115200;
            serial_port.ReadTimeout = 100;
            Communication_port = port;
            return true;
        }

        public override bool Open(int max_retries, bool show_message)
        {
            for (int i = 0; i < max_retries && !serial_port.IsOpen; i++)
            {
                try
                {
                    serial_port.Open();
                }
                catch (UnauthorizedAccessException)
                {
                    // Find_robot records a port that denies access as locked.
                    throw;
                }
                catch (Exception ex)
                {
                    Manager.Catch_exception(ex, "Open");
                    Thread.Sleep(100);
                }
            }
            if (serial_port.IsOpen && (reader_thread == null || !reader_thread.IsAlive))
            {
                reader_thread = new Thread(Read_port) { IsBackground = true, Name = "ComPort reader thread" };
                reader_thread.Start();
            }
            return serial_port.IsOpen;
        }

        private void Read_port()
        {
            byte[] buffer = new byte[256];
            while (serial_port.IsOpen)
            {
                try
                {
                    Add_incoming_bytes(buffer, serial_port.Read(buffer, 0, buffer.Length));
                }
                catch (TimeoutException) { }
                catch (Exception)
                {
                    break;
                }
            }
        }

        public override void Close(string caller)
        {
            try
            {
                serial_port.Close();
                if (reader_thread != null)
                    reader_thread.Join(1000);
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, caller);
            }
        }

        public override bool Is_open()
        {
            return serial_port.IsOpen;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            serial_port.Write(buffer, offset, count);
        }

        public override void Discard_in_buffer()
        {
            if (serial_port.IsOpen)
                serial_port.DiscardInBuffer();
        }
    }
}
