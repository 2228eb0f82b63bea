/*
 * Stand-in for the AutomaticUpdaterWPF update control, which checks an update server, downloads
 * updates and installs them. No package registry serves it, so this plain control holds only what
 * MainWindow and backend call: ForceCheckForUpdate raises ReadyToBeInstalled as if an update had
 * been downloaded, and InstallNow records that the install was asked for.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace wyDay.Controls
{
    public class AutomaticUpdater : FrameworkElement
    {
        public event EventHandler ReadyToBeInstalled;

        public void ForceCheckForUpdate()
        {
            if (ReadyToBeInstalled != null)
            {
                ReadyToBeInstalled(this, EventArgs.Empty);
            }
        }

        public void InstallNow()
        {
            Trace.WriteLine("AutomaticUpdater: install of the downloaded update requested");
        }
    }
}

// App.xaml.cs imports this namespace, which the compiler knows only through a type in it.
namespace AutomaticUpdaterWPF
{
    internal static class NamespaceMarker
    {
    }
}
