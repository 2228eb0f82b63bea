/*
 * Hosts the idle page's WebBrowser and keeps it contained. Keystrokes go to backend.gobbleKey
 * instead of the page, navigation is cancelled unless the host matches the allowed domain, and
 * links that would open a new window are rewritten to open in place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using mshtml;

namespace rxpod_wpf
{
    /// <summary>
    /// Interaction logic for idle.xaml
    /// </summary>
    public partial class Page1 : Page
    {
        public Page1()
        {
            InitializeComponent();
        }

        private void webBrowser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            backend.gobbleKey(e.Key);
            // Marking the event handled keeps every key from reaching the browser.
            e.Handled = true;
        }

        private void webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The lowercased host must be the allowed name itself or one of its subdomains.
            if (!(("." + e.Uri.DnsSafeHost.ToLower()).EndsWith(".supplier.example")))
            {
                e.Cancel = true;
            }

        }

        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {

            {
                HTMLDocument doc = (HTMLDocument)webBrowser.Document;
                // Each anchor has its own try, so an anchor that throws does not stop the rest
                // from being rewritten.
                foreach (mshtml.HTMLAnchorElement link in doc.all.tags("A"))
                {
                    try
                    {
                        if (link.target.Equals("_blank", StringComparison.OrdinalIgnoreCase))
                        {
                            link.target = "_self";
                        }
                    }
                    catch { }
                }
            }

        }

    }
}
