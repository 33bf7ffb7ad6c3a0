/*
 * Dialog for choosing how URLs matched by a filter are analyzed: the combo box lists the three
 * analyze modes with full analysis preselected, and SelectedAnalyzeMode reads the choice back
 * after OK sets a true result.
 */
using System.Windows;
using WebAnalyzer.UrlInfo;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for UrlFilterInfo.xaml
    /// </summary>
    public partial class UrlFilterInfo : Window
    {
        public UrlFilterInfo()
        {
            InitializeComponent();
            cmbAnalyzeMode.ItemsSource = new AnalyzeModes[] { AnalyzeModes.FullAnalyze, AnalyzeModes.HeadAnalyze, AnalyzeModes.NotAnalyze };
            cmbAnalyzeMode.SelectedIndex = 0;
        }

        public AnalyzeModes SelectedAnalyzeMode
        {
            get { return (AnalyzeModes)cmbAnalyzeMode.SelectedItem; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
