/*
 * Reports a robot type together with a connection type, which defaults to Serial_port when the
 * caller leaves it out.
 */
namespace Server.Events
{
    public class ConnectedRobotChangeEvent : BaseEventArgs
    {
        public GlobalVariables.RobotType Robot_type;

        public GlobalVariables.ConnectionType Communication_type;



        public ConnectedRobotChangeEvent(GlobalVariables.RobotType robot_type, GlobalVariables.ConnectionType communication_type = GlobalVariables.ConnectionType.Serial_port)
        {
            Robot_type = robot_type;
            Communication_type = communication_type;
        }
    }
}
