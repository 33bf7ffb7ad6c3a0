/*
 * Tests the analyzer script format and folder loading through the Analyzer and AnalyzerManager
 * classes. Files are written to fresh temporary folders, then loaded, saved and reloaded to check
 * that header fields and code survive. Files without the analyzer clause or without header lines
 * must be refused with FileLoadException. Folder loading must take only .py files and report bad
 * ones through LoadError instead of throwing.
 */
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
        /// <summary>
        /// A script as a user might write it: the clause line, header lines each holding a key and
        /// a value, then Python code; everything after the header lines is expected back as Code.
        /// </summary>
        const string UserFile =
            "###; Analyzer Body;\n" +
            "### Name Title Checker\n" +
            "### ContentType text/html; application/xhtml+xml\n" +
            "### Description Warns about pages without a title\n" +
            "if Content.AsHtml is None:\n" +
            "    Content.AddMessage('not html', 'w')\n";

        static string NewFolder()
        {
            // A GUID in the name keeps each test's folder apart from other tests and earlier runs.
            string Folder = Path.Combine(Path.GetTempPath(), "wa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        [Fact]
        public void UserWrittenFileLoadsAndSurvivesSave()
        {
            string Folder = NewFolder();
            string FilePath = Path.Combine(Folder, "title.py");
            File.WriteAllText(FilePath, UserFile);

            var UserAnalyzer = new Analyzer(FilePath);
            Assert.Equal("Title Checker", UserAnalyzer.Name);
            Assert.Equal(new[] { "text/html", "application/xhtml+xml" }, UserAnalyzer.ContentTypes);
            Assert.True(UserAnalyzer.CanAnalyze("application/xhtml+xml"));
            Assert.False(UserAnalyzer.CanAnalyze("text/css"));
            // Line endings are normalized so the check holds whether the code is kept with \n or
            // \r\n.
            string Code = UserAnalyzer.Code.Replace("\r\n", "\n");
            Assert.Equal("if Content.AsHtml is None:\n    Content.AddMessage('not html', 'w')\n", Code);

            string Copy = Path.Combine(Folder, "Copy.py");
            UserAnalyzer.Save(Copy);
            var Loaded = new Analyzer();
            Loaded.Load(Copy);
            Assert.Equal(UserAnalyzer.Name, Loaded.Name);
            Assert.Equal(UserAnalyzer.Description, Loaded.Description);
            Assert.Equal(UserAnalyzer.ContentTypes, Loaded.ContentTypes);
            Assert.Equal(Code, Loaded.Code.Replace("\r\n", "\n"));

            // Changing only the name and saving to the same path must leave the code body as it
            // was.
            var Edited = new Analyzer(Copy);
            Edited.Name = "Renamed";
            Edited.Save();
            Assert.Equal(Code, new Analyzer(Copy).Code.Replace("\r\n", "\n"));

            string NoType = Path.Combine(Folder, "notype.py");
            File.WriteAllText(NoType, "###; Analyzer Body;\n### Name No Type\nprint('x')\n");
            // With no ContentType header the analyzer matches no content type, here text/html.
            Assert.False(new Analyzer(NoType).CanAnalyze("text/html"));
        }

        [Fact]
        public void FilesThatAreNotAnalyzersAreRefused()
        {
            string Folder = NewFolder();
            string NoClause = Path.Combine(Folder, "noclause.py");
            File.WriteAllText(NoClause, "### Name X\nprint('x')\n");
            string NoHeader = Path.Combine(Folder, "noheader.py");
            File.WriteAllText(NoHeader, "###; Analyzer Body;\nprint('x')\n");

            Assert.Throws<FileLoadException>(() => new Analyzer(NoClause));
            Assert.Throws<FileLoadException>(() => new Analyzer(NoHeader));
        }

        [Fact]
        public void LoadAnalyzersTakesPyFilesAndReportsBadOnes()
        {
            string Folder = NewFolder();
            File.WriteAllText(Path.Combine(Folder, "good.py"), UserFile);
            File.WriteAllText(Path.Combine(Folder, "notes.txt"), UserFile);
            File.WriteAllText(Path.Combine(Folder, "bad.py"), "print('no header')\n");
            var Errors = new List<Exception>();
            ErrorEventHandler OnError = (s, e) => Errors.Add(e.GetException());

            // Clear first so analyzers left by other tests don't change the count; the handler is
            // unhooked in finally so it can't collect errors from later tests.
            AnalyzerManager.Clear();
            AnalyzerManager.LoadError += OnError;
            try
            {
                AnalyzerManager.LoadAnalyzers(Folder);
            }
            finally
            {
                AnalyzerManager.LoadError -= OnError;
            }

            // Only good.py loads: notes.txt is skipped for its extension despite valid content,
            // and bad.py yields exactly one FileLoadException through the event.
            Assert.Single(AnalyzerManager.AnalyzerList);
            Assert.Equal(Path.Combine(Folder, "good.py"), AnalyzerManager.AnalyzerList[0].FilePath);
            Assert.IsType<FileLoadException>(Assert.Single(Errors));
            AnalyzerManager.Clear();
        }
    }
}
