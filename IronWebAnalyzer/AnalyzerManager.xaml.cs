/*
 * Window for installing, removing and enabling analyzer scripts, and for saving or loading sets of
 * analyzer states as package files. The grid is bound to the shared analyzer list kept by the
 * WebAnalyzer.Analyzers.AnalyzerManager class, and each change goes through that class before the
 * grid's DataContext is reassigned. Installing copies the chosen .py file into
 * App.AnalyzerDirectory under the analyzer's own name, and removing deletes that file before
 * unregistering the analyzer. A package is a text file in the Packages folder under
 * PackagesDirectory that holds the names of inactive analyzers, one per line, written by
 * SaveActiveAnalyzers and read back by LoadActiveAnalyzers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebAnalyzer.Analyzers;
using WebAnalyzer;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for AnalyzerManager.xaml
    /// </summary>
    public partial class AnalyzerManager : Window
    {
        public AnalyzerManager()
        {
            InitializeComponent();
            // Inside this class the short name AnalyzerManager means this window, so the shared
            // list has to be reached through its full namespace.
            AnalyzersGrid.DataContext = WebAnalyzer.Analyzers.AnalyzerManager.AnalyzerList;
        }

        private void AnalyzersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the primary selected item's description is shown, and with nothing selected the
            // label keeps its previous text.
            if (AnalyzersGrid.SelectedItems.Count > 0)
            {
                lblDescription.Content = (AnalyzersGrid.SelectedItem as Analyzer).Description;
            }
        }

        private void Install_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.Filter = "Iron Python Analyzer File(*.py)|*.py|All Files(*.*)|*.*";
            openFile.CheckFileExists = true;
            bool? result = openFile.ShowDialog();
            if (result.HasValue && result.Value)
            {
                try
                {
                    // A FileLoadException thrown while the script is loaded or installed is
                    // reported by the first catch below.
                    Analyzer a = new Analyzer(openFile.FileName);

                    // The AnalyzerInfo dialog must return true to go on; any other result leaves
                    // both the disk and the analyzer list untouched.
                    result = new AnalyzerInfo(a) { Owner = this }.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        //Copy Analyzer File
                        string dir = App.AnalyzerDirectory;
                        if (false == Directory.Exists(dir))
                            Directory.CreateDirectory(dir);

                        // The file is named after the analyzer's Name, not after the picked file,
                        // and GetFileName drops any directory part, so a Name of a\b yields b.py.
                        string newFileName = Path.Combine(dir, Path.GetFileName(a.Name + ".py"));
                        // File.Copy without overwrite throws IOException when the target already
                        // exists, and the second catch reports that as a duplicate name. The
                        // registered Analyzer is then built from the copy, so it points at the
                        // installed path.
                        File.Copy(openFile.FileName, newFileName);

                        //Add analyzer to manager
                        WebAnalyzer.Analyzers.AnalyzerManager.AddAnalyzer(new Analyzer(newFileName));

                        //Update Analyzers Grid
                        AnalyzersGrid.DataContext = WebAnalyzer.Analyzers.AnalyzerManager.AnalyzerList;
                    }
                }
                catch (FileLoadException fex)
                {
                    // FileLoadException derives from IOException, so it has to be caught first or
                    // the duplicate-name message would replace its own text.
                    MessageBox.Show(fex.Message, "Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (IOException)
                {
                    // Every other IOException lands here with the duplicate-name text, including
                    // the failed copy onto an existing file.
                    System.Windows.MessageBox.Show("There is another analyzer with this name." +
                        " You cann't add two analyzer with one name", "Name", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string message;
            // Remove_CanExecute keeps this command disabled while the selection is empty, so
            // SelectedItem is not null in the single-item branch. For example, three selected rows
            // give "3 analyzers".
            if (AnalyzersGrid.SelectedItems.Count > 1)
                message = AnalyzersGrid.SelectedItems.Count.ToString() + " analyzers";
            else
                message = "'" + (AnalyzersGrid.SelectedItem as Analyzer).Name + "'";

            MessageBoxResult result = MessageBox.Show("When an analyzer uninstalled it cannot be recovered.\nAre you sure you want to remove " + message + " from installed analyzers ?", "Remove", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            // Each analyzer has its own try, so one failed delete does not stop the rest. The file
            // is deleted before the analyzer is unregistered, so an analyzer whose file cannot be
            // deleted stays installed.
            foreach (Analyzer analyzer in AnalyzersGrid.SelectedItems)
            {
                try
                {
                    //Remove analyzer file with it
                    File.Delete(analyzer.FilePath);

                    //Remove analyzer from manager
                    WebAnalyzer.Analyzers.AnalyzerManager.RemoveAnalyzer(analyzer);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cannot remove analyzer file from disk '" + analyzer.FilePath +
                        "' System returned following exception:\n" + ex.Message, "File Delete Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Runs once after the loop even when some removals failed, so the grid shows whatever
            // the manager now holds.
            RefreshList();
        }

        void RefreshList()
        {
            AnalyzersGrid.DataContext = WebAnalyzer.Analyzers.AnalyzerManager.AnalyzerList;
            // Cleared because the description still on screen may belong to an analyzer that was
            // just removed.
            lblDescription.Content = "";
        }

        private void Remove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AnalyzersGrid.SelectedItems.Count > 0;
            // Marking the query handled stops it from routing any further.
            e.Handled = true;
        }

        /// <summary>
        /// Gets the directory to packages exists.
        /// </summary>
        /// <value>The packages directory.</value>
        public static string PackagesDirectory
        {
            get
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Combines the per-user local application data folder with the DataDirPath
                // resource; package files sit in its Packages subfolder.
                return Path.Combine(dir, Properties.Resources.DataDirPath);
            }
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string dir = Path.Combine(PackagesDirectory, "Packages");

            PackageList win = new PackageList(dir);
            win.Owner = this;
            // ShowDialog returns a value once the window closes, and only a true result loads the
            // chosen package.
            if (win.ShowDialog().Value)
            {
                string file = Path.Combine(dir, win.SelectedItem + ".pkg");

                // Resolves to the static method of this window class below, not to the WebAnalyzer
                // manager.
                AnalyzerManager.LoadActiveAnalyzers(file);

                RefreshList();
            }
        }

        /// <summary>
        /// Reads a package file and sets each installed analyzer's IsActive flag, so names listed
        /// in the file become inactive and all others become active. For example, a file with the
        /// lines A and B, with analyzers A, B and C installed, leaves only C active. Names in the
        /// file that match no installed analyzer are ignored. A failure is shown in a message box
        /// instead of being thrown, and the reader is closed after the catch.
        /// </summary>
        public static void LoadActiveAnalyzers(string FilePath)
        {
            TextReader reader = null;
            try
            {
                reader = new StreamReader(FilePath);

                string txt = reader.ReadToEnd();

                // Splitting on Environment.NewLine with RemoveEmptyEntries drops the empty entry
                // left after the final WriteLine.
                string[] items = txt.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (Analyzer item in WebAnalyzer.Analyzers.AnalyzerManager.AnalyzerList)
                {
                    item.IsActive = !items.Contains(item.Name);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Opening active analyzers faild with error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            if (reader != null)
            {
                reader.Close();
                reader.Dispose();
            }
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AnalyzerName dlg = new AnalyzerName();
            dlg.Owner = this;

            if (dlg.ShowDialog().Value)
            {
                // Create package dir if there isn't
                string dir = PackagesDirectory;
                dir = Path.Combine(dir, "Packages");
                if (false == Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string file = Path.Combine(dir, dlg.PackageName.Text
                    + ".pkg");

                // Because of the short-circuit, the overwrite question is asked only when a
                // package with that name already exists.
                if (!File.Exists(file) ||
                    MessageBox.Show("There is one package with specified name. Do you want to overwrite this package ?", "Overwrite", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SaveActiveAnalyzers(file);
                }
            }
        }

        /// <summary>
        /// Writes the names of inactive analyzers, one per line, and replaces any existing file;
        /// this is the format LoadActiveAnalyzers reads back. Errors go to a message box, and the
        /// writer is closed after the catch so that the written lines are flushed to disk.
        /// </summary>
        public static void SaveActiveAnalyzers(string FilePath)
        {
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(FilePath);
                foreach (Analyzer item in WebAnalyzer.Analyzers.AnalyzerManager.AnalyzerList.Where(x => x.IsActive == false))
                {
                    writer.WriteLine(item.Name);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not save package. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            if (writer != null)
            {
                writer.Close();
                writer.Dispose();
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is turned into text and opened by the shell, and a missing
            // parameter does nothing.
            if (e.Parameter != null)
            {
                string url = e.Parameter.ToString();
                System.Diagnostics.Process.Start(url);
            }
        }
    }
}
