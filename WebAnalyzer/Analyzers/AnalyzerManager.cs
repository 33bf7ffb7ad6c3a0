/*
 * Keeps a shared static list of Analyzer objects, filled by hand or by loading files with the
 * analyzer extension from a directory. It runs the active analyzers that accept a content's type
 * against one UrlContent at a time on a BackgroundWorker. Analyze stores the content in
 * ActiveAnalyze, which blocks further calls until the completion handler clears it. The worker
 * runs each matching script in a new IronPython runtime with a PythonContent bound to it, then
 * copies that script's messages and related URLs into the content. A failing script is logged as
 * an error message and the loop moves on, and AnalyzeFinished is raised after every run.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using IronPython.Hosting;
using System.Collections.Generic;
using WebAnalyzer.UrlInfo;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace WebAnalyzer.Analyzers
{
    public static class AnalyzerManager
    {
        private static List<Analyzer> _Analyzers;
        private static List<Analyzer> Analyzers
        {
            get
            {
                // The list is created on first access, so every member can use Analyzers without a
                // static initializer.
                if (_Analyzers == null) _Analyzers = new List<Analyzer>();
                return _Analyzers;
            }
        }

        public static void AddAnalyzer(Analyzer analyzer)
        {
            Analyzers.Add(analyzer);
        }
        public static void RemoveAnalyzer(Analyzer analyzer)
        {
            Analyzers.Remove(analyzer);
        }






        public static event ErrorEventHandler LoadError;
        public static void LoadAnalyzers(string DirectoryPath)
        {
            DirectoryInfo d = new DirectoryInfo(DirectoryPath);
            FileInfo[] fis = d.GetFiles();
            // GetFiles reads only the top level of the directory, and a file is loaded only if its
            // lowercased extension equals the configured analyzer extension.
            foreach (FileInfo fi in fis.Where(f => f.Extension.ToLower() == ApplicationResource.AnalyzerExtension))
            {
                try
                {
                    Analyzer a = new Analyzer(fi.FullName);
                    Analyzers.Add(a);
                }
                catch (Exception ex)
                {
                    // A file whose Analyzer cannot be built is reported with a null sender and
                    // skipped, and the remaining files still load.
                    if (LoadError != null) LoadError(null, new ErrorEventArgs(ex));
                }
            }
        }
        public static void Clear()
        {
            Analyzers.Clear();
        }
        public static Analyzer[] AnalyzerList { get { return Analyzers.ToArray(); } }
        /// <summary>
        /// Both lists return new arrays, so callers cannot change the manager's list through them.
        /// </summary>
        public static Analyzer[] ActiveAnalyzers { get { return Analyzers.Where(x => x.IsActive).ToArray(); } }

        public static bool IsAnalyzing { get { return ActiveAnalyze != null; } }
        public static bool CanAnyAnalyze(string contentType)
        {
            return Analyzers.Exists(x => x.CanAnalyze(contentType));
        }


        private static UrlContent ActiveAnalyze;
        internal static void Analyze(UrlContent content)
        {
            // Only one content is analyzed at a time, and a second call before the completion
            // handler runs throws.
            if (ActiveAnalyze != null) throw new AccessViolationException("Analyzer manager already analyzing another content");
            ActiveAnalyze = content;
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += work_DoWork;
            work.RunWorkerCompleted += work_RunWorkerCompleted;
            work.RunWorkerAsync(content);
        }

        private static void work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UrlContent content = ActiveAnalyze;
            // ActiveAnalyze is cleared before AnalyzeFinished is raised, so a handler can start
            // the next Analyze.
            ActiveAnalyze = null;
            if (e.Error != null) content.Messages.Add(new UrlMessage(content.URL, "[Analyzer Runner]", "Analyzing failed with exception: " + e.Error.Message, MessageTypes.Error));
            if (AnalyzeFinished != null) AnalyzeFinished(null, new UrlContentEventHandlerArg(content));
        }
        private static void work_DoWork(object sender, DoWorkEventArgs e)
        {
            UrlContent content = (UrlContent)e.Argument;
            PythonContent py = new PythonContent(content);
            // Only the media type before any ';' is matched, e.g. "text/html; charset=utf-8"
            // becomes "text/html".
            foreach (Analyzer an in Analyzers.Where(x => x.IsActive && x.CanAnalyze(content.ContentType.Split(';')[0])))
            {
                py.AnalyzerName = an.Name;
                try
                {
                    // Each analyzer gets its own runtime and scope, so no script sees another
                    // script's variables.
                    ScriptRuntime runtime = new ScriptRuntime(new ScriptRuntimeSetup()
                    {
                        LanguageSetups = { Python.CreateLanguageSetup(null) }
                    });
                    runtime.IO.RedirectToConsole();
                    ScriptEngine engine = runtime.GetEngine("IronPython");
                    ScriptScope scope = engine.CreateScope();

                    scope.SetVariable(ApplicationResource.PythonVariableName, py);
                    ScriptSource source = engine.CreateScriptSourceFromFile(an.FilePath, Encoding.UTF8, SourceCodeKind.Statements);
                    source.Execute(scope);
                }
                catch (Exception ex)
                {
                    content.Messages.Add(new UrlMessage(py.Url, "[Analyzer Runner]", "Running analyzer '" + an.Name + "' faild with exception: " + ex.Message + "\nIf you made this analyzer yourself try to debug it otherwise contanct with application website.", MessageTypes.Error));
                    // Clearing here discards a failed script's partial messages and URLs so they
                    // do not reach the next analyzer.
                    py.Clear();
                    continue;
                }

                foreach (UrlMessage msg in py.GetMessages())
                {
                    content.Messages.Add(msg);
                }
                foreach (string url in py.GetRelatedUrl())
                {
                    string rurl = "";
                    Uri Parenturl = new Uri(content.URL);
                    Uri tryAbsoluteUri;
                    if (Uri.IsWellFormedUriString(url, UriKind.Absolute)) rurl = url;
                    else if (Uri.TryCreate(Parenturl, url, out tryAbsoluteUri)) rurl = tryAbsoluteUri.AbsoluteUri;
                    // If neither form works, rurl stays empty, a warning is added and nothing is
                    // stored.
                    if (!Uri.IsWellFormedUriString(rurl, UriKind.Absolute)) content.Messages.Add(new UrlMessage(py.Url, "[Analyzer Runner]", an.Name + " analyzer tried to add " + url + " as related url of this url" + " but analyzer runner could not convert this url to Absolute url", MessageTypes.Warning));
                    // Each URL is added once, and repeats from this or other analyzers are
                    // skipped.
                    if (rurl != "" && !content.RelatedUrls.Contains(rurl)) content.RelatedUrls.Add(rurl);
                }
                py.Clear();
            }
        }
        public static event UrlContentEventHandler AnalyzeFinished;
    }
}
