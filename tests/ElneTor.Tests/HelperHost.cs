using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElneTor;

namespace ElneTor.Tests
{
    /// <summary>
    /// Runs a HelperForm as Program.Main does, on its own UI thread, against a database in a
    /// folder of its own; the config rows given are written before the start reads them.
    /// </summary>
    public sealed class HelperHost : IDisposable
    {
        public readonly string Dir;
        public HelperForm Form;
        public bool Started;
        private readonly Thread ui;

        public HelperHost(string dir = null, Dictionary<string, string> config = null, string[] args = null)
        {
            Dir = dir ?? NewDir();
            Directory.CreateDirectory(Path.Combine(Dir, "download"));
            ManualResetEvent ready = new ManualResetEvent(false);
            Exception error = null;
            ui = new Thread(() =>
            {
                try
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
                    Started = Form.Start(args ?? new string[0]);
                    if (!Started)
                    {
                        ready.Set();
                        return;
                    }
                    Form.Load += (s, e) => ready.Set();
                    Application.Run(Form);
                }
                catch (Exception e)
                {
                    error = e;
                    ready.Set();
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            if (!ready.WaitOne(30000) || error != null)
            {
                throw new Exception("the helper did not start", error);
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
            return (T)typeof(HelperForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        /// <summary>Calls a private handler or method of the form on its UI thread.</summary>
        public object Call(string name, params object[] args)
        {
            MethodInfo method = typeof(HelperForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return Ui(() => method.Invoke(Form, args));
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
                ui.Join(10000);
            }
        }
    }
}
