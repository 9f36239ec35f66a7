using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElneTor;
using ElneTor.Entities;
using ElneTor.Views;

namespace ElneTor.Tests
{
    /// <summary>
    /// Runs a HelperForm as Program.Main does (Start, then the window with its message loop)
    /// against a database in a folder of its own; the config rows given are written before the
    /// start reads them. Mono's X11 driver wants one GUI thread, so every host's window lives on
    /// one shared UI thread.
    /// </summary>
    public sealed class HelperHost : IDisposable
    {
        public readonly string Dir;
        public HelperForm Form;
        public bool Started;
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private static Control marshal;

        /// <summary>The shared UI thread's marshalling control, made on first use.</summary>
        private static Control Marshal()
        {
            lock (answeredAll)
            {
                if (marshal == null)
                {
                    ManualResetEvent made = new ManualResetEvent(false);
                    Thread ui = new Thread(() =>
                    {
                        marshal = new Control();
                        marshal.CreateControl();
                        IntPtr handle = marshal.Handle;
                        made.Set();
                        Application.Run();
                    });
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.IsBackground = true;
                    ui.Start();
                    made.WaitOne();
                }
                return marshal;
            }
        }

        private static readonly object answeredAll = new object();

        public HelperHost(string dir = null, Dictionary<string, string> config = null, string[] args = null, Action<HelperForm> beforeStart = null)
        {
            Dir = dir ?? NewDir();
            Directory.CreateDirectory(Path.Combine(Dir, "download"));
            ManualResetEvent ready = new ManualResetEvent(false);
            Marshal().Invoke((Action)(() =>
            {
                Form = new HelperForm();
                Form.DbPath = Path.Combine(Dir, "ElneTor.db");
                string err = string.Empty;
                Form.OpenOrCreateDb(Form.DbPath, ref err);
                Dictionary<string, string> rows = new Dictionary<string, string>
                {
                    { "DownloadFileSavePath", Path.Combine(Dir, "download") },
                    { "UdpPort", "17911" },
                    { "RetryInterval", "1" },
                    { "RetryMaxTimes", "1" },
                };
                if (config != null)
                {
                    foreach (KeyValuePair<string, string> row in config)
                    {
                        rows[row.Key] = row.Value;
                    }
                }
                foreach (KeyValuePair<string, string> row in rows)
                {
                    Form.UpdateHelperConfig(Form.DbPath, row.Key, row.Value, ref err);
                }
                if (beforeStart != null)
                {
                    beforeStart(Form);
                }
                Started = Form.Start(args ?? new string[0]);
                if (Started)
                {
                    Form.Load += (s, e) => ready.Set();
                    Form.Show();
                }
            }));
            if (!Started || !ready.WaitOne(30000))
            {
                throw new Exception("the helper did not start");
            }
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elnetor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>Reads a private field of the form.</summary>
        public T Field<T>(string name)
        {
            return FieldOf<T>(Form, name);
        }

        /// <summary>Calls a private handler or method of the form on its UI thread.</summary>
        public object Call(string name, params object[] args)
        {
            return Ui(() => CallOn(Form, name, args));
        }

        /// <summary>Calls a private method of any object (on the calling thread).</summary>
        public static object CallOn(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>Reads a private field of any object.</summary>
        public static T FieldOf<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>The tasks the helper shows with this file name.</summary>
        public List<TaskInfo> Tasks(string name)
        {
            return Ui(() => Field<List<UcTaskPanel>>("TaskPanels").Select(p => p.UcTaskInfo).Where(t => t.TaskFileName == name).ToList());
        }

        /// <summary>Waits until a task with this file name has the status, and returns it.</summary>
        public TaskInfo WaitStatus(string name, int status, int seconds)
        {
            WaitFor(() => Tasks(name).Any(t => t.StatusId == status), seconds, name + " in status " + status);
            return Tasks(name).First(t => t.StatusId == status);
        }

        /// <summary>Waits (up to the timeout, in seconds) until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("waited in vain for " + what);
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// On a thread of its own, waits for a window whose type is named typeName (a dialog the
        /// helper shows, MessageBoxForm for a message box) and acts on it on the UI thread.
        /// </summary>
        public Task Answer(string typeName, Action<Form> act)
        {
            return Task.Run(() =>
            {
                Form found = null;
                WaitFor(() => (found = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible && !answered.Contains(f)))) != null, 30, typeName);
                lock (answered)
                {
                    answered.Add(found);
                }
                Ui(() => act(found));
            });
        }

        /// <summary>All the text a dialog holds: its title, its controls' texts and its string fields.</summary>
        public static string TextOf(Form dialog)
        {
            return dialog.Text + string.Join("|", All(dialog).Select(c => c.Text))
                + string.Join("|", dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(dialog)));
        }

        /// <summary>Clicks the button with this text on a dialog.</summary>
        public static void Click(Form dialog, string text)
        {
            All(dialog).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public void Dispose()
        {
            if (Started)
            {
                Ui(() =>
                {
                    Form.Config.ExitOrMinisize = true;
                    Form.Close();
                });
            }
        }
    }
}
