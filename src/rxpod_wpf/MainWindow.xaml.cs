using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Shell;


namespace rxpod_wpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        public bool left = false;
        public StringBuilder sb = new StringBuilder();

        public string ip = "127.0.0.1";
        public int port = 2333;

        /// <summary>
        /// Constructor! Contains all the init code for the application.
        /// </summary>
        public MainWindow()
        {
            //we first run WPF's init
            this.InitializeComponent();

            //ensure the right image is hidden
            icoSignature.Visibility = Visibility.Hidden;
            icoID.Visibility = Visibility.Visible;

            //we let the backend program what this window's variable name is
            backend.mwref = this;
            DBsettings.DBsettings_init();

            XMLsettings.Settings setting = new XMLsettings.Settings();
            if (setting.GetSetting("Popup/IP", "127.0.0.1").Length > 0)
            {
                ip = setting.GetSetting("Popup/IP", "127.0.0.1");
                port = Int32.Parse(setting.GetSetting("Popup/Port", "2333"));
            }

            //set the boolean to the value in the file
            if (setting.GetSetting("Popup/Left", "FALSE") != "FALSE")
            {
                this.left = true;
            }


            //init the connection thread.
            backend.setupClient(ip, port);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            backend.gobbleKey(e.Key);
            e.Handled = true;
        }

        private void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            backend.gobbleKey(e.Key);
            e.Handled = true;
        }

        private void autoUpdater_ReadyToBeInstalled(object sender, EventArgs e)
        {
            autoUpdater.InstallNow();
        }

        private void popupError_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            popupError.IsOpen = false;
        }

        private void popupNotice_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            popupNotice.IsOpen = false;
        }
    }
}
