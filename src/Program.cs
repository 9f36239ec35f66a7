/*
 * Builds a HelperForm, hands it the command-line arguments, and runs its message loop only when
 * Start returns true.
 */
using System;
using System.Windows.Forms;

namespace ElneTor
{
    static class Program
    {
        /// <summary>
        /// 程序入口: 参数可以是一个dsud://任务
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            HelperForm form = new HelperForm();
            if (form.Start(args))
            {
                Application.Run(form);
            }
            else
            {
                // Start returned false, so the form never runs and is released here.
                form.Dispose();
            }
        }
    }
}
