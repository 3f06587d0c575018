/*
 * Carries a response-info list and a dictionary from string keys to int values to event handlers.
 * The constructor stores the caller's references, so later changes to those collections show
 * through.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class AnalogDataResponseEvent : BaseEventArgs
    {
        public List<GlobalVariables.ResponseInfoType> Response_info;
        public Dictionary<string, int> Analog_data_dictionary;
        public AnalogDataResponseEvent(List<GlobalVariables.ResponseInfoType> response_info, Dictionary<string, int> analog_data_dictionary)
        {
            Response_info = response_info;
            Analog_data_dictionary = analog_data_dictionary;


        }
    }
}
