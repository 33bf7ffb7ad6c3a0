/*
 * Options dialog for the proxy choice, the proxy address and port, and the download timeout, all
 * held in the application's default settings. The constructor copies the current settings into the
 * controls. The OK handler runs IsValid, and only after it passes does Save write the controls
 * back to the settings and the window close with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using WebAnalyzer;
using UrlInfo = WebAnalyzer.UrlInfo;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window
    {
        public Options()
        {
            InitializeComponent();

            ProxyMode = IronWebAnalyzer.Properties.Settings.Default.HaveProxy;

            txtProxy.Text = IronWebAnalyzer.Properties.Settings.Default.ProxyAddress;

            txtPort.Text = IronWebAnalyzer.Properties.Settings.Default.ProxyPort.ToString();

            txtDownloadTimeout.Text = IronWebAnalyzer.Properties.Settings.Default.Timeout.ToString();
        }

        /// <summary>
        /// The three radio buttons stand for the proxy mode. The getter tests the no-proxy button
        /// and then the system button, and treats anything else as a specified proxy, including the
        /// case where no button is checked.
        /// </summary>
        UrlInfo.ProxyModes ProxyMode
        {
            get
            {
                if (rdbDisableProxy.IsChecked.GetValueOrDefault())
                    return UrlInfo.ProxyModes.NoProxy;
                if (rdbSystemProxy.IsChecked.GetValueOrDefault())
                    return UrlInfo.ProxyModes.SystemProxy;

                return UrlInfo.ProxyModes.SpecifiedProxy;
            }
            set
            {
                switch (value)
                {
                    case UrlInfo.ProxyModes.NoProxy:
                        rdbDisableProxy.IsChecked = true;
                        break;
                    case UrlInfo.ProxyModes.SpecifiedProxy:
                        rdbCustomProxy.IsChecked = true;
                        break;
                    case UrlInfo.ProxyModes.SystemProxy:
                        rdbSystemProxy.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Expects IsValid to have passed first, because int.Parse throws on text it cannot read.
        /// The address and port are stored only in the specified-proxy mode, so the other modes
        /// keep the earlier values in the settings.
        /// </summary>
        private void Save()
        {
            IronWebAnalyzer.Properties.Settings.Default.HaveProxy = ProxyMode;

            if (ProxyMode == UrlInfo.ProxyModes.SpecifiedProxy)
            {
                IronWebAnalyzer.Properties.Settings.Default.ProxyAddress = txtProxy.Text;
                IronWebAnalyzer.Properties.Settings.Default.ProxyPort = int.Parse(txtPort.Text);
            }

            IronWebAnalyzer.Properties.Settings.Default.Timeout = int.Parse(txtDownloadTimeout.Text);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                Save();
                // Setting DialogResult closes the dialog and hands true back to the caller of
                // ShowDialog.
                DialogResult = true;
            }
        }

        private bool IsValid()
        {
            if (rdbCustomProxy.IsChecked == true)
            {
                // Building a WebProxy from the text and the parsed port serves only as a check: a
                // port that is not an integer, or an address that WebProxy rejects, throws and is
                // reported.
                try
                {
                    //Check to ensure the given data type is Ok
                    IWebProxy p = new WebProxy(txtProxy.Text, int.Parse(txtPort.Text));

                }
                catch
                {
                    System.Windows.MessageBox.Show("The Proxy information is not valid", "Proxy",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            int ret;
            // Only the integer form is checked, so zero or negative timeouts pass.
            if (int.TryParse(txtDownloadTimeout.Text, out ret) == false)
            {
                System.Windows.MessageBox.Show("Timeout is not valid integer value", "Timeout",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }
    }
}
