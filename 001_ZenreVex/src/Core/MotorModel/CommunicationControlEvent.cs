/*
 * A change of a sensor's link, raised through ControlEventHandler.
 */
using System;

namespace ZenreVex.Core.MotorModel
{
    public class CommunicationControlEvent : EventArgs
    {
        private Enum_Motor_Event_Type eventType;

        public Enum_Motor_Event_Type EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }
    }
}
