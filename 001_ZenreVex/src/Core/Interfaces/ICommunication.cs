/*
 * The contract both sensors implement: Start takes the sensor's JSON config, Stop ends its work,
 * and readings and link changes arrive through the two events.
 */
using ZenreVex.Core.MotorModel;
using System;

namespace ZenreVex.Core.Interfaces
{
    public interface ICommunication
    {
        event EventHandler<CommunicationControlEvent> ControlEventHandler;
        event EventHandler<CommunicationDataEvent> DataEventHandler;

        bool Start(String param);

        void Stop();
    }
}
