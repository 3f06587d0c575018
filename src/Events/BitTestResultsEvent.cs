/*
 * Carries output names and values plus a pass flag. The error and warning lists start empty rather
 * than null, so code can add messages right after construction.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class BitTestResultsEvent : BaseEventArgs
    {

        public List<string> Output_names;

        public List<string> Output_values;

        public List<string> Errors_messages;

        public List<string> Warnings_messages;

        public bool Test_pass;

        public BitTestResultsEvent(List<string> output_names, List<string> output_values, bool test_pass
            )
        {
            Output_names = output_names;
            Output_values = output_values;
            Errors_messages = new List<string>();
            Warnings_messages = new List<string>();
            Test_pass = test_pass;
        }
	 


    }
}
