/*
 * Carries a list of parameter values with its response info. All_params_returned is a nullable
 * flag that the caller must supply, while All_params_requested and Get_settings_init default to
 * false when omitted. Both lists are kept by reference as passed.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class EepromParametersResponseEvent : BaseEventArgs
    {
        public bool Get_settings_init;
        public List<GlobalVariables.ResponseInfoType> Response_info;
        public List<GlobalVariables.APIEepromParameterType> Eeprom_param_values;
        public bool? All_params_returned;
        public bool All_params_requested;
        public EepromParametersResponseEvent(List<GlobalVariables.ResponseInfoType> response_info, List<GlobalVariables.APIEepromParameterType> eeprom_param_values, bool? all_params_returned, bool all_params_requested = false , bool get_settings_init = false)
        {
            Response_info = response_info;
            Eeprom_param_values = eeprom_param_values;
            All_params_returned = all_params_returned;
            All_params_requested = all_params_requested;
            Get_settings_init = get_settings_init;

        }
    }
}
