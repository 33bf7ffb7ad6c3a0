/*
 * Runs whole crawls against a local TestSite and checks what the Project downloads, in what order,
 * and what the analyzers record. OnOneThread installs a MessageLoop as the synchronization
 * context, so the core's events run on the test thread the way the WPF dispatcher runs them. Crawl
 * then pumps that loop until the queue is empty, nothing is downloading and no analyzer is
 * running. Most tests load the Links analyzer from the analyzers folder beside the test binary.
 * TestSite records each request as method and path, which lets the tests count HEAD and GET
 * requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Crawl;
using WebAnalyzer.Analyzers;
using WebAnalyzer.UrlInfo;
using Xunit;

namespace WebAnalyzer.Tests
{
    public class CrawlTests
    {
        /// <summary>
        /// Four pages: the home page links to two HTML pages, a path the site doesn't serve and a
        /// text file; page2 links back home and has no title, page3 has one.
        /// </summary>
        static TestSite NewSite()
        {
            TestSite Site = new TestSite();
            Site.Add("/", "text/html; charset=utf-8",
                "<html><head><title>Home</title></head><body><a href=\"page2.html\">2</a> <a href=\"page3.html\">3</a> <a href=\"/missing.html\">x</a> <a href=\"notes.txt\">n</a></body></html>");
            Site.Add("/page2.html", "text/html", "<html><body><a href=\"/\">home</a></body></html>");
            Site.Add("/page3.html", "text/html", "<html><head><title>3</title></head></html>");
            Site.Add("/notes.txt", "text/plain", "plain notes");
            return Site;
        }

        static void LoadLinksAnalyzer()
        {
            // Clear drops analyzers added by earlier tests, so only the folder's analyzers run.
            AnalyzerManager.Clear();
            AnalyzerManager.LoadAnalyzers(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "analyzers"));
        }

        /// <summary>
        /// Runs Body with the core's events on one thread, as in the program.
        /// </summary>
        static void OnOneThread(Action<MessageLoop> Body)
        {
            // The previous context is restored in finally, so a failing Body doesn't leave the
            // MessageLoop installed on the test thread.
            SynchronizationContext Previous = SynchronizationContext.Current;
            MessageLoop Loop = new MessageLoop();
            SynchronizationContext.SetSynchronizationContext(Loop);
            try
            {
                Body(Loop);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(Previous);
            }
        }

        /// <summary>
        /// Runs the project until nothing is queued, downloading or analyzing.
        /// </summary>
        static void Crawl(Project Project)
        {
            OnOneThread(Loop =>
            {
                try
                {
                    Project.Start();
                    // All three kinds of pending work are checked, because the queue can be empty
                    // while the last page is still downloading or being analyzed; after 60 seconds
                    // RunUntil returns false, failing the test instead of hanging it.
                    Assert.True(Loop.RunUntil(() => Project.UrlQueue.Count == 0 && Project.ActiveDownload == null && !AnalyzerManager.IsAnalyzing, TimeSpan.FromSeconds(60)));
                }
                finally
                {
                    // Stop runs even when an assertion fails, so the project is not left running.
                    Project.Stop();
                }
            });
        }

        static UrlContent Find(Project Project, string Url)
        {
            // Single also fails the test if a URL was stored twice.
            return Project.UrlContentList.Single(x => x.URL == Url);
        }

        [Fact]
        public void CrawlDownloadsAndAnalyzesEachPageOnce()
        {
            using (TestSite Site = NewSite())
            {
                LoadLinksAnalyzer();
                string R = Site.Root;
                Project Project = new Project(R, "Crawl");
                var Analyzed = new System.Collections.Generic.List<string>();
                // Records every page the project reports as analyzed, to check that only HTML
                // pages are analyzed and each only once.
                Project.AnalyzeFinished += (s, e) => Analyzed.Add(e.Content.URL);

                Crawl(Project);

                // Pages appear in the order their links were found; page2's link back home adds no
                // second entry, and the site-absolute /missing.html resolves against Root.
                Assert.Equal(new[] { R, R + "page2.html", R + "page3.html", R + "missing.html", R + "notes.txt" }, Project.UrlContentList.Select(x => x.URL));
                Assert.Equal(new[] { R, R + "page2.html", R + "page3.html" }, Analyzed);
                // Each page is fetched with GET once; the text file is only checked with HEAD, so
                // its status stays HeadRecieved.
                Assert.Equal(1, Site.Count("GET /"));
                Assert.Equal(1, Site.Count("GET /page2.html"));
                Assert.Equal(0, Site.Count("GET /notes.txt"));

                Assert.Equal(new[] { R + "page2.html", R + "page3.html", R + "missing.html", R + "notes.txt" }, Find(Project, R).RelatedUrls);
                Assert.Empty(Find(Project, R).Messages);
                // page2, the page without a title, is the only one expected to get a warning from
                // the Links analyzer.
                UrlMessage Warning = Assert.Single(Find(Project, R + "page2.html").Messages);
                Assert.Equal(MessageTypes.Warning, Warning.MessageType);
                Assert.Equal("Links", Warning.AnalyzerName);
                UrlContent Missing = Find(Project, R + "missing.html");
                Assert.Equal(UrlDownloadStatuses.FatalError, Missing.DownloadStatus);
                // A 404 becomes a FatalError status plus an error message under the [Downloader]
                // name, with the status code in its text.
                Assert.Contains(Missing.Messages, m => m.AnalyzerName == "[Downloader]" && m.MessageType == MessageTypes.Error && m.Description.Contains("404"));
                Assert.Equal(UrlDownloadStatuses.HeadRecieved, Find(Project, R + "notes.txt").DownloadStatus);

                // A second project crawling the same site must not raise the first project's
                // AnalyzeFinished, so the count stays at 3.
                Crawl(new Project(R, "Next"));
                Assert.Equal(3, Analyzed.Count);
            }
        }

        [Fact]
        public void WithFollowUrlsOffOnlyTheMainUrlIsFetched()
        {
            using (TestSite Site = NewSite())
            {
                LoadLinksAnalyzer();
                Project Project = new Project(Site.Root, "Crawl") { FollowUrls = false };

                Crawl(Project);

                // With FollowUrls off, the four found links are still recorded in RelatedUrls but
                // not queued, so the only requests are one HEAD and one GET for the main URL.
                Assert.Equal(new[] { Site.Root }, Project.UrlContentList.Select(x => x.URL));
                Assert.Equal(4, Find(Project, Site.Root).RelatedUrls.Count);
                Assert.Equal(new[] { "HEAD /", "GET /" }, Site.Requests);
            }
        }

        [Fact]
        public void FiltersChooseHeadContentOrNothing()
        {
            // The same crawl runs with DownloadHeadForAll on and off; only the URL that no filter
            // matches should change.
            foreach (bool HeadForAll in new[] { true, false })
            {
                using (TestSite Site = NewSite())
                {
                    foreach (string Page in new[] { "/full.html", "/head/page.html", "/skip/page.html", "/other.html" })
                        Site.Add(Page, "text/html", "<html><body>page</body></html>");
                    LoadLinksAnalyzer();
                    // The main URL matches no filter and is still fully downloaded; the other
                    // pages are queued after it in the order they are added.
                    Project Project = new Project(Site.Root + "full.html", "Filters") { FollowUrls = false, DownloadHeadForAll = HeadForAll };
                    Project.DownloadFilters.Add(new UrlFilter(Site.Root + "head/", AnalyzeModes.HeadAnalyze));
                    Project.DownloadFilters.Add(new UrlFilter(Site.Root + "skip/", AnalyzeModes.NotAnalyze));
                    // Relative paths resolve against the main URL, so "head/page.html" becomes
                    // Root + "head/page.html" and falls under the HeadAnalyze filter.
                    Project.AddUrlToQueue("head/page.html");
                    Project.AddUrlToQueue("skip/page.html");
                    Project.AddUrlToQueue("other.html");
                    // New URLs go to the end of the queue.
                    Assert.Equal(Site.Root + "other.html", Project.UrlQueue.Last());

                    Crawl(Project);

                    Assert.Equal(UrlDownloadStatuses.ContentRecieved, Find(Project, Site.Root + "full.html").DownloadStatus);
                    Assert.Equal(UrlDownloadStatuses.HeadRecieved, Find(Project, Site.Root + "head/page.html").DownloadStatus);
                    // A NotAnalyze match makes no request at all and leaves the status
                    // NotAvailable.
                    Assert.Equal(UrlDownloadStatuses.NotAvailable, Find(Project, Site.Root + "skip/page.html").DownloadStatus);
                    Assert.Equal(HeadForAll ? UrlDownloadStatuses.HeadRecieved : UrlDownloadStatuses.NotAvailable, Find(Project, Site.Root + "other.html").DownloadStatus);
                    // Requests follow queue order: HEAD then GET for full.html, HEAD only for
                    // head/page.html, nothing for skip/page.html, and a HEAD for other.html only
                    // when DownloadHeadForAll is set.
                    Assert.Equal(new[] { "HEAD /full.html", "GET /full.html", "HEAD /head/page.html" }.Concat(HeadForAll ? new[] { "HEAD /other.html" } : new string[0]), Site.Requests);
                }
            }
        }

        [Fact]
        public void AnAnalyzerThatRaisesIsReportedAndTheCrawlGoesOn()
        {
            using (TestSite Site = NewSite())
            {
                string Broken = Path.Combine(Path.GetTempPath(), "wa-broken-" + Guid.NewGuid().ToString("N") + ".py");
                // The script adds a message and a URL before raising, to check that a failing run
                // keeps neither.
                File.WriteAllText(Broken, "###; Analyzer Body;\n### Name Broken\n### ContentType text/html\nContent.AddMessage('partial', 'w')\nContent.AddUrl('partial.html')\nraise Exception('boom')\n");
                AnalyzerManager.Clear();
                // Added before the folder is loaded, so the broken analyzer and Links are both
                // loaded.
                AnalyzerManager.AddAnalyzer(new Analyzer(Broken));
                AnalyzerManager.LoadAnalyzers(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "analyzers"));
                Project Project = new Project(Site.Root, "Broken");

                Crawl(Project);

                // The error reaches each HTML page checked, under [Analyzer Runner], with the
                // exception's text.
                foreach (string Url in new[] { Site.Root, Site.Root + "page2.html" })
                    Assert.Contains(Find(Project, Url).Messages, m => m.AnalyzerName == "[Analyzer Runner]" && m.MessageType == MessageTypes.Error && m.Description.Contains("boom"));
                // Still five pages, so the URL the broken script added was dropped and the crawl
                // went on after the error.
                Assert.Equal(5, Project.UrlContentList.Count);
                Assert.DoesNotContain(Project.UrlContentList.SelectMany(x => x.Messages), m => m.Description == "partial");
                AnalyzerManager.Clear();
            }
        }

        [Fact]
        public void EachAnalyzerRunsOnlyOnTheContentTypesItNames()
        {
            using (TestSite Site = NewSite())
            {
                // An XML page the home page doesn't link to; it is queued by hand because
                // FollowUrls is off.
                Site.Add("/data.xml", "text/xml; charset=utf-8", "<data><item/><item/></data>");
                LoadLinksAnalyzer();
                string XmlAnalyzer = Path.Combine(Path.GetTempPath(), "wa-xml-" + Guid.NewGuid().ToString("N") + ".py");
                // Counts every element through AsXml; for the page above that is data plus two
                // item elements, so the message reads "3 elements".
                File.WriteAllText(XmlAnalyzer, "###; Analyzer Body;\n### Name XmlCount\n### ContentType application/xml; text/xml\nxml = Content.AsXml\nif xml is not None:\n    Content.AddMessage('%d elements' % xml.GetElementsByTagName('*').Count, 'n')\n");
                AnalyzerManager.AddAnalyzer(new Analyzer(XmlAnalyzer));
                Project Project = new Project(Site.Root, "Types") { FollowUrls = false };
                Project.AddUrlToQueue("data.xml");

                Crawl(Project);

                UrlMessage Count = Assert.Single(Find(Project, Site.Root + "data.xml").Messages);
                Assert.Equal("XmlCount", Count.AnalyzerName);
                Assert.Equal("3 elements", Count.Description);
                // Links didn't run on the XML page and XmlCount didn't run on the home page, while
                // Links still found the home page's four links.
                Assert.Empty(Find(Project, Site.Root + "data.xml").RelatedUrls);
                Assert.Empty(Find(Project, Site.Root).Messages);
                Assert.Equal(4, Find(Project, Site.Root).RelatedUrls.Count);
                AnalyzerManager.Clear();
            }
        }

        [Fact]
        public void StopPutsTheActiveUrlBackAtTheHeadOfTheQueue()
        {
            using (TestSite Site = NewSite())
            {
                // A page the test expects to be still downloading when Stop is called right after
                // Start.
                Site.Add("/slow/page.html", "text/html", "<html></html>");
                LoadLinksAnalyzer();
                Project Project = new Project(Site.Root + "slow/page.html", "Stop");
                Project.AddUrlToQueue(Site.Root + "page2.html");
                OnOneThread(Loop =>
                {
                    Project.Start();
                    // Start makes the main URL the active download before it returns.
                    Assert.Equal(Site.Root + "slow/page.html", Project.ActiveDownload.URL);
                    Project.Stop();
                    // Pumps posted callbacks for three seconds after Stop, so any late completion
                    // would show up in the assertions below.
                    Loop.RunUntil(() => false, TimeSpan.FromSeconds(3));
                });

                Assert.False(Project.IsRunningMode);
                Assert.Null(Project.ActiveDownload);
                Assert.Empty(Project.UrlContentList);
                // The interrupted URL is back in front of page2, and nothing was recorded as
                // downloaded.
                Assert.Equal(new[] { Site.Root + "slow/page.html", Site.Root + "page2.html" }, Project.UrlQueue);
            }
        }

        [Fact]
        public void ANewAsyncDownloadReplacesTheOneStillRunning()
        {
            using (TestSite Site = NewSite())
            {
                Site.Add("/slow/page.html", "text/html", "<html></html>");
                UrlContent Content = new UrlContent(Site.Root + "slow/page.html");
                int Completed = 0;
                Content.DownloadCompleted += (s, e) => Completed++;
                OnOneThread(Loop =>
                {
                    // The head request starts while the content download is still running; only
                    // one completion should fire, and it carries the head result.
                    Content.DownloadContentASync();
                    Content.DownloadHeadASync();
                    Loop.RunUntil(() => Completed > 0, TimeSpan.FromSeconds(5));
                });

                Assert.Equal(1, Completed);
                Assert.Equal(UrlDownloadStatuses.HeadRecieved, Content.DownloadStatus);
            }
        }

        [Fact]
        public void ScriptApiSeesPagesAsHtmlXmlAndMessages()
        {
            using (TestSite Site = NewSite())
            {
                Site.Add("/broken.xml", "text/xml", "<a>\n  <b></a>");
                // A text/plain page, and an XML file whose second line holds a mismatched end tag.
                UrlContent Text = new UrlContent(Site.Root + "notes.txt");
                Text.DownloadContent();
                UrlContent Xml = new UrlContent(Site.Root + "broken.xml");
                Xml.DownloadContent();

                PythonContent TextContent = new PythonContent(Text);
                // AsHtml gives null for a non-HTML page without adding a message, as the message
                // count below shows.
                Assert.Null(TextContent.AsHtml);
                Assert.Equal("plain notes", TextContent.AsString);
                Site.Add("/latin.html", "text/html; charset=iso-8859-1", "café");
                Site.Add("/utf8.html", "text/html", "café");
                // Both pages must decode to the same text, one with an iso-8859-1 charset in its
                // Content-Type and one with none.
                foreach (string Page in new[] { "latin.html", "utf8.html" })
                {
                    UrlContent Encoded = new UrlContent(Site.Root + Page);
                    Encoded.DownloadContent();
                    Assert.Equal("café", new PythonContent(Encoded).AsString);
                }

                PythonContent XmlContent = new PythonContent(Xml) { AnalyzerName = "Xml" };
                // Parsing fails, so AsXml is null and a single Error message records the parser's
                // line, 2, and a position.
                Assert.Null(XmlContent.AsXml);
                UrlMessage Error = Assert.Single(XmlContent.GetMessages());
                Assert.Equal(MessageTypes.Error, Error.MessageType);
                Assert.Equal(2, Error.LineNumber);
                Assert.True(Error.LinePosition > 0);

                // The type argument takes a one-letter code or a full name: "e" is Error,
                // "Warning" and "w" are Warning, "n" is Normal, and the optional numbers set line
                // and position.
                TextContent.AddMessage("a", "e");
                TextContent.AddMessage("b", "Warning");
                TextContent.AddMessage("c", "w", 3, 4);
                TextContent.AddMessage("d", "n");
                Assert.Equal(new[] { MessageTypes.Error, MessageTypes.Warning, MessageTypes.Warning, MessageTypes.Normal }, TextContent.GetMessages().Select(m => m.MessageType).ToArray());
                Assert.Equal(3, TextContent.GetMessages()[2].LineNumber);
            }
        }
    }
}
