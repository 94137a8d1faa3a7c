using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using yw_wirlesssdk;

/// <summary>
/// The child process of the tests: runs the program's entry point from the output folder (the
/// program reads its settings beside Application.StartupPath). A timer on the UI thread reports and
/// closes each message box ("notice: text") and reports FormMain once shown ("window: title").
/// Without arguments it then closes FormMain after its status timer has ticked; with "user" it does
/// what the lines on stdin say, as a user of the window would, and prints what it sees.
/// </summary>
static class ChildProgram
{
    private static readonly ConcurrentQueue<string> s_Commands = new ConcurrentQueue<string>();

    [STAThread]
    static void Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        bool user = args.Length > 0 && args[0] == "user";
        Application.ThreadException += (s, e) => Console.WriteLine("error: " + e.Exception);
        AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.WriteLine("error: " + e.ExceptionObject);
        if (user)
        {
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) s_Commands.Enqueue(line); }) { IsBackground = true }.Start();
        }
        System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer { Interval = 100 };
        int shownTicks = 0;
        watcher.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Console.WriteLine("notice: " + text.GetValue(form));
                    form.Close();
                }
                else if (form is FormMain && form.Visible && form.IsHandleCreated && ++shownTicks == 15)
                {
                    Console.WriteLine("window: " + form.Text);
                    if (!user)
                    {
                        form.Close();
                    }
                }
            }
            // Each command runs from the message loop, so one that opens a modal dialog leaves
            // this timer and the next commands running inside the dialog's loop.
            FormMain main = Application.OpenForms.OfType<FormMain>().FirstOrDefault();
            string command;
            if (main != null && shownTicks >= 15 && s_Commands.TryDequeue(out command))
            {
                main.BeginInvoke((Action)(() => Run(main, command.Split(' '))));
            }
        };
        watcher.Start();
        typeof(FormMain).Assembly.EntryPoint.Invoke(null, null);
        watcher.Stop();
        Console.WriteLine("closed");
    }

    private static void Run(FormMain main, string[] c)
    {
        switch (c[0])
        {
            case "state":
                Console.WriteLine("connected: " + string.Join(",", Field<int[]>(main, "m_IsSensorConnecteds")));
                Console.WriteLine("batteries: " + string.Join(",", Field<float[]>(main, "m_SensorBatteries").Select(b => b.ToString("0.00"))));
                break;
            case "key":
                Invoke(main, "OnKeyDown", new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), c[1])));
                Console.WriteLine("info: " + Field<Label>(main, "llInfo").Visible);
                break;
            case "dbl":
                // Double-click in the middle of status cell c[1] (1-based).
                Control strip = Field<Control>(main, "ucSensorState1");
                int cell = int.Parse(c[1]) - 1;
                RectangleF r = Field<RectangleF[]>(strip, "m_RectangleFForSensorPoses")[cell];
                Invoke(strip, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, (int)(r.X + r.Width / 2), (int)(r.Y + r.Height / 2), 0));
                Console.WriteLine("selected: " + Field<bool[]>(strip, "m_IsSensorSelecteds")[cell]);
                break;
            case "filter":
                // filter <channel|All> <type> <order> <fc1> <fc2>, then the confirm button.
                Field<ComboBox>(main, "cBChannelNoForFilter").Text = c[1];
                Field<ComboBox>(main, "cBFilterType").Text = c[2];
                Field<NumericUpDown>(main, "numericUpDownButterN").Value = decimal.Parse(c[3]);
                Field<NumericUpDown>(main, "numericUpDownFc1").Value = decimal.Parse(c[4]);
                Field<NumericUpDown>(main, "numericUpDownFc2").Value = decimal.Parse(c[5]);
                Field<Button>(main, "btConfirmFilter").PerformClick();
                Console.WriteLine("filtered: " + c[1]);
                break;
            case "tray":
                Invoke(main, "notifyIcon1_MouseDoubleClick", Field<NotifyIcon>(main, "notifyIcon1"), new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                Console.WriteLine("visible: " + main.Visible);
                break;
            case "click":
                // click <button of FormMain>, or click FormConfig <button or radio button>.
                Form form = c.Length > 2 ? Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == c[1]) : main;
                Control control = Field<Control>(form, c[c.Length - 1]);
                Console.WriteLine("clicking: " + c[c.Length - 1]);
                if (control is RadioButton)
                    ((RadioButton)control).Checked = true;
                else
                    ((Button)control).PerformClick();
                break;
            case "type":
                // type FormConfig <box> <text>: what a user types into a port box.
                Field<Control>(Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == c[1]), c[2]).Text = c[3];
                Console.WriteLine("typed: " + c[3]);
                break;
            case "enabled":
                // enabled FormConfig <control>...: which of them a user can use.
                Form dialog = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == c[1]);
                Console.WriteLine("enabled: " + string.Join(",", c.Skip(2).Select(n => Field<Control>(dialog, n).Enabled)));
                break;
            case "close":
                // close, or close FormConfig: as the system's close (Alt+F4) does.
                (c.Length > 1 ? Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == c[1]) : main).Close();
                Console.WriteLine("closing: " + Application.OpenForms.Count);
                break;
        }
    }

    private static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
    }

    private static void Invoke(object target, string name, params object[] args)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo method = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (method != null)
            {
                method.Invoke(target, args);
                return;
            }
        }
        throw new MissingMethodException(target.GetType().Name, name);
    }
}
