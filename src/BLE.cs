/*
 * Declares an empty public class in the Server namespace, with no members.
 */
namespace Server
{
    public class BLE
    {
    }
}
