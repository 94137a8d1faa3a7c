/*
 * Shape of the JSON config that MainScottViewModel reads: a list of force sensor settings and a
 * list of EMG sensor settings, both empty by default.
 */
using System.Collections.Generic;
using ZenreVex.Sensors.Model;

namespace CalvaBex.Model
{
    public class ConfigModel
    {
        public List<ForceSensorConfig> ForceSensors { get; set; } = new List<ForceSensorConfig>();

        public List<EmgSensorConfig> EMGSensors { get; set; } = new List<EmgSensorConfig>();
    }
}
