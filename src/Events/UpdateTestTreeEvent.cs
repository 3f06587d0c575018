/*
 * Carries a test tree with three flags. When omitted, Is_update and Is_calibration default to
 * false and Is_test defaults to true.
 */
namespace Server.Events
{
    public class UpdateTestTreeEvent : BaseEventArgs
    {

        public GlobalVariables.TestTreeType Test_tree;

        public bool Is_update;


        public bool Is_test;

        public bool Is_calibration;



        public UpdateTestTreeEvent(GlobalVariables.TestTreeType test_tree, bool is_update = false,bool is_test = true, bool is_calibration = false)
        {
            Test_tree = test_tree;
            Is_update = is_update;
            Is_calibration = is_calibration;
            Is_test = is_test;
        }
    }
}
