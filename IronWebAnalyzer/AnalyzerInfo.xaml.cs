/*
 * Shows an analyzer through data binding, with the analyzer as the window's DataContext; OK closes
 * the dialog with a true result.
 */
using System.Windows;
using WebAnalyzer.Analyzers;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for AnalyzerInfo.xaml
    /// </summary>
    public partial class AnalyzerInfo : Window
    {
        public AnalyzerInfo(Analyzer Analyzer)
        {
            InitializeComponent();
            DataContext = Analyzer;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
