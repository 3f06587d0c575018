/*
 * Adds no members, so handlers get only the inherited Publish_time.
 */
namespace Server.Events
{
    public class RobotResponseEvent : BaseEventArgs
    {
    }
}
