/*
 * Base for the event-argument classes. It adds a Publish_time stamp that the constructor does not
 * set, so it stays default(DateTime) until a publisher assigns it.
 */
using System;

namespace Server.Events
{
    public class BaseEventArgs : EventArgs
    {

        private DateTime publish_Time;

        public BaseEventArgs()
        {


        }

        public DateTime Publish_time
        {
            get
            {
                return publish_Time;

            }
            set
            {
                publish_Time = value;
            }
        }
    }
}
