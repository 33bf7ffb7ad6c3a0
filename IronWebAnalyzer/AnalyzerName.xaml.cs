/*
 * Modal dialog whose OK button only sets DialogResult to true, which closes the window and makes
 * ShowDialog return true.
 */
using System.Windows;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for AnalyzerName.xaml
    /// </summary>
    public partial class AnalyzerName : Window
    {
        public AnalyzerName()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
