namespace Server.Interfaces
{
    /// <summary>
    /// A robot command protocol that can look for its robot on a port.
    /// </summary>
    public interface IRobotAPI : IDeviceType
    {
        GlobalVariables.RobotType Find_robot(string port);
    }
}
