/*
 * Decodes what the EMG SDK (yw-wirlesssdk) sends: each datagram holds one period as rows ending
 * "\r\n", one row a sample instant, each value formatted "0.000" in the sender's culture and
 * followed by a tab (the last one too). Every row becomes one DataEventHandler event with a value
 * per channel, in channel order.
 */
using ZenreVex.Core.MotorModel;
using ZenreVex.Core.Tool;
using System;
using System.Globalization;

namespace ZenreVex.Sensors
{
    public partial class EMGSensor
    {
        private void udpClient_MessageReceived(string message)
        {
            foreach (string row in message.Split('\n'))
            {
                string[] fields = row.Split(new[] { '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }
                double[] values = new double[fields.Length];
                bool valid = true;
                for (int i = 0; i < fields.Length && valid; i++)
                {
                    // The SDK runs beside this library, so both use the same current culture.
                    valid = double.TryParse(fields[i], NumberStyles.Float, CultureInfo.CurrentCulture, out values[i]);
                }
                if (!valid)
                {
                    LogHelper.Debug("EMG row skipped, not numbers: " + row);
                    continue;
                }
                PublishDataMessage(new CommunicationDataEvent() { Data = values });
            }
        }
    }
}
