/*
 * Runs the library end to end from the console. It subscribes to published events and seeds the
 * reference tables. It then finds an RS robot on the serial port in args[0], reads its strings and
 * parameters, sends a BIT request and reads the battery history. Finally it closes the link and
 * stores the robot serial in the database under args[1]. Replies are awaited either by polling a
 * field or by waiting on the API's parameter event; both give up after about two seconds and carry
 * on without an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Server;
using Server.API;
using Server.Events;

namespace Example
{
    /// <summary>
    /// Connects to an RS robot on the serial port given as the first argument, reads and writes a
    /// little of it, then stores and reads back a row in the SQL Server database whose server
    /// folder is the second argument.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Returns 1 when Find_robot reports no robot and 0 after the database step; args[0] and
        /// args[1] are indexed without a length check, so both arguments are required.
        /// </summary>
        static int Main(string[] args)
        {
            Manager.Event_published += (sender, e) =>
            {
                // A BIT event with null output names is the stopped-test form that
                // Manager.Stop_test_by_system_failure publishes, so the result branch must check
                // Output_names before the stopped branch can catch the rest.
                if (e is UserNotificationEvent notification)
                    Console.WriteLine("Notification: " + notification.Robot_message + notification.Robot_system_failure + notification.Robot_stop_reson);
                else if (e is BitTestResultsEvent result && result.Output_names != null)
                    Console.WriteLine("BIT result: " + (result.Test_pass ? "pass" : "fail") + ", " + string.Join(", ", result.Output_names.Zip(result.Output_values, (name, value) => name + " = " + value)));
                else if (e is BitTestResultsEvent stopped)
                    Console.WriteLine("Test stopped: " + string.Join(", ", stopped.Errors_messages));
            };
            // Reference data a caller loads, for example from its database.
            GlobalVariables.Robot_user_messages.Add(new GlobalVariables.RobotUserMessageType() { Message_type = GlobalVariables.RobotMessageType.System_failure, Robot_type = GlobalVariables.RobotType.RS_robot, Message_id = 7, Message = "Wire signal lost" });
            GlobalVariables.Bit_output_params_table.Add(new GlobalVariables.BitTestOutputParam() { test_id = 0, robot_type = 1, output_param_names = { "Sum" } });

            RsAPI robot = new RsAPI(GlobalVariables.ConnectionType.Serial_port);
            GlobalVariables.RobotType robot_type = robot.Find_robot(args[0]);
            // Printed before the None check, so a failed search still shows the configuration and
            // release ids, which RobotInfo starts at 0.
            Console.WriteLine("Robot: " + robot_type + ", configuration " + Manager.Robot_info.Software_configuration_id + ", release " + Manager.Robot_info.Software_release_id);
            if (robot_type == GlobalVariables.RobotType.None)
                return 1;

            for (int string_id = 0; string_id < 3; string_id++)
            {
                robot.Robot_get_eeprom_string(string_id);
                // Wait gives up after about two seconds without reporting it, so a missing string
                // reply simply lets the loop move on.
                Wait(() => robot.Received_string_id == string_id);
            }
            Console.WriteLine("Robot serial " + Manager.Robot_info.Robot_serial_number + ", mainboard serial " + Manager.Robot_info.Mainboard_serial_number);

            robot.Robot_set_eeprom_param(60, 1234, true);
            Console.WriteLine("Parameter 60 read back: " + Read_parameter(robot, 60));

            robot.Robot_get_user_messages();
            robot.Robot_packet_send(robot.Robot_prepare_packet_to_send((int)RsAPI.ApiMessageId.bit, 0, 0, new List<byte>() { 1, 6 }));
            Thread.Sleep(1000);

            foreach (int first_id in new[] { 32, 117, 107, 131, 97 })
                for (int id = first_id; id < first_id + RobotAPI.BATTERY_RUN_TIME_HISTORY_SIZE; id++)
                    Read_parameter(robot, id);
            Console.WriteLine("Battery run-time log:");
            foreach (DataRow row in robot.Get_battery_run_time_log_table().Rows)
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            robot.Robot_communication_device.Close("Example");

            SqlAPI database = new SqlAPI() { database_path = args[1], database_initial = "Service" };
            database.Run_query("CREATE TABLE Robots (id INTEGER PRIMARY KEY, serial varchar(max))");
            database.Add_row("Robots", new[] { "serial" }, new[] { Manager.Robot_info.Robot_serial_number });
            string id_stored = database.Get_identity("Robots", "id");
            Console.WriteLine("Database row " + id_stored + ": " + database.Get_value("Robots", "id", id_stored, "serial"));
            return 0;
        }

        /// <summary>
        /// Reset comes first so that a signal left from an earlier reply cannot end the wait early;
        /// on a 2000 ms timeout the shared static value from the previous reply is returned
        /// unchanged.
        /// </summary>
        static long Read_parameter(RobotAPI robot, int id)
        {
            robot.Eeprom_params_received.Reset();
            robot.Robot_get_eeprom_param(id);
            robot.Eeprom_params_received.WaitOne(2000);
            return RobotAPI.Requested_eeprom_param_value;
        }

        /// <summary>
        /// Polls at most 100 times, 20 ms apart (about two seconds), and returns the same way
        /// whether or not the condition came true.
        /// </summary>
        static void Wait(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(20);
        }
    }
}
