/*
 * Provides a dialog for editing a list of test URLs as multi-line text, plus a converter between a
 * string array and newline-separated text. The dialog closes with a true result only when every
 * non-empty line is a well-formed absolute URI. AnalyzerCommands declares routed commands for the
 * windows, and Run is bound to F5.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
namespace AnalyzerEditor
{
    /// <summary>
    /// Interaction logic for TestURLs.xaml
    /// </summary>
    public partial class TestURLs
    {
        public TestURLs(string[] URLs)
        {
            this.URLs = URLs;
            
            InitializeComponent();
        }
        #region data
        string[] urls;
        public string[] URLs
        {
            get
            {
                return urls;
            }
            set
            {
                urls = value;
            }
        }
        #endregion
        #region events
        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Trimming drops leading and trailing blank lines, and the trimmed text is written
            // back into the box.
            txtURLs.Text = txtURLs.Text.Trim();
            string urls = txtURLs.Text;
            // RemoveEmptyEntries skips blank lines between URLs, but a line holding only spaces is
            // kept and fails validation.
            string[] links = urls.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < links.Length; i++)
            {
                string url = links[i];
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    MessageBox.Show("'" + url + "' is not valid absolute URL\nRemember to add 'http://' to all of your URLs", "URL Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return ;
                }
            }
            DialogResult = true;
        }
        #endregion
    }
    /// <summary>
    /// Convert joins the array with Environment.NewLine: ["a","b"] becomes "a" NewLine "b", and a
    /// null or empty array gives null. ConvertBack turns NewLine into "\n" before splitting, so a
    /// trailing newline yields a final empty string.
    /// </summary>
    [ValueConversion(typeof(string[]), typeof(string))]
    public class CContentType : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            
            string[] urls = (string[])(value);
            if (urls.Length == 0) return null;
            string text = urls[0];
            for (int i = 1; i < urls.Length; i++)
            {
                text += Environment.NewLine + urls[i];
            }
            return text;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            string urls = (string)value;

            urls = urls.Replace(Environment.NewLine, "\n");
            string[] lnk = urls.Split('\n');
            return lnk;
        }
    }
    public static class AnalyzerCommands
    {
        public static readonly RoutedUICommand SetTestPath = new RoutedUICommand("Set Test Path", "Set Test Path", typeof(Window));
        public static readonly RoutedUICommand ClearDownloads = new RoutedUICommand("Clear list of downloads", "Clear Downloads", typeof(Window));
        public static readonly RoutedUICommand Install = new RoutedUICommand("Install Analyzer", "InstallAnalyzer", typeof(Window));
        public static readonly RoutedUICommand Run;
        /// <summary>
        /// Run needs a gesture collection holding F5, so it is built here instead of in a field
        /// initializer.
        /// </summary>
        static AnalyzerCommands()
        {
            InputGestureCollection collection = new InputGestureCollection();
            collection.Add(new KeyGesture(System.Windows.Input.Key.F5));
            Run = new RoutedUICommand("Run Analyzer", "Run", typeof(Window), collection);
        }
    }
}
