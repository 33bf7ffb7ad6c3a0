using System;
using System.Collections.Generic;
using System.IO;
using WebAnalyzer.Analyzers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebAnalyzer.Tests
{
    public class AnalyzerFileTests
    {
        const string UserFile =
            "###; Analyzer Body;\n" +
            "### Name Title Checker\n" +
            "### ContentType text/html; application/xhtml+xml\n" +
            "### Description Warns about pages without a title\n" +
            "if Content.AsHtml is None:\n" +
            "    Content.AddMessage('not html', 'w')\n";

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UserWrittenFileLoadsAndSurvivesSave()
        {
            string dir = NewFolder();
            string path = Path.Combine(dir, "title.py");
            File.WriteAllText(path, UserFile);

            var analyzer = new Analyzer(path);
            Assert.Equal("Title Checker", analyzer.Name);
            Assert.Equal(new[] { "text/html", "application/xhtml+xml" }, analyzer.ContentTypes);
            Assert.True(analyzer.CanAnalyze("application/xhtml+xml"));
            Assert.False(analyzer.CanAnalyze("text/css"));
            string code = analyzer.Code.Replace("\r\n", "\n");
            Assert.Equal("if Content.AsHtml is None:\n    Content.AddMessage('not html', 'w')\n", code);

            string copy = Path.Combine(dir, "copy.py");
            analyzer.Save(copy);
            var loaded = new Analyzer();
            loaded.Load(copy);
            Assert.Equal(analyzer.Name, loaded.Name);
            Assert.Equal(analyzer.Description, loaded.Description);
            Assert.Equal(analyzer.ContentTypes, loaded.ContentTypes);
            Assert.Equal(code, loaded.Code.Replace("\r\n", "\n"));
        }

        [Fact]
        public void FilesThatAreNotAnalyzersAreRefused()
        {
            string dir = NewFolder();
            string noClause = Path.Combine(dir, "noclause.py");
            File.WriteAllText(noClause, "### Name X\nprint('x')\n");
            string noHeader = Path.Combine(dir, "noheader.py");
            File.WriteAllText(noHeader, "###; Analyzer Body;\nprint('x')\n");

            Assert.Throws<FileLoadException>(() => new Analyzer(noClause));
            Assert.Throws<FileLoadException>(() => new Analyzer(noHeader));
        }

        [Fact]
        public void LoadAnalyzersTakesPyFilesAndReportsBadOnes()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "good.py"), UserFile);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), UserFile);
            File.WriteAllText(Path.Combine(dir, "bad.py"), "print('no header')\n");
            var errors = new List<Exception>();
            ErrorEventHandler onError = (s, e) => errors.Add(e.GetException());

            AnalyzerManager.Clear();
            AnalyzerManager.LoadError += onError;
            try
            {
                AnalyzerManager.LoadAnalyzers(dir);
            }
            finally
            {
                AnalyzerManager.LoadError -= onError;
            }

            Assert.Single(AnalyzerManager.AnalyzerList);
            Assert.Equal(Path.Combine(dir, "good.py"), AnalyzerManager.AnalyzerList[0].FilePath);
            Assert.IsType<FileLoadException>(Assert.Single(errors));
            AnalyzerManager.Clear();
        }
    }
}
