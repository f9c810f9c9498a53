using System;
using System.Windows.Forms;

namespace ZenriVo
{
    /// <summary>
    /// Start of the program: reads the settings, creates the main window and runs it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Main entry point of the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args));
        }
    }
}
