/*
 * Edits one analyzer script at a time. The text boxes are the working copy, and the analyzer field
 * holds what was last loaded plus the test address list, which has no text box. ShowAnalyzer
 * copies the analyzer into the boxes and WriteFields copies the boxes back, so Save, Save As and
 * Install always write what is on screen. Run downloads each test URL once and caches the result
 * in Downloads until New, a successful Open or ClearDownloads empties it. It then hands the cached
 * pages, with the unsaved code, to the Runner window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using WebAnalyzer.Analyzers;
using WebAnalyzer.UrlInfo;

namespace AnalyzerEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Replaced, not edited in place, by New and by a successful Open; its FilePath decides
        /// whether Save asks for a file name.
        /// </summary>
        Analyzer analyzer = new Analyzer();
        /// <summary>
        /// Pages fetched for test runs, matched by URL, and kept between runs so a repeated run
        /// doesn't download them again.
        /// </summary>
        List<UrlContent> Downloads = new List<UrlContent>();

        public MainWindow()
        {
            InitializeComponent();
        }

        void ShowAnalyzer()
        {
            txtName.Text = analyzer.Name;
            txtContentTypes.Text = String.Join("; ", analyzer.ContentTypes);
            txtAuthor.Text = analyzer.Author;
            txtContact.Text = analyzer.Contact;
            txtUrl.Text = analyzer.Url;
            txtDescription.Text = analyzer.Description;
            txtCode.Text = analyzer.Code;
        }

        /// <summary>
        /// TestAddress comes from the current analyzer, not from Target, because it is set through
        /// the test URL dialog and has no box; a null address becomes an empty string.
        /// </summary>
        void WriteFields(Analyzer Target)
        {
            Target.Name = txtName.Text;
            Target.ContentTypes = txtContentTypes.Text.Split(';');
            Target.Author = txtAuthor.Text;
            Target.Contact = txtContact.Text;
            Target.Url = txtUrl.Text;
            Target.Description = txtDescription.Text;
            Target.TestAddress = analyzer.TestAddress ?? "";
            Target.Code = txtCode.Text;
        }

        void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            analyzer = new Analyzer();
            txtName.Text = txtContentTypes.Text = txtAuthor.Text = txtContact.Text = txtUrl.Text = txtDescription.Text = txtCode.Text = "";
            // Emptying the cache keeps the previous analyzer's test pages out of the next run.
            Downloads.Clear();
        }

        void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog Open = new Microsoft.Win32.OpenFileDialog();
            Open.Filter = "Iron Python Analyzer File(*.py)|*.py|All Files(*.*)|*.*";
            if (Open.ShowDialog() != true)
                return;
            try
            {
                // Loads into a separate object, so a file that fails to load leaves the current
                // analyzer and the boxes untouched and the error is only shown.
                Analyzer Loaded = new Analyzer();
                Loaded.Load(Open.FileName);
                analyzer = Loaded;
                ShowAnalyzer();
                Downloads.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a file path, for example after New, saving falls back to the Save As dialog.
            if (String.IsNullOrEmpty(analyzer.FilePath))
                SaveAs_Executed(sender, e);
            else
            {
                WriteFields(analyzer);
                analyzer.Save();
            }
        }

        void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog Save = new Microsoft.Win32.SaveFileDialog();
            Save.Filter = "Iron Python Analyzer File(*.py)|*.py";
            // Cancelling the dialog writes nothing, not even the boxes into the analyzer.
            if (Save.ShowDialog() == true)
            {
                WriteFields(analyzer);
                analyzer.Save(Save.FileName);
            }
        }

        string[] TestUrls
        {
            // Test URLs are kept as one semicolon-separated string with empty pieces dropped, so
            // "a;;b;" gives two URLs and a null address gives none.
            get { return (analyzer.TestAddress ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        void SetTestPath_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TestURLs Dialog = new TestURLs(TestUrls) { Owner = this };
            // On OK the dialog's lines become the stored list, joined by semicolons with blank
            // lines dropped; WriteFields carries it into the next save.
            if (Dialog.ShowDialog() == true)
                analyzer.TestAddress = String.Join(";", Dialog.txtURLs.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        void Run_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (string Url in TestUrls)
            {
                // An already cached URL is not fetched again, so a changed page needs
                // ClearDownloads before it is refetched.
                if (Downloads.Exists(x => x.URL == Url))
                    continue;
                UrlContent Content = new UrlContent(Url);
                Content.DownloadContent();
                // Only fully received pages are cached; a failed URL is reported and tried again
                // on the next run.
                if (Content.DownloadStatus == UrlDownloadStatuses.ContentRecieved)
                    Downloads.Add(Content);
                else
                    MessageBox.Show("Could not download '" + Url + "'\n" + Content.FatalErrorMessage, "Download", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Only cached pages still in the test list are passed, leaving out pages kept from
            // URLs since removed; the code comes straight from the box, so unsaved edits run.
            new Runner(Downloads.Where(x => TestUrls.Contains(x.URL)).ToArray(), txtCode.Text) { Owner = this }.ShowDialog();
        }

        void ClearDownloads_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Downloads.Clear();
        }

        void Install_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // the folder Iron Web Analyzer loads its analyzers from at start
            string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IronWebAnalyzer", "Analyzers");
            // The file name is the analyzer name as typed; an existing file with that name stops
            // the install instead of being overwritten.
            string FileName = Path.Combine(Folder, txtName.Text + ".py");
            if (File.Exists(FileName))
            {
                MessageBox.Show("There is another analyzer with this name. You cann't install two analyzers with one name", "Name", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Directory.CreateDirectory(Folder);
            // A fresh Analyzer is written, so the edited analyzer's FilePath is not changed by
            // installing.
            Analyzer Installed = new Analyzer();
            WriteFields(Installed);
            Installed.Save(FileName);
            MessageBox.Show("'" + txtName.Text + "' is installed. Iron Web Analyzer loads it at its next start.", "Install", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutBox { Owner = this }.ShowDialog();
        }
    }
}
