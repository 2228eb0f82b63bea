/*
 * Starts the WPF application only when no other instance already holds the Unique key, and
 * registers exceptional.handlers before the App is created. A second launch shows a message and
 * exits instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AutomaticUpdaterWPF;

namespace rxpod_wpf
{
    public partial class App : Application, Microsoft.Shell.ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            if (Microsoft.Shell.SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                exceptional.handlers.addHandler();
                var application = new App();
                application.InitializeComponent();
                application.Run();
                // Runs after Run returns and releases the single-instance hold, so a later launch
                // can start as the first instance.
                Microsoft.Shell.SingleInstance<App>.Cleanup();
            }
            else
            {
                System.Windows.MessageBox.Show("Application already running");
            }
        }

        private const string Unique = "{0EB2FC7A-3E6C-41c5-80B2-E28F7978661D}";

        #region ISingleInstanceApp Members
        /// <summary>
        /// Command-line arguments from later launches are ignored.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return true;
        }
        #endregion
    }
}
