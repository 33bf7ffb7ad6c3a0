/*
 * Shows the about window, where each of the four click handlers passes a fixed web or mail address
 * to Process.Start, which hands it to the shell so that the default browser or mail program opens
 * it.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void Python_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://IronPython.CodePlex.com");
        }

        private void Iron_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://project-home.example");
        }

        private void Agility_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://htmlagilitypack.codeplex.com/");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // A mailto address makes the shell start the default mail client instead of a browser.
            System.Diagnostics.Process.Start("mailto:author@mail.example");
        }
    }
}
