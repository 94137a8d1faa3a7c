/*
 * Kinds of link event a sensor reports.
 */
namespace ZenreVex.Core.MotorModel
{
    public enum Enum_Motor_Event_Type
    {
        Disconnected,
        Connected
    }
}
