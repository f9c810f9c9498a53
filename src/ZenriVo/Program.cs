using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UnfoldSettings;
using ApplicationContext = UnfoldSettings.ApplicationContext;

namespace ZenriVo
{
    /// <summary>
    /// Start of the program: reads the settings and the command line, creates the main window and runs it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Main entry point of the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Settings are read before the command line so that switches such as /mode: are
            // applied on top of the stored values.
            ReadSettings();
            string[] asFiles = ReadCommandLine(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Settings are saved only when the application exits, not after each change.
            Application.ApplicationExit += (sender, e) => WriteSettings();
            Application.Run(new MainForm(asFiles));
        }

        /// <summary>
        /// Reads the settings file of the user folder (created with plain defaults on first start) and makes
        /// its settings the current ones.
        /// </summary>
        public static void ReadSettings()
        {
            Settings settings = SettingsManager.ReadSettings(false);
            MaterialUtilities.SetSettings(settings);
            // The settings are written straight back, so the settings file exists from the first
            // start even if the program never reaches a normal exit.
            SettingsManager.WriteSettings(settings, false);
        }

        /// <summary>
        /// Writes the current settings back to the settings file.
        /// </summary>
        public static void WriteSettings()
        {
            SettingsManager.WriteSettings(SettingsManager._settings, true);
        }

        /// <summary>
        /// Sets the launch context from the command line and returns the files it names. Switches:
        /// /caller:NAME (ApplicationContext.CallerApp, e.g. PROFIRST or STANDALONE), /options:VALUE,
        /// /dest:FOLDER (UnfoldDestFolder), /mode:NAME (a LufMode name, SettingsManager._eLufMode),
        /// /shutdown (ShutDownAfterUnfold), /rectangle (ComputeOptimizedRectangle), /material (AddMaterialAttributes).
        /// Every other argument is a file or folder to open.
        /// </summary>
        public static string[] ReadCommandLine(string[] args)
        {
            List<string> lsFiles = new List<string>();
            // Switches are matched without regard to case. A switch given twice keeps its last
            // value, and a prefix switch with nothing after the colon stores an empty value.
            foreach (string sArg in args)
            {
                string sValue;
                if (TryGetSwitch(sArg, "/caller:", out sValue))
                {
                    ApplicationContext.CallerApp = sValue;
                }
                else if (TryGetSwitch(sArg, "/options:", out sValue))
                {
                    ApplicationContext.Options = sValue;
                }
                else if (TryGetSwitch(sArg, "/dest:", out sValue))
                {
                    ApplicationContext.UnfoldDestFolder = sValue;
                }
                else if (TryGetSwitch(sArg, "/mode:", out sValue))
                {
                    // Case is ignored. A value that does not parse leaves the current LufMode
                    // unchanged.
                    if (Enum.TryParse(sValue, true, out LufMode eMode))
                    {
                        SettingsManager._eLufMode = eMode;
                    }
                }
                else if (string.Equals(sArg, "/shutdown", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationContext.ShutDownAfterUnfold = true;
                }
                else if (string.Equals(sArg, "/rectangle", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationContext.ComputeOptimizedRectangle = true;
                }
                else if (string.Equals(sArg, "/material", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationContext.AddMaterialAttributes = true;
                }
                else
                {
                    // Any argument not matched above is taken as a file or folder, including an
                    // unknown switch starting with '/'.
                    lsFiles.Add(sArg);
                }
            }
            return lsFiles.ToArray();
        }

        /// <summary>
        /// Case-insensitive prefix match. The value is the rest of the argument, e.g. "/Dest:out"
        /// with "/dest:" gives "out".
        /// </summary>
        private static bool TryGetSwitch(string sArg, string sName, out string sValue)
        {
            bool bFound = sArg.StartsWith(sName, StringComparison.OrdinalIgnoreCase);
            sValue = bFound ? sArg.Substring(sName.Length) : null;
            return bFound;
        }
    }
}
