using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Server.Tests
{
    /// <summary>
    /// A virtual serial line (a socat pty pair) with the stand-in robot on its robot end, or on
    /// an HTTP address alone. Everything it starts is stopped on Dispose.
    /// </summary>
    sealed class RobotLine : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "robot-line-" + Guid.NewGuid().ToString("N"));
        public string Tool_end { get { return Path.Combine(Folder, "tool"); } }
        public string Robot_end { get { return Path.Combine(Folder, "robot"); } }
        public readonly List<string> Received = new List<string>();
        Process socat, robot;

        /// <summary>
        /// Starts the line, then the stand-in robot with these arguments unless there are none.
        /// </summary>
        public RobotLine(params string[] robot_arguments)
        {
            Directory.CreateDirectory(Folder);
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Tool_end + " pty,raw,echo=0,link=" + Robot_end) { UseShellExecute = false });
            Until(() => File.Exists(Tool_end) && File.Exists(Robot_end));
            if (robot_arguments.Length > 0)
                Start_robot(new[] { "--serial", Robot_end }.Concat(robot_arguments).ToArray());
        }

        public void Start_robot(params string[] arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInRobot.exe");
            robot = new Process() { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", arguments.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true } };
            robot.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (Received) Received.Add(e.Data); };
            robot.Start();
            robot.BeginOutputReadLine();
            Thread.Sleep(700);
        }

        public void Stop_robot()
        {
            if (robot != null && !robot.HasExited)
                robot.Kill();
        }

        /// <summary>
        /// The frames the robot received, as "AA-0A-1E-.." strings.
        /// </summary>
        public List<string> Frames()
        {
            lock (Received) return Received.Where(line => line.StartsWith("RX ")).Select(line => line.Substring(3)).ToList();
        }

        public static bool Until(Func<bool> condition, int timeout_ms = 3000)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeout_ms)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            ComPort.Instance(ref RobotAPI.Incoming_byte_auto_reset_event).Close("test");
            Stop_robot();
            if (!socat.HasExited)
                socat.Kill();
            Directory.Delete(Folder, true);
        }
    }
}
