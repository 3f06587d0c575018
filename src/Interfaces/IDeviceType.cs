namespace Server.Interfaces
{
    /// <summary>
    /// A device kind that moves messages in both directions.
    /// </summary>
    public interface IDeviceType
    {
        void Incoming_communication_handler();
        void Outgoing_communication_handler();
    }
}
