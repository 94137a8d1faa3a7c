/*
 * Registers the running program to start at logon: on Windows a value named after the program
 * under HKCU\Software\Microsoft\Windows\CurrentVersion\Run holding its quoted path; false removes
 * it. Other systems have no such key, so there it only logs.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace ZenreVex.Core.Tool
{
    public static class AutoStart
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool SetMeStart(bool onOff)
        {
            string exePath = Environment.ProcessPath;
            string appName = Path.GetFileNameWithoutExtension(exePath);
            if (!OperatingSystem.IsWindows())
            {
                LogHelper.Info($"Auto start of {appName} is only registered on Windows.");
                return false;
            }
            try
            {
                using RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey, true);
                if (onOff)
                {
                    key.SetValue(appName, $"\"{exePath}\"");
                }
                else if (key.GetValue(appName) != null)
                {
                    key.DeleteValue(appName);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }
    }
}
