/*
 * Shows one URL's downloaded data by making its UrlContent the window's DataContext for binding.
 */
using System.Windows;
using WebAnalyzer.UrlInfo;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for URLInfo.xaml
    /// </summary>
    public partial class URLInfo : Window
    {
        public URLInfo(UrlContent Content)
        {
            InitializeComponent();
            DataContext = Content;
        }
    }
}
