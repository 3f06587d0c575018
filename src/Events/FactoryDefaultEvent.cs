/*
 * Carries a success flag, a message and a FactoryDefaultType value, all set once by the
 * constructor.
 */
namespace Server.Events
{
    public class FactoryDefaultEvent : BaseEventArgs
    {
     

        public bool Success;
        public string Message;
        public GlobalVariables.FactoryDefaultType Factory_default_type;


        public FactoryDefaultEvent(bool success , string message , GlobalVariables.FactoryDefaultType factory_default_type)
        {
            Success = success;
            Message = message;
            Factory_default_type = factory_default_type;
        }
    }
}
