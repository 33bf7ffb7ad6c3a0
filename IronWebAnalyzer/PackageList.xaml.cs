/*
 * Dialog that lists the package files in a given folder by name, without the extension, and lets
 * the user pick one or delete the selected ones. The caller reads SelectedItem after a true
 * DialogResult and builds the .pkg path itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WebAnalyzer.Analyzers;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for PackageList.xaml
    /// </summary>
    public partial class PackageList : Window
    {
        public PackageList(string DirectoryPath)
        {
            // Assigned before InitializeComponent so that the path is already set when the markup
            // loads.
            this.DirectoryPath = DirectoryPath;
            InitializeComponent();
        }

        public IEnumerable<string> Packages
        {
            get
            {
                DirectoryInfo dirInfo = new DirectoryInfo(DirectoryPath);
                // Read again on every access. Only the exact lowercase extension ".pkg" matches,
                // and the last four characters are cut off, so site.pkg becomes site. GetFiles
                // throws when the folder does not exist.
                return dirInfo.GetFiles()
                    .Where(f =>
                        f.Extension == ".pkg")
                    .Select(f => f.Name.Substring(0, f.Name.Length - 4));
            }
        }

        public string DirectoryPath { get; private set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public string SelectedItem
        {
            get
            {
                // Null when nothing is selected.
                return (string)lsbFiles.SelectedValue;
            }
        }

        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lsbFiles.SelectedItems.Count > 0;
            e.Handled = true;
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBoxResult r =
                MessageBox.Show("Are you sure you want to delete package ?", "Delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            // No is also the default button, so pressing Enter keeps the packages.
            if (r == MessageBoxResult.No)
                return;

            // Files are deleted from the Packages folder under PackagesDirectory, not from
            // DirectoryPath.
            string packDir = AnalyzerManager.PackagesDirectory;
            packDir = Path.Combine(packDir, "Packages");
            try
            {
                string fileName;

                // A failed delete ends the loop, which skips the remaining items and the list
                // refresh.
                foreach (string item in lsbFiles.SelectedItems)
                {
                    fileName = Path.Combine(packDir, item + ".pkg");
                    File.Delete(fileName);
                }
                // Re-reads the ItemsSource binding so that the list shows the files that are left.
                lsbFiles.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not delete package: " + ex.Message
                    , "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
