using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The tests share the program's folder (INIFile) and its network ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    /// <summary>
    /// The start with no receiver (a serial port that is not one, and names no manufacturer): the
    /// program's own entry point shows the notice, FormMain still reaches
    /// its window, and closing it writes System.ini. Runs in a child process started from the
    /// output folder, because the program reads its settings beside Application.StartupPath.
    /// </summary>
    [Fact]
    public async Task StartsWithoutReceiverShowsNoticeOpensWindowAndClosingWritesSystemIni()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string ini = Path.Combine(dir, "INIFile", "System.ini");
        File.WriteAllText(ini, "[NetworkProtocol]\nValue=UDP\n");
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "yw-wirlesssdk.Tests.exe") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
            WorkingDirectory = dir,
        };
        start.EnvironmentVariables["WMI_PNP_ENTITIES"] = "Communications Port (COM1)";
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        string output;
        using (Process child = Process.Start(start))
        {
            var read = child.StandardOutput.ReadToEndAsync();
            bool exited = child.WaitForExit(60000);
            if (!exited)
            {
                child.Kill();
            }
            output = await read;
            Assert.True(exited, "the program did not end after Close:\n" + output);
        }
        Assert.Contains("notice: 请插入至少一个接收器！", output);
        Assert.Contains("window: Wireless", output);
        Assert.DoesNotContain("error:", output);
        string written = File.ReadAllText(ini);
        Assert.Contains("[ScreenRefreshTime]", written);
        Assert.Contains("value=0.1", written);
        Assert.Contains("Value=UDP", written);
    }
}
