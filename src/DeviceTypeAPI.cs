/*
 * Abstract base implementing IDeviceType that records a connection and device type at construction
 * and leaves incoming and outgoing communication handling to subclasses.
 */
using Server.Interfaces;

namespace Server
{
    public abstract class DeviceTypeAPI : IDeviceType
    {
        public GlobalVariables.DeviceType Device_type;
        public GlobalVariables.ConnectionType Connection_type;

        

        /// <summary>
        /// When callers pass only the connection type, the device type defaults to Robot.
        /// </summary>
        public DeviceTypeAPI(GlobalVariables.ConnectionType connection_type, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            Connection_type = connection_type;
            Device_type = device_type;
        }

        public abstract void Incoming_communication_handler();
        public abstract void Outgoing_communication_handler();

    }
}
