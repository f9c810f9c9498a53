using System;
using System.Windows.Forms;
using UnfoldSettings;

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
            ReadSettings();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ApplicationExit += (sender, e) => WriteSettings();
            Application.Run(new MainForm(args));
        }

        /// <summary>
        /// Reads the settings file of the user folder (created with plain defaults on first start) and makes
        /// its settings the current ones.
        /// </summary>
        public static void ReadSettings()
        {
            Settings settings = SettingsManager.ReadSettings(true);
            MaterialUtilities.SetSettings(settings);
            SettingsManager.WriteSettings(settings, false);
        }

        /// <summary>
        /// Writes the current settings back to the settings file.
        /// </summary>
        public static void WriteSettings()
        {
            SettingsManager.WriteSettings(SettingsManager._settings, true);
        }
    }
}
