/*
 * Runs a Python script over a queue of URL contents, one at a time on a background worker, and
 * gathers the results into the list shown in MessagesList. Window_Loaded starts the loop:
 * RunAnalyzer takes the next content and starts the worker, and DoWork wraps it in a PythonContent
 * and executes Code against it. The completion handler then copies the produced messages and
 * related URLs into _Messages, refreshes the view and calls RunAnalyzer again. The loop ends when
 * the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

using IronPython.Hosting;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

using WebAnalyzer;
using WebAnalyzer.UrlInfo;
using WebAnalyzer.Analyzers;

using UrlMessage = WebAnalyzer.UrlInfo.UrlMessage;

namespace AnalyzerEditor
{
    /// <summary>
    /// Interaction logic for Runner.xaml
    /// </summary>
    public partial class Runner
    {
        BackgroundWorker worker;
        List<UrlContent> Contents = new List<UrlContent>();
        List<UrlContent> AContents = new List<UrlContent>();
        readonly string Code;
        List<UrlMessage> _Messages = new List<UrlMessage>();
        public Runner(UrlContent[] Contents, string Code)
        {
            this.Contents.AddRange(Contents);
            this.Code = Code;
            worker = new BackgroundWorker();
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            InitializeComponent();

            // Messages hands out the same _Messages list, and a List raises no change
            // notifications, so rows added later appear only after the explicit Refresh in the
            // completion handler.
            MessagesList.DataContext = Messages;
        }
        void RunAnalyzer()
        {
            if (Contents.Count > 0)
            {
                UrlContent url = Contents[0];
                // The item is removed before the worker starts, so each content is analyzed once;
                // a new run starts only from the completion of the previous one, which keeps
                // RunWorkerAsync from being called while the worker is busy.
                Contents.RemoveAt(0);
                url.Messages.Clear();
                url.RelatedUrls.Clear();
                worker.RunWorkerAsync(url);
            }
            else
            {
                lblStatus.Content = "Finished";
                btnCancel.Content = "_Close";
            }
        }
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            UrlContent con=e.Argument as UrlContent;
            PythonContent content = new PythonContent(con);
            try
            {
                content.AnalyzerName = "Message";


                // A fresh runtime and scope are built for every URL, so no Python variables carry
                // over from one URL to the next.
                ScriptRuntimeSetup setup = new ScriptRuntimeSetup();
                setup.LanguageSetups.Add(Python.CreateLanguageSetup(null));
                ScriptRuntime runtime = new ScriptRuntime(setup);
                runtime.IO.RedirectToConsole();
                
                ScriptEngine engine = runtime.GetEngine("IronPython");
                ScriptScope Scope = engine.CreateScope();
                // The script reaches the wrapped content through the global name "Content".
                Scope.SetVariable("Content", content);
                ScriptSource source = engine.CreateScriptSourceFromString(Code, SourceCodeKind.Statements);
                source.Execute(Scope);
            }
            catch (Exception err)
            {
                MessageBox.Show("Analyzing: " + content.Url+"\nException Occured: " + err.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            // The result is set even after an exception, so the completion handler still receives
            // the content and the queue keeps moving.
            e.Result = content;
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            PythonContent content = e.Result as PythonContent;
            _Messages.AddRange(content.GetMessages());
            
            
            string[] urls = content.GetRelatedUrl();
            foreach (string u in urls)
            {
                // Each related URL becomes one extra Analyzer message tagged "URL", so a script
                // reporting two related URLs adds two rows.
                _Messages.Add(new UrlMessage(content.Url, "URL", u, MessageTypes.Analyzer));
            }
            System.Windows.Data.CollectionViewSource.GetDefaultView(MessagesList.ItemsSource).Refresh();
            // Chaining from the completion event rather than looping keeps the runs strictly
            // sequential.
            RunAnalyzer();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RunAnalyzer();
        }
        public IEnumerable<UrlMessage> Messages
        {
            get
            {
                return _Messages;
            }
        }
    }
}
