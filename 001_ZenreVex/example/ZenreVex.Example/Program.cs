/*
 * Runs one ZenreVex sensor from a JSON config file and prints every DataEventHandler event, one
 * line of values each, until Ctrl+C; then stops the sensor (the EMG sensor first sends its stop
 * command). Log files are written to the Log folder beside the program.
 *   usage: ZenreVex.Example force|emg [config.json]   (default: force.json or emg.json beside it)
 */
using ZenreVex.Core.Interfaces;
using ZenreVex.Sensors;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZenreVex.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string kind = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
            if (kind != "force" && kind != "emg")
            {
                Console.Error.WriteLine("usage: ZenreVex.Example force|emg [config.json]");
                return 2;
            }
            string configPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, kind + ".json");
            string config = File.ReadAllText(configPath);

            ICommunication sensor = kind == "force" ? new ForceSensor() : new EMGSensor();
            sensor.DataEventHandler += (s, e) =>
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} " + string.Join(" ", e.Data.Select(v => v.ToString("0.###"))));
            if (!sensor.Start(config))
            {
                Console.Error.WriteLine($"{kind} sensor did not start; see {Path.Combine(AppContext.BaseDirectory, "Log")}");
                return 1;
            }
            Console.Error.WriteLine($"{kind} sensor started with {configPath}; Ctrl+C stops it.");

            using var stopped = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.Wait();

            if (sensor is EMGSensor emg)
            {
                try
                {
                    emg.SentStopCommand();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("stop command not sent: " + ex.Message);
                }
            }
            sensor.Stop();
            Console.Error.WriteLine($"{kind} sensor stopped.");
            return 0;
        }
    }
}
