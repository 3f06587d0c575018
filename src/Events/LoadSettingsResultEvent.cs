/*
 * Carries one success flag, set by the constructor.
 */
namespace Server.Events
{
    public class LoadSettingsResultEvent : BaseEventArgs
    {
        public bool Sucess;
        public LoadSettingsResultEvent(bool sucess)
        {
            Sucess = sucess;
        }
    }
}
