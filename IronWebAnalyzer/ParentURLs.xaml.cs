/*
 * Lists which downloaded pages refer to one given URL, by searching the project's downloaded pages
 * for that URL in their related URLs. The constructor stores the URL before InitializeComponent,
 * so it is already set while the window's content loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WebAnalyzer.UrlInfo;

namespace IronWebAnalyzer
{
    /// <summary>
    /// Interaction logic for ParentURLs.xaml
    /// </summary>
    public partial class ParentURLs : Window
    {
        public ParentURLs(UrlContent URL)
        {
            this.UrlInfo = URL;
            InitializeComponent();
        }
        private UrlContent _UrlInfo;

        public UrlContent UrlInfo
        {
            get { return _UrlInfo; }
            set { _UrlInfo = value; }
        }

        /// <summary>
        /// Recomputed on every read by scanning the whole project list. Results keep that list's
        /// order, and the array is empty when no page refers to the URL.
        /// </summary>
        public string[] ParentURLsList
        {
            get
            {
                List<string> Parents = new List<string>();
                foreach (UrlContent Downloaded in App.Project.UrlContentList)
                {
                    if (Downloaded.RelatedUrls.Contains(this.UrlInfo.URL))
                        Parents.Add(Downloaded.URL);
                }
                return Parents.ToArray();
            }
        }
    }
}
