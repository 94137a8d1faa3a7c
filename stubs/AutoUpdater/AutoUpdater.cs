// Stand-in for AutoUpdaterDotNET (package Autoupdater.NET.Official, not served here). Start
// reads the update file (<item><version/><url/></item>) in the background, compares its version
// with the running program's and reports the result on the caller's thread through
// CheckForUpdateEvent, or, with no handler, shows the update form itself. The update file is read
// from disk or from this machine (loopback) only; any other address is reported as an error
// without sending anything. The update form is a message box naming the new version and where
// to download it.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
        public Exception Error { get; set; }
    }

    public static class AutoUpdater
    {
        public static bool ShowSkipButton = true;
        public static bool ShowRemindLaterButton = true;
        public static bool ReportErrors = false;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static void Start(string appCast)
        {
            var context = SynchronizationContext.Current;
            Task.Run(() => Check(appCast)).ContinueWith(task =>
            {
                if (context != null)
                {
                    context.Post(_ => Report(task.Result), null);
                }
                else
                {
                    Report(task.Result);
                }
            });
        }

        public static void ShowUpdateForm(UpdateInfoEventArgs args)
        {
            MessageBox.Show($"Version {args.CurrentVersion} is available (installed: {args.InstalledVersion}).{Environment.NewLine}Download: {args.DownloadURL}",
                "Update available", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private static UpdateInfoEventArgs Check(string appCast)
        {
            var args = new UpdateInfoEventArgs { InstalledVersion = Assembly.GetEntryAssembly()?.GetName().Version };
            try
            {
                string xml;
                if (Uri.TryCreate(appCast, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                {
                    if (!uri.IsLoopback)
                    {
                        throw new InvalidOperationException($"The update stand-in reads only from disk or this machine, not from {uri.Host}.");
                    }
                    using var client = new HttpClient();
                    xml = client.GetStringAsync(uri).GetAwaiter().GetResult();
                }
                else
                {
                    xml = File.ReadAllText(uri?.LocalPath ?? appCast);
                }

                XElement item = XDocument.Parse(xml).Root;
                args.CurrentVersion = (string)item.Element("version");
                args.DownloadURL = (string)item.Element("url");
                args.IsUpdateAvailable = Version.TryParse(args.CurrentVersion, out Version current)
                    && args.InstalledVersion != null && current > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            return args;
        }

        private static void Report(UpdateInfoEventArgs args)
        {
            if (CheckForUpdateEvent != null)
            {
                CheckForUpdateEvent(args);
            }
            else if (args.Error != null)
            {
                if (ReportErrors)
                {
                    MessageBox.Show(args.Error.Message, "Update check failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else if (args.IsUpdateAvailable)
            {
                ShowUpdateForm(args);
            }
        }
    }
}
