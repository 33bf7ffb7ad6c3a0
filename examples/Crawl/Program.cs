/*
 * Loads analyzers from a folder, crawls the start URL with a Project and prints each URL's status,
 * messages and linked URLs. The main thread installs a MessageLoop as its context, then runs
 * posted callbacks until the queue is empty, no download or analysis is active, or an hour passes.
 */
using System;
using System.Threading;
using WebAnalyzer;
using WebAnalyzer.Analyzers;
using WebAnalyzer.UrlInfo;

namespace Crawl
{
    /// <summary>
    /// Crawls a site with the analyzers of a folder and prints what it found.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono Crawl.exe MAIN_URL ANALYZERS_FOLDER");
                return 2;
            }

            AnalyzerManager.LoadError += (s, e) => Console.WriteLine("Could not load analyzer: " + e.GetException().Message);
            AnalyzerManager.LoadAnalyzers(args[1]);

            MessageLoop Loop = new MessageLoop();
            // Set before the Project is created so callbacks posted to the current context queue
            // up for this thread's RunUntil.
            SynchronizationContext.SetSynchronizationContext(Loop);

            Project Project = new Project(args[0], "Crawl");
            Project.Start();
            // The result is ignored, so after a timeout the partial results still print.
            Loop.RunUntil(() => Project.UrlQueue.Count == 0 && Project.ActiveDownload == null && !AnalyzerManager.IsAnalyzing, TimeSpan.FromHours(1));
            Project.Stop();

            foreach (UrlContent Content in Project.UrlContentList)
            {
                string Status = Content.DownloadStatus.ToString();
                // Zero means no HTTP code was recorded, so the details are skipped.
                if (Content.HttpStatusCode != 0)
                    Status += " (HTTP " + (int)Content.HttpStatusCode + ", " + Content.ContentType + ")";
                Console.WriteLine(Content.URL + "  " + Status);
                foreach (UrlMessage Message in Content.Messages)
                    Console.WriteLine("    " + Message.MessageType + " " + Message.AnalyzerName + ": " + Message.Description);
                foreach (string Url in Content.RelatedUrls)
                    Console.WriteLine("    -> " + Url);
            }
            return 0;
        }
    }
}
