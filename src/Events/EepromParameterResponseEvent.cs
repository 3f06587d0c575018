/*
 * Carries the index, integer value and name of one parameter.
 */
namespace Server.Events
{
    public class EepromParameterResponseEvent : BaseEventArgs
    {
        public int Param_index;
        public int Param_value;
        public string Param_name;

        public EepromParameterResponseEvent(int param_index, int param_value, string param_name)
        {
            Param_index = param_index;
            Param_value = param_value;
            Param_name = param_name;
        }
    }
}
