/*
 * Keeps an external program (the EMG SDK) running. EnsureProcessRunningWithRetryAsync starts it
 * when no process of that name runs, trying up to maxRetries times with retryDelayMs between
 * tries; with keepWatching it then goes on checking every retryDelayMs and starts it again when it
 * has ended, until AsynchUtils.Dispose cancels the shared work. Failures are logged, never thrown,
 * since callers do not await the task.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZenreVex.Core.Tool
{
    public static class ProgramMonitor
    {
        public static async Task<bool> EnsureProcessRunningWithRetryAsync(string processName, string exePath, int maxRetries, int retryDelayMs, bool keepWatching)
        {
            CancellationToken token = AsynchUtils.Token;
            try
            {
                bool running = await StartWithRetryAsync(processName, exePath, maxRetries, retryDelayMs, token);
                if (!File.Exists(exePath))
                {
                    // Nothing to start: watching could never bring the program back.
                    return running;
                }
                while (keepWatching)
                {
                    await Task.Delay(retryDelayMs, token);
                    if (!IsRunning(processName))
                    {
                        LogHelper.Info($"{processName} has ended, starting it again.");
                        running = await StartWithRetryAsync(processName, exePath, maxRetries, retryDelayMs, token);
                    }
                }
                return running;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }

        private static bool IsRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }

        private static async Task<bool> StartWithRetryAsync(string processName, string exePath, int maxRetries, int retryDelayMs, CancellationToken token)
        {
            for (int attempt = 1; attempt <= Math.Max(1, maxRetries); attempt++)
            {
                if (IsRunning(processName))
                {
                    return true;
                }
                if (!File.Exists(exePath))
                {
                    LogHelper.Error($"{processName} is not running and {exePath} does not exist.");
                    return false;
                }
                try
                {
                    var startInfo = new ProcessStartInfo(exePath)
                    {
                        WorkingDirectory = Path.GetDirectoryName(exePath),
                        UseShellExecute = true
                    };
                    Process.Start(startInfo)?.Dispose();
                    LogHelper.Info($"Started {exePath} (attempt {attempt}).");
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                await Task.Delay(retryDelayMs, token);
            }
            bool running = IsRunning(processName);
            if (!running)
            {
                LogHelper.Error($"{processName} did not start after {maxRetries} attempts.");
            }
            return running;
        }
    }
}
