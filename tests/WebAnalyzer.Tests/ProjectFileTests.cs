/*
 * Checks that UrlFilter and UrlContent write themselves to XML and read back unchanged. The test
 * fetches one page and one missing page from a TestSite, then adds a filter, a message and a
 * related URL. It writes them under filters and urls elements inside an iwaproject root, parses
 * the text again, and compares each field read back with the original.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using WebAnalyzer.UrlInfo;
using Xunit;

namespace WebAnalyzer.Tests
{
    public class ProjectFileTests
    {
        [Fact]
        public void FiltersAndUrlContentsReadBackAsWritten()
        {
            using (TestSite Site = new TestSite())
            {
                Site.Add("/", "text/html; charset=utf-8", "<html></html>");
                Project Project = new Project(Site.Root, "Saved");
                Project.DownloadFilters.Add(new UrlFilter(Site.Root + "private/", AnalyzeModes.NotAnalyze));
                UrlContent Page = new UrlContent(Site.Root);
                Page.DownloadContent();
                // The description holds angle brackets and the related URL an ampersand, so both
                // must be escaped on write and restored on read.
                Page.Messages.Add(new UrlMessage(Page.URL, "Links", "The page has <no> title", MessageTypes.Warning, 3, 7));
                Page.RelatedUrls.Add(Site.Root + "a.html?x=1&y=2");
                UrlContent Missing = new UrlContent(Site.Root + "missing.html");
                Missing.DownloadContent();

                StringWriter Text = new StringWriter();
                XmlTextWriter Writer = new XmlTextWriter(Text);
                Writer.WriteStartElement("iwaproject");
                Writer.WriteStartElement("filters");
                foreach (UrlFilter Filter in Project.DownloadFilters)
                    Filter.WriteXml(Writer);
                Writer.WriteEndElement();
                Writer.WriteStartElement("urls");
                Page.WriteXml(Writer);
                Missing.WriteXml(Writer);
                Writer.WriteEndElement();
                Writer.WriteEndElement();
                // Flush pushes buffered output into the StringWriter before its text is parsed.
                Writer.Flush();

                XmlDocument Document = new XmlDocument();
                Document.LoadXml(Text.ToString());
                // Each child element goes to the matching static ReadXml, and the write order
                // makes Contents[0] the page and Contents[1] the missing URL.
                UrlFilter[] Filters = Document.DocumentElement["filters"].ChildNodes.Cast<XmlElement>().Select(UrlFilter.ReadXml).ToArray();
                UrlContent[] Contents = Document.DocumentElement["urls"].ChildNodes.Cast<XmlElement>().Select(UrlContent.ReadXml).ToArray();

                // Filters are compared one by one with Equals, in their written order.
                Assert.Equal(Project.DownloadFilters, Filters);
                UrlContent ReadPage = Contents[0];
                Assert.Equal(Page.URL, ReadPage.URL);
                Assert.Equal(UrlDownloadStatuses.ContentRecieved, ReadPage.DownloadStatus);
                Assert.Equal(Page.ContentType, ReadPage.ContentType);
                Assert.Equal(Page.CharacterSet, ReadPage.CharacterSet);
                Assert.Equal(System.Net.HttpStatusCode.OK, ReadPage.HttpStatusCode);
                Assert.Equal(Page.Server, ReadPage.Server);
                Assert.Equal(Page.LastModified, ReadPage.LastModified);
                Assert.Equal(Page.ResponseUri, ReadPage.ResponseUri);
                // 13 is the length of the page body "<html></html>": 6 characters for the opening
                // tag and 7 for the closing one.
                Assert.Equal(13, ReadPage.BytesReceived);
                UrlMessage Message = Assert.Single(ReadPage.Messages);
                Assert.Equal(new object[] { "Links", "The page has <no> title", MessageTypes.Warning, 3, 7 },
                    new object[] { Message.AnalyzerName, Message.Description, Message.MessageType, Message.LineNumber, Message.LinePosition });
                Assert.Equal(Page.RelatedUrls, ReadPage.RelatedUrls);

                UrlContent ReadMissing = Contents[1];
                // A failed download keeps its FatalError status, its error text and the
                // [Downloader] message after the round trip.
                Assert.Equal(UrlDownloadStatuses.FatalError, ReadMissing.DownloadStatus);
                Assert.Equal(Missing.FatalErrorMessage, ReadMissing.FatalErrorMessage);
                Assert.Equal("[Downloader]", Assert.Single(ReadMissing.Messages).AnalyzerName);
            }
        }
    }
}
