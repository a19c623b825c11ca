/*
 * Runs Form1 in-process for tests and reaches its private fields, properties and methods by name
 * through reflection. The constructor first sets XDG_DATA_HOME, USBPM_STUB_DBM and
 * USBPM_STUB_NODEVICE and, if asked, writes Settings.xml, and only then builds the form, so
 * whatever the form reads on start-up already sees them. The form lives on the test thread, so
 * nothing happens in it unless a helper pumps messages with Application.DoEvents. The dialog
 * helpers use WinForms timers, which likewise tick only while messages are pumped.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using USBpm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBpm.Tests
{
    /// <summary>
    /// Runs Form1 as Program does, with its settings in a fresh folder and the stand-in sensors
    /// measuring the given levels; reaches the form's private members by name.
    /// </summary>
    public sealed class FormRig : IDisposable
    {
        public readonly Form1 Form;
        public readonly string SettingsDir;
        public readonly string Home;

        public FormRig(string levels = "-20", string settingsXml = null, bool show = true, string home = null, string noDevice = null)
        {
            // A new GUID-named folder per rig means no settings carry over from other tests unless
            // a home is passed in.
            home = home ?? Path.Combine(Path.GetTempPath(), "usbpm-test-" + Guid.NewGuid().ToString("N"));
            Home = home;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            Environment.SetEnvironmentVariable("USBPM_STUB_DBM", levels);
            // A null value removes the variable, so a no-device flag left by an earlier test is
            // cleared.
            Environment.SetEnvironmentVariable("USBPM_STUB_NODEVICE", noDevice);
            // The settings file is written where the form is expected to look under XDG_DATA_HOME;
            // the folder is created only when settingsXml is given.
            SettingsDir = Path.Combine(home, "Rensara", "USBpm");
            if (settingsXml != null)
            {
                Directory.CreateDirectory(SettingsDir);
                File.WriteAllText(Path.Combine(SettingsDir, "Settings.xml"), settingsXml);
            }
            Form = new Form1();
            if (show)
            {
                Form.Show();
                Pump(100);
            }
        }

        /// <summary>The USB power meter family, chosen in the settings, open and reading.</summary>
        public static FormRig UsbPowerMeter(string levels, string modeWork = "0")
        {
            FormRig rig = new FormRig(levels, Settings("Language", "ENG", "PMselect", "1", "SerialNumber", "", "ModeWork", modeWork));
            // Ready only when the sensor label shows the expected serial number and a first
            // reading has appeared.
            rig.WaitFor(() => rig.Text("lblSensor") == "Rensara Sensor:EL3012000001" && rig.Text("lblPower") != "", "USB power meter reading");
            return rig;
        }

        /// <summary>A Settings.xml holding the given keys in the order the program reads them.</summary>
        public static string Settings(params string[] nameValues)
        {
            string xml = "<Settings>";
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                // Names and values go in pairs: ("Language", "ENG") becomes <Setting
                // Name="Language">ENG</Setting>. An odd count throws IndexOutOfRangeException on
                // the last name.
                xml += string.Format("<Setting Name=\"{0}\">{1}</Setting>", nameValues[i], nameValues[i + 1]);
            }
            return xml + "</Settings>";
        }

        public void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void WaitFor(Func<bool> condition, string what, int ms = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // The condition is checked before any wait, so one that already holds returns at once;
            // otherwise messages are pumped every 5 ms until it holds or ms runs out.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        private static MemberInfo Member(string name)
        {
            // Matches public and non-public members, both instance and static; only the first
            // match is used.
            MemberInfo[] found = typeof(Form1).GetMember(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True(found.Length > 0, "no member " + name);
            return found[0];
        }

        public T Get<T>(string name)
        {
            MemberInfo m = Member(name);
            FieldInfo f = m as FieldInfo;
            // A member that is not a field is taken as a property; a method name gives an
            // InvalidCastException.
            return (T)(f != null ? f.GetValue(Form) : ((PropertyInfo)m).GetValue(Form));
        }

        /// <summary>
        /// Only fields can be set; a property name fails the cast.
        /// </summary>
        public void Set(string name, object value)
        {
            ((FieldInfo)Member(name)).SetValue(Form, value);
        }

        public object Call(string name, params object[] args)
        {
            foreach (MethodInfo mi in typeof(Form1).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // Overloads are told apart only by parameter count and the first match wins. An
                // exception thrown inside the method arrives wrapped in a
                // TargetInvocationException.
                if (mi.Name == name && mi.GetParameters().Length == args.Length)
                {
                    return mi.Invoke(Form, args);
                }
            }
            throw new MissingMethodException(name);
        }

        public string Text(string control)
        {
            return Get<Control>(control).Text;
        }

        public T Plot<T>(string name)
        {
            object plot = Get<object>("plotterPM");
            // Reads public plotter members only. An array comes back by reference, so a test can
            // fetch Ydata once and see later writes, as long as the plotter keeps that array.
            MemberInfo m = plot.GetType().GetMember(name)[0];
            FieldInfo f = m as FieldInfo;
            return (T)(f != null ? f.GetValue(plot) : ((PropertyInfo)m).GetValue(plot));
        }

        /// <summary>Function key, as pressed on the keyboard.</summary>
        public void Key(Keys key)
        {
            Form.ManageKeyShortcut(key);
            Pump(20);
        }

        /// <summary>Soft key n (1-6) clicked.</summary>
        public void Soft(int n)
        {
            Get<Button>("btn" + n).PerformClick();
            Pump(20);
        }

        /// <summary>Types text into the edit box and presses Enter.</summary>
        public void Enter(string text)
        {
            Get<TextBox>("txtParamEdit").Text = text;
            // The private key handler is called directly, with the form as sender.
            Call("Form1_KeyDown", Form, new KeyEventArgs(Keys.Enter));
            Pump(20);
        }

        /// <summary>An arrow key, through the form's command-key handling.</summary>
        public void Arrow(Keys key)
        {
            Message msg = new Message();
            Call("ProcessCmdKey", msg, key);
            Pump(20);
        }

        /// <summary>
        /// Answers the next save dialog with path, as a user typing the name and pressing Save;
        /// cancels it when that does not close it within 10 s, so a test fails instead of hanging.
        /// </summary>
        public static void AcceptSaveDialog(string path)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            DateTime end = DateTime.Now.AddSeconds(10);
            timer.Interval = 300;
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied first because clicking or closing changes it. A form counts
                // as the save dialog when one of its direct child buttons reads Save.
                foreach (Form dialog in new System.Collections.ArrayList(Application.OpenForms))
                {
                    Control[] kids = new Control[dialog.Controls.Count];
                    dialog.Controls.CopyTo(kids, 0);
                    Button save = (Button)kids.FirstOrDefault(k => k is Button && k.Text == "Save");
                    if (save == null)
                    {
                        continue;
                    }
                    if (DateTime.Now > end)
                    {
                        timer.Stop();
                        dialog.Close();
                        return;
                    }
                    // The path goes into plain ComboBoxes, skipping any whose text contains "(*.",
                    // the file-type filter.
                    foreach (Control k in kids.Where(k => k.GetType() == typeof(ComboBox) && !k.Text.Contains("(*.")))
                    {
                        k.Text = path;
                    }
                    save.PerformClick();
                    return;
                }
                // The timer stops itself once the file exists, that is, after the save has gone
                // through.
                if (File.Exists(path))
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Closes each message box as it opens and counts it; onBox, when given, gets the count
        /// before the box closes.
        /// </summary>
        public sealed class MessageBoxes : IDisposable
        {
            private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            private readonly System.Collections.Generic.List<Form> seen = new System.Collections.Generic.List<Form>();

            public MessageBoxes(Action<int> onBox = null)
            {
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in new System.Collections.ArrayList(Application.OpenForms))
                    {
                        // Boxes are recognised by type name. seen keeps a box still listed on a
                        // later tick from being counted twice, and onBox gets 1 for the first box.
                        if (box.GetType().Name == "MessageBoxForm" && !seen.Contains(box))
                        {
                            seen.Add(box);
                            if (onBox != null)
                            {
                                onBox(seen.Count);
                            }
                            box.Close();
                        }
                    }
                };
                timer.Start();
            }

            public int Count
            {
                get { return seen.Count; }
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        public string SoftText(int n)
        {
            DualFontButton b = Get<DualFontButton>("btn" + n);
            return b.Text1 + "|" + b.Text2;
        }

        /// <summary>F12, then waits for the PM thread to release the sensor and end.</summary>
        public void Close()
        {
            if (Form.IsDisposed)
            {
                return;
            }
            // The thread is read before F12, so the wait watches the thread that was running when
            // the key was pressed; a null thread passes at once.
            Thread pm = Get<Thread>("PMThread");
            Form.ManageKeyShortcut(Keys.F12);
            DateTime end = DateTime.Now.AddSeconds(10);
            // Messages are pumped while waiting, so UI work queued during shutdown still runs;
            // after 10 s the assert fails.
            while (pm != null && pm.IsAlive && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.False(pm != null && pm.IsAlive, "PM thread still running after F12");
        }

        public void Dispose()
        {
            // Hidden rigs skip F12, so a PM thread, if any, is not waited for; the form is
            // disposed either way.
            if (Form.Visible)
            {
                Close();
            }
            Form.Dispose();
        }
    }
}
