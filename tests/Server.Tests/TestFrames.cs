using System.Collections.Generic;
using System.Linq;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// Builds robot frames the way the robot sends them, and collects what Manager publishes.
    /// </summary>
    static class TestFrames
    {
        /// <summary>
        /// Start byte, length, the body (type, message id, packet ids, payload), checksum.
        /// </summary>
        public static byte[] Frame(params byte[] body)
        {
            List<byte> frame = new List<byte>() { GlobalVariables.START_OF_PACKET, (byte)(body.Length + 3) };
            frame.AddRange(body);
            frame.Add(GlobalFunctions.Check_sum(frame.ToArray(), frame.Count + 1));
            return frame.ToArray();
        }

        /// <summary>
        /// The events Manager publishes during the action, and until the condition holds of them.
        /// </summary>
        public static List<Events.BaseEventArgs> Published(System.Action action, System.Func<List<Events.BaseEventArgs>, bool> until = null)
        {
            List<Events.BaseEventArgs> published = new List<Events.BaseEventArgs>();
            System.EventHandler<Events.BaseEventArgs> handler = (sender, e) => { lock (published) published.Add(e); };
            Manager.Event_published += handler;
            try
            {
                action();
                if (until != null)
                    RobotLine.Until(() => { lock (published) return until(published); });
            }
            finally { Manager.Event_published -= handler; }
            return published;
        }
    }
}
