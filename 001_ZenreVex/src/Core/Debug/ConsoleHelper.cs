/*
 * Opens and closes a console window for a windowed program (AllocConsole / FreeConsole), so
 * Console output can be watched. Elsewhere a program keeps the terminal it was started from, so
 * both calls do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenreVex.Core.Debug
{
    public static class ConsoleHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        public static void Open()
        {
            if (OperatingSystem.IsWindows())
            {
                AllocConsole();
            }
        }

        public static void Close()
        {
            if (OperatingSystem.IsWindows())
            {
                FreeConsole();
            }
        }
    }
}
