/*
 * Carries one step message to event subscribers: an id, the time it was raised, the name of its
 * target, the text and its StepMsgType. Each property is a plain get/set pair with no checks, so
 * any value, including null strings, is stored as given.
 */
using System;

namespace DataCollection
{
    public class StepMsgEventArgs : EventArgs
    {
        private long id;
        private DateTime eventTime;
        private string targetName;
        private string message;
        private StepMsgType msgType;

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime EventTime
        {
            get { return eventTime; }
            set { eventTime = value; }
        }

        public string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public StepMsgType MsgType
        {
            get { return msgType; }
            set { msgType = value; }
        }
    }
}
