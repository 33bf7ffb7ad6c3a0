using System;
using System.IO;
using System.Reflection;
using System.Windows;
using WebAnalyzer;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The open project, null when there is none
        /// </summary>
        public static Project Project { get; set; }

        /// <summary>
        /// The .iwa file of the open project, "" while it is not saved
        /// </summary>
        public static string FilePath { get; set; } = "";

        /// <summary>
        /// The full assembly version, which is written into saved project files.
        /// </summary>
        public static string ApplicationVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Where the analyzer manager installs analyzers and where they are loaded from at startup
        /// </summary>
        public static string AnalyzerDirectory
        {
            // Under the same data root as the Packages folder and SavePackage.pkg.
            get { return Path.Combine(AnalyzerManager.PackagesDirectory, "Analyzers"); }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Created before loading, so the loader and later installs always have the folder.
            if (!Directory.Exists(AnalyzerDirectory))
                Directory.CreateDirectory(AnalyzerDirectory);

            // Subscribed before loading, so errors raised during the load are shown.
            WebAnalyzer.Analyzers.AnalyzerManager.LoadError += (s, err) =>
                MessageBox.Show(err.GetException().Message, "Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
            WebAnalyzer.Analyzers.AnalyzerManager.LoadAnalyzers(AnalyzerDirectory);
        }
    }
}
