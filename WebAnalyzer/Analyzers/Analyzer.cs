/*
 * Loads an analyzer script file. Its first line must match a fixed begin clause, its header lines
 * start with the PythonCommentBegin prefix and hold "identifier value" pairs, and every other line
 * is script code. Header pairs live in ValuesDictionary under upper-cased keys and back the typed
 * properties. The code text is read from FilePath lazily and cached in _Code. Save writes the
 * begin clause, then one header line per dictionary entry, then the code, which is the layout Load
 * and the Code getter read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using IronPython.Hosting;
using Microsoft.Scripting.Hosting;


namespace WebAnalyzer.Analyzers
{
    public class Analyzer
    {
        /// <summary>
        /// Header values keyed by upper-cased identifier; GetValue yields null for absent keys, and
        /// property setters add or overwrite entries.
        /// </summary>
        private Dictionary<string, string> ValuesDictionary = new Dictionary<string, string>();
        private String _Code = String.Empty;          

        /// <summary>
        /// FilePath is assigned before Load runs, so it stays set even when Load throws.
        /// </summary>
        public Analyzer(string FilePath)
        {
            IsActive = true;
            this.FilePath = FilePath;
            Load(FilePath);
        }

        /// <summary>
        /// No FilePath is set here, so the parameterless Save throws until Save(path) has succeeded
        /// once.
        /// </summary>
        public Analyzer()
        {
            IsActive = false;
        }

        public void Load(String FilePath)
        {
            TextReader reader = new StreamReader(FilePath);
            
            String line;
            String Identifier;
            String Data;

            bool isload = false;
            try
            {
                line = reader.ReadLine();
                // The first line is lower-cased, trimmed and stripped of all spaces before the
                // comparison, so extra spaces and letter case in the file do not matter.
                if(line.ToLower().Trim().Replace(" ","") != ApplicationResource.AnalyzerBeginClause)
                    throw new FileLoadException("The '" + FilePath + "' do not start with Iron Python Analyzer clause");

                while ((line = reader.ReadLine()) != null)
                {
                    if (ParseLine(line, out Identifier, out Data))
                    {
                        // Upper-casing makes "name" and "Name" both fill NAME; Dictionary.Add
                        // throws if a second header line uses the same identifier.
                        ValuesDictionary.Add(Identifier.ToUpper(), Data);
                        isload = true;
                    }
                }
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }

            // A file that has the begin clause but no header line is rejected.
            if (!isload)
                throw new FileLoadException("The '" + FilePath + "' is not Iron Python Analyzer");


            this.FilePath = FilePath;
        }

        /// <summary>
        /// Returns true only for lines starting with the prefix; the prefix followed by " name  My
        /// Tool" yields Identifier "name" and Data "My Tool", because ReadWord skips the leading
        /// spaces and stops at the next space.
        /// </summary>
        bool ParseLine(String line, out String Identifier, out String Data)
        {
            int Index = 0;
            if (line.StartsWith(ApplicationResource.PythonCommentBegin))
            {
                Index = ApplicationResource.PythonCommentBegin.Length;
                Identifier = ReadWord(line, ref Index);
                Data = line.Substring(Index).Trim();
                return true;
            }
            else
            {
                Identifier = "";
                Data = "";
                return false;
            }
        }

        public String[] ContentTypes
        {
            get {
                // A missing CONTENTTYPE entry gives an empty array; "text/html; text/css;" splits
                // into two entries, drops the empty tail, and trims to "text/html" and "text/css".
                String[] types = (GetValue("CONTENTTYPE") ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<String> ls = new List<string>();
                foreach (String type in types)
                    ls.Add( type.Trim() );
                return ls.ToArray();
            }
            set
            {
                // The array must hold at least one element, since value[0] is read
                // unconditionally; entries are joined with ';' without trimming.
                String s = value[0];
                for (int i = 1; i < value.Length; i++)
                {
                    s = s + ";" + value[i];
                }
                ValuesDictionary["CONTENTTYPE"] = s;
            }
        }

        public String Name
        {
            get { return GetValue("NAME"); }
            set { ValuesDictionary["NAME"] = value;}
        }

        public String Author
        {
            get { return GetValue("AUTHOR"); }
            set { ValuesDictionary["AUTHOR"] = value;}
        }

        public String Contact
        {
            get { return GetValue("CONTACT"); }
            set { ValuesDictionary["CONTACT"] = value; }
        }

        public String Url
        {
            get { return GetValue("URL"); }
            set { ValuesDictionary["URL"] = value;}
        }
        
        public String Description
        {
            get { return GetValue("DESCRIPTION"); }
            set { ValuesDictionary["DESCRIPTION"] = value; }
        }

        public String TestAddress
        {
            get { return GetValue("TESTPATH"); }
            set { ValuesDictionary["TESTPATH"] = value; }
        }

        String GetValue(String Key)
        {
            if (ValuesDictionary.ContainsKey(Key))
                return ValuesDictionary[Key];
            else
                return null;
        }

        public string FilePath { get; private set; }
        
        /// <summary>
        /// aktif olup olmadığı
        /// </summary>
        public bool IsActive { get; set; }

        public bool CanAnalyze(String ContentType)
        {
            // Compares exactly and case-sensitively against the trimmed entries.
            return ContentTypes.Contains(ContentType);
        }

        /// <summary>
        /// Moves Index past any spaces and then past the word, leaving it on the following space or
        /// at the end, which is where the caller's Substring starts.
        /// </summary>
        String ReadWord(string st, ref int Index)
        {
            String word = "";

            while (st.Length > Index && st[Index] == ' ')
            {
                Index++;
            }

            while (st.Length > Index && st[Index] != ' ')
            {
                word += st[Index];
                Index++;
            }


            return word;
        }


        public String Code
        {
            get
            {
                // The cache is keyed on emptiness, so a file with no code lines is re-read on
                // every access, and setting Code to an empty string makes the next get reload from
                // FilePath.
                if (_Code == String.Empty && System.IO.File.Exists(FilePath))
                {
                    TextReader reader = new StreamReader(FilePath);
                    String line;
                    String Code = "";

                    while ((line = reader.ReadLine()) != null)
                    {
                        // Header lines are dropped; every other line is kept with
                        // Environment.NewLine appended.
                        if (!line.StartsWith(ApplicationResource.PythonCommentBegin))
                            Code += line + Environment.NewLine;
                    }
                    _Code = Code;
                    reader.Close();
                }

                return _Code;
            }
            set
            {
                _Code = value;
            }
        }

        public void Save(String FilePath)
        {
            StreamWriter writer = null;
            // Code is read before the StreamWriter opens, because opening truncates the target;
            // saving to the current FilePath with an empty cache would otherwise reload an empty
            // file and lose the code.
            String Code = this.Code;

            try
            {
                writer = new StreamWriter(FilePath);
                writer.WriteLine( ApplicationResource.AnalyzerBeginClause );
                foreach (string key in ValuesDictionary.Keys)
                {
                    writer.WriteLine( ApplicationResource.PythonCommentBegin + key + " " + ValuesDictionary[key]);
                }

                if (Code != String.Empty)
                    writer.Write(Code);


                writer.Close();

                // FilePath changes only after a successful write; on failure the writer is closed
                // and the exception rethrown.
                this.FilePath = FilePath;
            }
            catch (Exception)
            {
                if (writer != null)
                    writer.Close();
                throw;
            }
        }

        public void  Save()
        {
            if (String.IsNullOrEmpty( this.FilePath ))
                throw new ArgumentNullException("FilePath is not defined for current analyzer");

            Save(this.FilePath);
        }
    }
}
