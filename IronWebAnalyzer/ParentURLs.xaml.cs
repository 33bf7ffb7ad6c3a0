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
        private UrlContent p;

        public UrlContent UrlInfo
        {
            get { return p; }
            set { p = value; }
        }

        public string[] ParentURLsList
        {
            get
            {
                List<string> x = new List<string>();
                foreach (UrlContent i in App.Project.UrlContentList)
                {
                    if (i.RelatedUrls.Contains(this.UrlInfo.URL))
                        x.Add(i.URL);
                }
                return x.ToArray<string>();
            }
        }
    }
}
