/*
 * Starts the Windows Forms app with visual styles, then runs the main form, titled "Quick Renamer
 * <runtime version>-1.0.1".
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuickRenamer
{
    static class Program
    {
        // Application specifics
        public const string APP_NAME = "Quick Renamer";
        public const string APP_VERSION = "1.0.1";

        /// <summary>
        /// Main entry point
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or it throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);

            // Retrieve .NET Version
            String dotNetVersion = RuntimeEnvironment.GetSystemVersion();
            Application.Run(new QRIndexForm(APP_NAME + " " + dotNetVersion + "-" + APP_VERSION));
        }
    }
}
