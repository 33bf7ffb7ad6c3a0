using System.Linq;
using System.Windows;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for UrlList.xaml
    /// </summary>
    public partial class UrlList : Window
    {
        public UrlList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The non-empty lines of the text box
        /// </summary>
        public string[] Urls
        {
            get
            {
                // CRLF splits into an empty piece between \r and \n. Blank and whitespace-only
                // pieces are dropped, so "a\r\n\r\n b " gives ["a", "b"].
                return txtURLs.Text.Split('\r', '\n')
                    .Select(x => x.Trim()).Where(x => x != "").ToArray();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
