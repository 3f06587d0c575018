/*
 * Carries a test, a message for the user and optional dialog details. The image path defaults to
 * null, and the two button fields default to the Ok and Cancel DialogsUserButton values.
 */
using Server;


namespace Server.Events
{
    public class TestResultEvent : BaseEventArgs
    {

        public string User_message;

        public string Image_path;

        public GlobalVariables.DialogsUserButton Ok_button_text;

        public GlobalVariables.DialogsUserButton Cancel_button_text;

        public GlobalVariables.TestType Test;




        public TestResultEvent(GlobalVariables.TestType test , string user_message, string image_path = null, GlobalVariables.DialogsUserButton ok_button_text = GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton  cancel_button_text = GlobalVariables.DialogsUserButton.Cancel, bool is_diagnostic_test = false , bool is_diagnostic_calibration = false )
        {
            Test = test;
            User_message = user_message;
            Image_path = image_path;
            Ok_button_text = ok_button_text;
            Cancel_button_text = cancel_button_text;





        }
    }
}
