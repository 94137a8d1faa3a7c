// Stands in for the EMG receiver device: runs one Receiver on a pty until Ctrl+C or the pty hangs up.
using System;
using System.Collections.Generic;
using System.Threading;

namespace EmgReceiver
{
    public static class Program
    {
        private const string Usage =
            "usage: mono EmgReceiver.exe <ptyPath> [--addresses A,B,...] [--back A,B,...] [--interval 100]\n" +
            "                            [--first-id 0] [--wave sine|ramp] [--quiet]\n" +
            "  --addresses  sensor addresses of slots 0.. (12 chars each, '-' for an empty slot),\n" +
            "               in the order of the program's SensorIdForBox<i>.ini; default A1B2C3D40001..0004\n" +
            "  --back       back-group sensors (EMG09..EMG16), listed by AT+SCAN=1 only\n" +
            "  --interval   samples per packet, System.ini [SensorDataSendInterval] (even)\n" +
            "  --first-id   packet id of the first packet after each start (ids wrap 65000 -> 0)\n" +
            "  --wave       sine: 10 Hz x (slot+1) around raw 2048; ramp: raw = DataId mod 4096\n" +
            "  --quiet      no log of commands and replies on stdout";

        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("-"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string[] addresses = Receiver.DefaultAddresses;
            string[] backAddresses = new string[0];
            int interval = 100;
            int firstId = 0;
            Waveform wave = Waveform.Sine;
            bool quiet = false;
            try
            {
                for (int i = 1; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--addresses":
                            addresses = SplitAddresses(args[++i]);
                            break;
                        case "--back":
                            backAddresses = SplitAddresses(args[++i]);
                            break;
                        case "--interval":
                            interval = Int32.Parse(args[++i]);
                            break;
                        case "--first-id":
                            firstId = Int32.Parse(args[++i]);
                            break;
                        case "--wave":
                            wave = (Waveform)Enum.Parse(typeof(Waveform), args[++i], true);
                            break;
                        case "--quiet":
                            quiet = true;
                            break;
                        default:
                            throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Receiver receiver;
            try
            {
                receiver = new Receiver(args[0], addresses, interval);
                receiver.BackAddresses = backAddresses;
                receiver.FirstPacketId = firstId;
                receiver.Wave = wave;
                receiver.Log = quiet ? null : Console.Out;
                receiver.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                receiver.Stop();
            };
            while (receiver.IsRunning)
            {
                Thread.Sleep(200);
            }
            receiver.Stop();
            return 0;
        }

        private static string[] SplitAddresses(string list)
        {
            List<string> addresses = new List<string>();
            foreach (string address in list.Split(','))
            {
                addresses.Add(address == "-" ? null : address.Trim());
            }
            return addresses.ToArray();
        }
    }
}
