/*
 * Builds and tears down an end-to-end test setup. It writes the program's ini files beside the
 * test output and creates one socat pty pair per receiver in a temp folder. A simulated Receiver
 * runs on the ".dev" end of each pair, and the program runs as a Mono child process whose
 * WMI_PNP_ENTITIES variable names the other ends. Child stdout goes both to Output, the full
 * history used in failure messages, and to m_Lines, a queue that WaitFor consumes. Tests call the
 * constructor, which returns once the child prints its window line, then Send/Ask/WaitFor, and
 * finally Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EmgReceiver;
using Xunit;

/// <summary>
/// What a job test runs: socat pty pairs named like COM ports, one receiver stand-in on the far
/// end of each (ramp samples, so the streamed values are known), and the program as a user runs
/// it, in a child process started from the output folder with the WMI setting naming the ports
/// (see ChildProgram). Settings are written beside the program first.
/// </summary>
sealed class Rig : IDisposable
{
    public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Sensor addresses written to SensorIdForBox0.ini and SensorIdForBox1.ini. Receiver 0 serves
    /// the first set, and every other receiver serves the second.
    /// </summary>
    public static readonly string[] BoxAddresses0 = { "A1B2C3D40001", "A1B2C3D40002", "A1B2C3D40003", "A1B2C3D40004" };
    public static readonly string[] BoxAddresses1 = { "B1B2C3D40001", "B1B2C3D40002", "B1B2C3D40003", "B1B2C3D40004" };

    public readonly Receiver[] Receivers;
    public readonly List<string> Output = new List<string>();
    /// <summary>
    /// Each line is taken from this queue only once. A line that a WaitFor skips is gone for later
    /// WaitFor calls but stays in Output.
    /// </summary>
    private readonly BlockingCollection<string> m_Lines = new BlockingCollection<string>();
    private readonly List<StringWriter> m_Logs = new List<StringWriter>();
    private readonly List<Process> m_Socats = new List<Process>();
    private readonly string m_Temp = Path.Combine(Path.GetTempPath(), "yw-" + Guid.NewGuid().ToString("N"));
    private Process m_Child;

    public Rig(int receiverCount, string protocol, string refreshTime = "0.1")
    {
        // The ini files are written before the child starts, because the child reads them at
        // startup. Emg sections 0–3 and 8–11 are enabled; all other Emg sections are left out.
        File.WriteAllText(IniPath("System.ini"), "[NetworkProtocol]\nValue=" + protocol + "\n[Remote]\nIP=127.0.0.1\n[SensorDataSendInterval]\nvalue=100\n"
            + "[ScreenRefreshTime]\nvalue=" + refreshTime + "\n" + string.Concat(new[] { 0, 1, 2, 3, 8, 9, 10, 11 }.Select(i => "[Emg" + i + "]\nEnable=True\n")));
        File.WriteAllText(IniPath("SensorIdForBox0.ini"), string.Join("\r\n", BoxAddresses0));
        File.WriteAllText(IniPath("SensorIdForBox1.ini"), string.Join("\r\n", BoxAddresses1));
        Directory.CreateDirectory(m_Temp);
        Receivers = new Receiver[receiverCount];
        try
        {
            Start(receiverCount);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    private void Start(int receiverCount)
    {
        List<string> devices = new List<string>();
        for (int i = 0; i < receiverCount; i++)
        {
            string port = Path.Combine(m_Temp, "COM" + (i + 1));
            // One end is named COMn inside the temp folder and is handed to the program. The
            // ".dev" end is opened by the simulated receiver.
            m_Socats.Add(Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + port + ".dev") { UseShellExecute = false }));
            WaitUntil(() => File.Exists(port) && File.Exists(port + ".dev"), 5000, "socat pty pair " + port);
            Receivers[i] = new Receiver(port + ".dev", i == 0 ? BoxAddresses0 : BoxAddresses1, 100) { Wave = Waveform.Ramp };
            m_Logs.Add(new StringWriter());
            Receivers[i].Log = TextWriter.Synchronized(m_Logs[i]);
            Receivers[i].Start();
            // The device name ends in "(path)", and the entries are joined with ';' into
            // WMI_PNP_ENTITIES. For example, receiver 0 gives "Silicon Labs CP210x USB to UART
            // Bridge (<temp>/COM1)".
            devices.Add("Silicon Labs CP210x USB to UART Bridge (" + port + ")");
        }
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "yw-wirlesssdk.Tests.exe") + "\" user")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
            WorkingDirectory = Dir,
        };
        start.EnvironmentVariables["WMI_PNP_ENTITIES"] = string.Join(";", devices);
        // MONO_IOMAP=all makes Mono ignore case and backslash differences in file paths.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        m_Child = Process.Start(start);
        m_Child.StandardInput.AutoFlush = true;
        m_Child.OutputDataReceived += (s, e) =>
        {
            if (e.Data != null)
            {
                lock (Output) Output.Add(e.Data);
                m_Lines.Add(e.Data);
            }
        };
        m_Child.BeginOutputReadLine();
        // The constructor returns only after the child prints a line starting "window: ", and
        // allows up to 30 seconds for it.
        WaitFor("window: ", 30000);
    }

    public static string IniPath(string name)
    {
        return Path.Combine(Dir, "INIFile", name);
    }

    /// <summary>A value of an ini file the program wrote ("" when missing).</summary>
    public static string Ini(string file, string section, string key)
    {
        // Section names are matched after trimming the brackets. Keys are matched
        // case-sensitively. The first match wins, and a missing file throws from
        // File.ReadAllLines.
        string current = null;
        foreach (string line in File.ReadAllLines(IniPath(file)).Select(l => l.Trim()))
        {
            if (line.StartsWith("["))
                current = line.Trim('[', ']');
            else if (current == section && line.StartsWith(key + "="))
                return line.Substring(key.Length + 1);
        }
        return "";
    }

    public string Log(int receiver)
    {
        // The synchronized writer locks itself around each write.
        lock (Receivers[receiver].Log) return m_Logs[receiver].ToString();
    }

    public void Send(string command)
    {
        m_Child.StandardInput.WriteLine(command);
    }

    /// <summary>Sends a command and returns the first line then printed that starts with prefix.</summary>
    public string Ask(string command, string prefix, int timeoutMs = 10000)
    {
        Send(command);
        return WaitFor(prefix, timeoutMs);
    }

    public string WaitFor(string prefix, int timeoutMs)
    {
        Stopwatch watch = Stopwatch.StartNew();
        string line;
        // The wait shrinks by the time already spent, so the whole call stays within timeoutMs.
        // Lines without the prefix are dropped.
        while (m_Lines.TryTake(out line, Math.Max(0, timeoutMs - (int)watch.ElapsedMilliseconds)))
        {
            if (line.StartsWith("error: "))
            {
                // The short pause lets the rest of the error text reach Output before the failure
                // message is built.
                Thread.Sleep(500);
                Assert.True(false, "the program failed:\n" + AllOutput());
            }
            if (line.StartsWith(prefix))
                return line;
        }
        // Assert.True(false) throws, so the null return below is never reached.
        Assert.True(false, "no \"" + prefix + "\" within " + timeoutMs + " ms; the program printed:\n" + AllOutput());
        return null;
    }

    public void WaitUntil(Func<bool> condition, int timeoutMs, string what)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // The condition is tested before the timeout, so a condition that becomes true late still
        // passes. Polling is every 50 ms.
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, what + " not within " + timeoutMs + " ms; the program printed:\n" + AllOutput());
            Thread.Sleep(50);
        }
    }

    /// <summary>Waits until the receivers' sensors are linked and the program's first connect pass is over.</summary>
    public void WaitForSensors()
    {
        foreach (Receiver receiver in Receivers)
            WaitUntil(() => Enumerable.Range(0, 4).All(receiver.IsLinked), 30000, "sensors linked");
        Thread.Sleep(1500);
    }

    public bool HasExited(int timeoutMs)
    {
        return m_Child.WaitForExit(timeoutMs);
    }

    private string AllOutput()
    {
        lock (Output) return string.Join("\n", Output);
    }

    public void Dispose()
    {
        // The child is stopped first so it releases its ports before the receivers and socat
        // processes go away. The temp folder is deleted last.
        if (m_Child != null && !m_Child.HasExited)
        {
            m_Child.Kill();
            m_Child.WaitForExit();
        }
        foreach (Receiver receiver in Receivers.Where(r => r != null))
            receiver.Dispose();
        foreach (Process socat in m_Socats)
        {
            socat.Kill();
            socat.WaitForExit();
        }
        Directory.Delete(m_Temp, true);
    }

    /// <summary>The rows of one sent period: one per sample instant, a value per channel.</summary>
    public static float[][] Rows(string block)
    {
        // Rows are split on CRLF and values on tabs, and empty entries are dropped. float.Parse
        // uses the current culture.
        return block.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
            .Select(row => row.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray()).ToArray();
    }

    /// <summary>Whether a channel carries the receivers' ramp: each sample 2.46 above the one before (raw + 1).</summary>
    public static bool IsRamp(float[][] rows, int channel)
    {
        int steps = 0;
        for (int i = 1; i < rows.Length; i++)
            if (Math.Abs(rows[i][channel] - rows[i - 1][channel] - 2.46f) < 0.01f)
                steps++;
        // Up to one step in ten may break the ramp. For example, 100 rows give 99 differences and
        // need at least 90 steps within 0.01 of 2.46.
        return steps >= rows.Length * 9 / 10;
    }
}
