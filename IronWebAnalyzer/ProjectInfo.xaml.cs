/*
 * Dialog that collects a project name and a main URL, and closes with a true result only when both
 * pass the checks in btnOK_Click.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for ProjectInfo.xaml
    /// </summary>
    public partial class ProjectInfo : Window
    {
        public ProjectInfo()
        {
            InitializeComponent();
            // Puts the caret after any preset URL text so that typing appends to it.
            this.txtMainUrl.SelectionStart = this.txtMainUrl.Text.Length;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The name must not be empty and the URL must be a well-formed absolute address, so
            // text without a scheme is rejected; on either failure the dialog stays open.
            if (this.txtProjectName.Text == null || this.txtProjectName.Text == "")
            {
                MessageBox.Show("Project name can not be empty", "Project Name Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (Uri.IsWellFormedUriString(this.txtMainUrl.Text, UriKind.Absolute) == false)
            {
                MessageBox.Show("'" + this.txtMainUrl.Text + "' is not well formed absolute URL address", "Url Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
                DialogResult = true;
        }
    }
}
