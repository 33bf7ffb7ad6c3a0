/*
 * Drives a web analyzer project held in App.Project from the main window: it creates, opens, saves
 * and closes projects, shows the project's download and analyze progress in status labels, and
 * handles the routed commands for the URL list, message list, download queue and download filters.
 * The four tab views refresh lazily. RefreshList reloads only the selected tab, and only when that
 * tab's flag (_UP_URL, _UP_MESSAGE, _UP_QUEUE, _UP_FILTER) is false. Change handlers clear the
 * matching flag and then call RefreshList, and every refresh marks the project as unsaved.
 * Creating a project, opening one and closing the window all go through Close_Executed, which
 * offers to save before dropping the current project. Projects are stored as an "iwaproject" XML
 * element with downloadqueue, filters and urls children; active analyzers are loaded from
 * SavePackage.pkg on load and saved there on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WebAnalyzer;
using WebAnalyzer.UrlInfo;
using UrlInfo = WebAnalyzer.UrlInfo;
using System.Xml.Serialization;
using System.Net;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media;
using IronWebAnalyzer.Properties;
using System.Text;
using System.IO;

namespace IronWebAnalyzer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// HaveFilter is true while the message list is restricted to the URL shown in lblFilter.
        /// Each _UP_ flag is true while its tab's view is current; false means the next RefreshList
        /// with that tab selected reloads it. isProjectSaved starts true, so closing untouched work
        /// asks nothing.
        /// </summary>
        private bool HaveFilter = false, _UP_URL = false, _UP_MESSAGE = false, _UP_QUEUE = false, _UP_FILTER = false, isProjectSaved = true;

        #region Initialaize

        public MainWindow()
        {
            
            // ShowDialog blocks, so the window's controls are not built until the splash closes.
            ShowSplash();
            InitializeComponent();

            #region reset
            // ResetTitle reads lblTitle, so it must run after InitializeComponent has created the
            // controls.
            ResetTitle();                
            InitProxy();
            #endregion
        }

        private void ShowSplash()
        {
            Splash Load = new Splash();
            Load.ShowDialog();
        }

        #region Resets

        /// <summary>
        /// Gives bindings access to the shared App.Project; it is null while no project is open.
        /// </summary>
        public Project MainProject
        {
            get { return App.Project; }
        }

        private String MainWindowTitle
        {
            get
            {
                String Ret = "";
                Assembly assembly = this.GetType().Assembly;
                object[] obj = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // Only a single attribute instance is used; zero matches leave the title part
                // empty.
                if (obj.Length == 1)
                    Ret = (obj[0] as AssemblyTitleAttribute).Title;
                String Version = "";
                obj = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (obj.Length == 1)
                {
                    Version = new Version((obj[0] as AssemblyFileVersionAttribute).Version).ToString(2);
                }
                return Ret + " " + Version;
            }
        }

        /// <summary>
        /// With project "Shop" open, the title becomes "&lt;app title&gt; - Shop".
        /// </summary>
        private void ResetTitle()
        {
            if (App.Project == null)
                this.Title = MainWindowTitle;
            else
                this.Title = MainWindowTitle + " - " + App.Project.Name;

            // The window raises no change notifications, so the label's binding is told to re-read
            // its source by hand.
            lblTitle.GetBindingExpression(ContentControl.ContentProperty).UpdateTarget();
        }        
        #endregion


        /// <summary>
        /// A filter left over from earlier is dropped, and saved analyzers are restored only if the
        /// package file exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HaveFilter = false;
            string fileName = System.IO.Path.Combine(AnalyzerManager.PackagesDirectory, "SavePackage.pkg");
            if (File.Exists(fileName))
                AnalyzerManager.LoadActiveAnalyzers(fileName);
        }

        #endregion

        /// <summary>
        /// Asks for a name and main URL. The new Project is built before the current one is closed.
        /// </summary>
        private void CreateProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProjectInfo frmProjInfo = new ProjectInfo();
            frmProjInfo.Owner = this;
            bool? resp = frmProjInfo.ShowDialog();
            if (resp != null && resp.Value)
            {
                Project pro = new Project(frmProjInfo.txtMainUrl.Text, frmProjInfo.txtProjectName.Text);
                if (App.Project != null)
                {
                    // Close_Executed leaves App.Project set when the user cancels or saving fails;
                    // in that case the new project is discarded and the old one stays.
                    Close_Executed(sender, e);
                    if (App.Project != null)
                        return;
                }
                InitProject(pro);                
                // An empty path makes the first Save fall through to Save As.
                App.FilePath = "";
            }
        }

        /// <summary>
        /// App.Project must be assigned first, because ResetTitle, the data contexts and the
        /// checkbox bindings below all read it.
        /// </summary>
        private void InitProject(Project P)
        {
            App.Project = P;
            ResetTitle();
            AssignEvents(P);

            UrlGrid.DataContext = App.Project.UrlContentList;
            lsbQueue.ItemsSource = App.Project.UrlQueue;

            // These checkboxes are bound to project settings; they are re-read because the project
            // they point at has changed.
            chbFollowURLs.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            chbDownloadHead.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            FiltersGrid.DataContext = App.Project.DownloadFilters;
            // Clearing these flags makes the next RefreshList reload the selected tab from the new
            // project's collections.
            _UP_URL = false;
            _UP_MESSAGE = false;
            _UP_QUEUE = false;
            RefreshList();
        }

        /// <summary>
        /// Copies user settings into static Project settings that every project shares. A WebProxy
        /// is built only in SpecifiedProxy mode.
        /// </summary>
        private static void InitProxy()
        {
            Project.ProxyMode = Settings.Default.HaveProxy;
            if (Project.ProxyMode == UrlInfo.ProxyModes.SpecifiedProxy)
                Project.Proxy = new WebProxy(Settings.Default.ProxyAddress, Settings.Default.ProxyPort);
            Project.RequestTimeout = Settings.Default.Timeout;
        }

        /// <summary>
        /// True only while no message filter is active.
        /// </summary>
        public Boolean CanRemoveFilter
        { get { return !HaveFilter; } }

        #region Messages

        /// <summary>
        /// With a filter, looks for content whose URL equals the text in lblFilter. Exactly one
        /// match returns that content's Messages; zero or several matches give an empty list.
        /// Without a filter, it returns a new list joining the messages of every content in list
        /// order.
        /// </summary>
        public List<UrlInfo.UrlMessage> AllMessages
        {
            get
            {
                if (HaveFilter)
                {
                    var Filtered = App.Project.UrlContentList.Where(x => x.URL == (String)this.lblFilter.Content);

                    if (Filtered.Count() == 1)
                        return Filtered.First().Messages;
                    else
                        return new List<UrlInfo.UrlMessage>();
                }
                else
                {
                    List<UrlInfo.UrlMessage> RetMessages = new List<UrlInfo.UrlMessage>();
                    foreach (UrlInfo.UrlContent C in App.Project.UrlContentList)
                        RetMessages.AddRange(C.Messages);
                    return RetMessages;
                }
            }
        }

        /// <summary>
        /// A null or empty URL clears the filter and shows a black "-". Any other value turns on
        /// filtering and shows the URL in red. AllMessages reads this label text as the filter key.
        /// </summary>
        private void SetFilter(String URL)
        {
            if (URL == "" || URL == null)
            {
                HaveFilter = false;
                lblFilter.Content = "-";
                lblFilter.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                HaveFilter = true;
                lblFilter.Content = URL;
                lblFilter.Foreground = new SolidColorBrush(Colors.Red);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Routes the project's four lifecycle events to the status handlers below.
        /// </summary>
        private void AssignEvents(Project P)
        {
            P.UrlDownloadBegin += new WebAnalyzer.UrlContentEventHandler(Project_UrlDownloadBegin);
            P.UrlDownloadCompleted += new WebAnalyzer.UrlContentEventHandler(Project_UrlDownloadCompleted);
            P.AnalyzeBegin += new WebAnalyzer.UrlContentEventHandler(Project_AnalyzeBegin);
            P.AnalyzeFinished += new WebAnalyzer.UrlContentEventHandler(Project_AnalyzeFinished);
        }

        /// <summary>
        /// Analysis can change URLs, messages and the queue, so all three views are marked stale
        /// before refreshing.
        /// </summary>
        private void Project_AnalyzeFinished(object Sender, UrlContentEventHandlerArg e)
        {
            lblAnalyzing.Content = "-";
            _UP_MESSAGE = false;
            _UP_URL = false;
            _UP_QUEUE = false;
            RefreshList();
        }

        /// <summary>
        /// Shows the URL being analyzed until AnalyzeFinished resets the label to "-".
        /// </summary>
        private void Project_AnalyzeBegin(object Sender, UrlContentEventHandlerArg e)
        {
            lblAnalyzing.Content = e.Content.URL;
        }

        /// <summary>
        /// Removes the progress handler that Project_UrlDownloadBegin added. Delegate removal
        /// matches on target and method, so the new delegate instance still removes it.
        /// </summary>
        private void Project_UrlDownloadCompleted(object Sender, UrlContentEventHandlerArg e)
        {
            lblDownloading.Content = "-";
            e.Content.DownloadProgressChanged -= new UrlInfo.UrlContent.ProgressChanged(Content_DownloadProgressChanged);
            // The message view is marked stale only when this download produced messages.
            if (e.Content.Messages.Count > 0) 
                _UP_MESSAGE = false;
            _UP_URL = false;

            RefreshList();
        }

        private void Content_DownloadProgressChanged(object Sender, UrlInfo.ProgressChangedEventArg e)
        {
            UrlInfo.UrlContent C = (UrlInfo.UrlContent)Sender;
            String Cont = C.URL;
            Cont += "(" + C.BytesReceived;
            if (C.TotalBytesToReceive > 0)
                Cont += " - " + C.DownloadPercentage + "% )";
            else
                Cont += ")";

            lblDownloading.Content = Cont;
        }

        /// <summary>
        /// Subscribes to progress for this content only; the subscription is undone in
        /// Project_UrlDownloadCompleted.
        /// </summary>
        private void Project_UrlDownloadBegin(object Sender, UrlContentEventHandlerArg e)
        {
            lblDownloading.Content = e.Content.URL;

            e.Content.DownloadProgressChanged += new UrlInfo.UrlContent.ProgressChanged(Content_DownloadProgressChanged);

            // A download start moves a URL out of the queue and into the URL list, so both views
            // are marked stale.
            _UP_URL = false;
            _UP_QUEUE = false;

            RefreshList();
        }

        /// <summary>
        /// Formats the project as "Name (MainUrl)".
        /// </summary>
        public String ProjectTitle
        {
            get { return App.Project.Name + " (" + App.Project.MainUrl + ")"; }
        }

        #endregion        

        #region File Menu

        /// <summary>
        /// Offers to save only when there are unsaved changes. Yes saves, No discards and Cancel
        /// aborts. Callers check App.Project afterwards to learn whether the close happened.
        /// </summary>
        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!isProjectSaved)
            {
                MessageBoxResult result = MessageBox.Show("Do you want save current project ?", "Save", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.Yes)
                {
                    // The Save command may go on to Save As. If the user cancels that dialog or
                    // the write fails, isProjectSaved stays false and the close is abandoned.
                    Save.Command.Execute(null);
                    if (!isProjectSaved)
                        return;
                }
                else if (result == MessageBoxResult.Cancel)
                    return;
            }

            // Downloading is stopped before the project is dropped, and every grid is unbound so
            // none keeps showing old data.
            App.Project.Stop();
            App.Project = null;

            UrlGrid.DataContext = null;
            lsbQueue.ItemsSource = null;

            chbFollowURLs.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            chbDownloadHead.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            FiltersGrid.DataContext = null;
            AllMessagesGrid.DataContext = null;

            ResetTitle();
        }

        /// <summary>
        /// Close is available only while a project is open.
        /// </summary>
        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (App.Project != null);
            e.Handled = true;
        }

        /// <summary>
        /// Prefills the dialog with the current name and main URL. On OK, copies both back and
        /// refreshes the title.
        /// </summary>
        private void EditProjectInfo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProjectInfo frmProjInfo = new ProjectInfo();
            frmProjInfo.Owner = this;
            frmProjInfo.txtMainUrl.Text = App.Project.MainUrl;
            frmProjInfo.txtProjectName.Text = App.Project.Name;
            bool? resp = frmProjInfo.ShowDialog();
            if (resp != null && resp.Value)
            {
                App.Project.Name = frmProjInfo.txtProjectName.Text;
                App.Project.MainUrl = frmProjInfo.txtMainUrl.Text;
                ResetTitle();
            }
        }

        private void EditProjectInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (App.Project != null);
            e.Handled = true;
        }

        private void mnuManageAnalyzers_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Start is offered only for an open project that is not running; Stop_CanExecute is the
        /// reverse.
        /// </summary>
        private void Play_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (App.Project == null)
                e.CanExecute = false;
            else
                e.CanExecute = !App.Project.IsRunningMode;
            e.Handled = true;
        }

        private void Play_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App.Project.Start();
        }

        private void Stop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (App.Project == null)
                e.CanExecute = false;
            else
                e.CanExecute = App.Project.IsRunningMode;
            e.Handled = true;
        }

        /// <summary>
        /// After stopping, the queue and URL list views are marked stale so they show where the run
        /// halted.
        /// </summary>
        private void Stop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App.Project.Stop();

            _UP_QUEUE = false;
            _UP_URL = false;

            RefreshList();
        }
        #endregion

        /// <summary>
        /// Refreshes at most one view per call: the selected tab, and only if its flag is false.
        /// Stale views on other tabs wait until tbcMain_SelectionChanged calls this again. Each
        /// refresh sets the tab's flag so repeated events do no extra work, and marks the project
        /// unsaved.
        /// </summary>
        private void RefreshList()
        {
            if (App.Project == null)
                return;

            if (!_UP_URL && tbiURL.IsSelected)
            {
                CollectionViewSource.GetDefaultView(UrlGrid.ItemsSource).Refresh();
                isProjectSaved = false;
                _UP_URL = true;
            }
            else if (tbiMessages.IsSelected && !_UP_MESSAGE)
            {
                // AllMessages may return a newly built list, so the grid is rebound instead of
                // only refreshing its old source.
                AllMessagesGrid.DataContext = AllMessages;
                CollectionViewSource.GetDefaultView(AllMessagesGrid.ItemsSource).Refresh();
                isProjectSaved = false;
                _UP_MESSAGE = true;
            }
            else if (tbiQueue.IsSelected && !_UP_QUEUE)
            {
                CollectionViewSource.GetDefaultView(lsbQueue.ItemsSource).Refresh();
                isProjectSaved = false;
                _UP_QUEUE = true;
            }
            else if (tbiFilter.IsSelected && !_UP_FILTER)
            {

                CollectionViewSource.GetDefaultView(FiltersGrid.ItemsSource).Refresh();
                isProjectSaved = false;
                _UP_FILTER = true;
            }
        }

        /// <summary>
        /// Switching tabs brings the newly selected view up to date if it went stale while hidden.
        /// </summary>
        private void tbcMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshList();
        }



        /// <summary>
        /// Clears the filter and rebuilds the message list so it covers every URL again.
        /// </summary>
        private void RemoveFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetFilter("");
            _UP_MESSAGE = false;
            RefreshList();
        }

        private void RemoveFilter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HaveFilter;
            e.Handled = true;
        }

        /// <summary>
        /// Deleting URLs needs the URL tab and at least one selected row.
        /// </summary>
        private void DeleteURL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (UrlGrid.SelectedItems.Count > 0 && this.tbiURL.IsSelected);
            e.Handled = true;
        }

        /// <summary>
        /// On the URL tab, requeues every selected content; on the Messages tab, requeues the
        /// content that owns the selected message.
        /// </summary>
        private void Redownload_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (tbiURL.IsSelected)
            {
                // Counts down because each ReDownload removes the item from UrlContentList, which
                // can drop it from SelectedItems. Going backwards keeps the lower indices pointing
                // at items not yet visited.
                for (int i = (UrlGrid.SelectedItems.Count - 1); i >= 0; i--)
                {
                    UrlInfo.UrlContent C = (UrlInfo.UrlContent)UrlGrid.SelectedItems[i];
                    ReDownload(C);
                }
            }
            else if (tbiMessages.IsSelected)
            {
                UrlInfo.UrlMessage M = (UrlInfo.UrlMessage)AllMessagesGrid.SelectedItem;
                // Only the first content whose URL matches is requeued; if none matches, nothing
                // changes.
                foreach (UrlInfo.UrlContent C in App.Project.UrlContentList)
                {
                    if (C.URL == M.URL)
                    {
                        ReDownload(C);
                        break;
                    }
                }
            }
            _UP_MESSAGE = false;
            _UP_URL = false;
            _UP_QUEUE = false;
            RefreshList();

        }

        /// <summary>
        /// Removes the content from the list, puts its URL back in the queue and disposes it. The
        /// URL is read before Dispose.
        /// </summary>
        private void ReDownload(UrlInfo.UrlContent C)
        {
            App.Project.UrlContentList.Remove(C);

            App.Project.UrlQueue.Enqueue(C.URL);
            C.Dispose();

        }

        /// <summary>
        /// Starts enabled, then disables in three cases: the Messages tab does not have exactly one
        /// message selected, the URL tab has no selection, or any selected URL row is still
        /// downloading.
        /// </summary>
        private void Redownload_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;

            if (tbiMessages.IsSelected)
            {
                if (AllMessagesGrid.SelectedItems.Count != 1)
                {
                    e.CanExecute = false;
                    return;
                }
            }

            if (tbiURL.IsSelected)
            {
                if (UrlGrid.SelectedItems.Count == 0)
                {
                    e.CanExecute = false;
                    return;
                }
            }

            // This check runs on the URL grid's selection whichever tab is active.
            foreach (UrlInfo.UrlContent u in UrlGrid.SelectedItems)
            {
                if (u.DownloadStatus == UrlInfo.UrlDownloadStatuses.Downloading)
                {
                    e.CanExecute = false;
                    return;
                }
            }
        }


        /// <summary>
        /// Filters messages to the selected URL and switches to the Messages tab. If that tab was
        /// not selected, the selection change calls RefreshList again while _UP_MESSAGE is still
        /// false, so the filtered list loads.
        /// </summary>
        private void URLMessages_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetFilter(((UrlInfo.UrlContent)UrlGrid.SelectedItem).URL);
            _UP_MESSAGE = false;
            RefreshList();

            if (!tbiMessages.IsSelected)
            {
                tbiMessages.IsSelected = true;
            }

        }

        /// <summary>
        /// Outside the URL tab, CanExecute keeps its default value, false.
        /// </summary>
        private void URLMessages_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tbiURL.IsSelected)
                e.CanExecute = (UrlGrid.SelectedItems.Count == 1);
        }

        /// <summary>
        /// Opens a modal details window for the single selected URL content.
        /// </summary>
        private void URLProperties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            URLInfo Wnd = new URLInfo((UrlInfo.UrlContent)UrlGrid.SelectedItem);
            Wnd.Owner = this;
            Wnd.ShowDialog();
        }

        /// <summary>
        /// Properties are offered only for one selected URL whose status is ContentRecieved,
        /// HeadRecieved or FatalError.
        /// </summary>
        private void URL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (UrlGrid.SelectedItems.Count == 1 && (((UrlContent)UrlGrid.SelectedItem).DownloadStatus == UrlDownloadStatuses.ContentRecieved || ((UrlContent)UrlGrid.SelectedItem).DownloadStatus == UrlDownloadStatuses.HeadRecieved || ((UrlContent)UrlGrid.SelectedItem).DownloadStatus == UrlDownloadStatuses.FatalError));
            e.Handled = true;
        }

        private void ParentURL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (tbiURL.IsSelected && UrlGrid.SelectedItems.Count == 1);
            e.Handled = true;
        }

        /// <summary>
        /// Opens a modal window listing the parents of the selected URL.
        /// </summary>
        private void ParentURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ParentURLs Parent = new ParentURLs((UrlInfo.UrlContent)UrlGrid.SelectedItem);
            Parent.Owner = this;
            Parent.ShowDialog();
        }

        public UrlQueue QueueList
        {
            get { return App.Project.UrlQueue; }
        }

        #region Queue
        /// <summary>
        /// Editing is allowed only while a project is open and not running.
        /// </summary>
        private void EditProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (App.Project == null)
                e.CanExecute = false;
            else
            {
                e.CanExecute = !App.Project.IsRunningMode;
            }
            e.Handled = true;
        }

        private void CanDeleteQURL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The NewQURL command's availability is reused as the "project is editable" gate, and
            // a queue selection is required on top of it.
            if (!NewQURL.Command.CanExecute(null))
                e.CanExecute = false;
            else
            {
                e.CanExecute = (lsbQueue.SelectedItems.Count > 0);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Adds each URL from the dialog through AddUrlToQueue, then refreshes the queue view.
        /// </summary>
        private void NewQURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UrlList ue = new UrlList();
            ue.Owner = this;
            bool? ret = ue.ShowDialog();

            if (ret!=null && ret.Value)
            {
                foreach (String URL in ue.Urls)
                {
                    App.Project.AddUrlToQueue(URL);
                }
                _UP_QUEUE = false;
                RefreshList();
            }

        }
        /// <summary>
        /// Removes each selected queue string from UrlQueue.
        /// </summary>
        private void DeleteQURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach(String c in lsbQueue.SelectedItems)
            {
                App.Project.UrlQueue.Remove(c);
            }
            _UP_QUEUE = false;
            RefreshList();
        }
        /// <summary>
        /// Clearing needs an editable project and a non-empty queue list.
        /// </summary>
        private void ClearQURL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!NewQURL.Command.CanExecute(null))
                e.CanExecute = false;
            else
            {
                e.CanExecute = (lsbQueue.Items.Count > 0);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Asks for confirmation with No as the default; the queue cannot be restored afterwards.
        /// </summary>
        private void ClearQURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you wan to clear URL Queue ? this list cannot be retrieved after clearing.", "Clear", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                App.Project.UrlQueue.Clear();
                _UP_QUEUE = false;
                RefreshList();
            }
        }

        /// <summary>
        /// Collects the text of every "loc" element in the chosen sitemap into the UrlList dialog,
        /// so the user can review the URLs before they are queued. Failures at any step, such as
        /// opening, parsing or queuing, are reported in a single message box.
        /// </summary>
        private void AddQSitemap_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog Open = new Microsoft.Win32.OpenFileDialog();
            Open.Filter = "XML Sitemap Files(*.xml)|*.xml|All Files(*.*)|*.*";
            Open.Title = "Open Sitemap";
            if (Open.ShowDialog().Value)
            {
                try
                {
                    UrlList ue = new UrlList();
                    ue.Owner = this;
                    using (XmlTextReader Reader = new XmlTextReader(new FileStream(Open.FileName, FileMode.Open)))
                    {
                        // With no resolver, the reader fetches no external DTDs or entities
                        // referenced by the file.
                        Reader.XmlResolver = null;
                        while (!Reader.EOF)
                        {
                            Reader.Read();
                            if (Reader.NodeType == XmlNodeType.Element && Reader.Name == "loc")
                            {
                                // Each URL is put on its own line; the text therefore begins with
                                // a line break.
                                ue.txtURLs.Text += Environment.NewLine + Reader.ReadElementContentAsString();
                            }
                        }
                    }
                    if (ue.ShowDialog().Value)
                    {
                        foreach (String URL in ue.Urls)
                        {
                            App.Project.AddUrlToQueue(URL);
                        }
                        _UP_QUEUE = false;
                        RefreshList();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Application could not process '" + Open.FileName + "' as valid XML sitemap file\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// After confirmation, the queue holds only the project's main URL.
        /// </summary>
        private void DefaultQ_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset queue to 'Main URL' of project ?", "Reset", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            App.Project.UrlQueue.Clear();
            App.Project.UrlQueue.Enqueue(App.Project.MainUrl);
            _UP_QUEUE = false;
            RefreshList();
        }

        #endregion
        private void DeleteURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string ContentInfo;
            if (UrlGrid.SelectedItems.Count == 1)
                ContentInfo = "'" + ((UrlContent)UrlGrid.SelectedItem).URL + "'";
            else
                ContentInfo = UrlGrid.SelectedItems.Count + " items";
            if (MessageBox.Show("Are you sure you want to delete " + ContentInfo + " from list ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Removes the selected contents and marks both the URL and message views stale,
                // since the messages belong to the removed contents.
                foreach (UrlInfo.UrlContent f in UrlGrid.SelectedItems)
                {
                    App.Project.UrlContentList.Remove(f);
                }
                _UP_MESSAGE = false;
                _UP_URL = false;
                RefreshList();
            }
        }

        #region Filters
        /// <summary>
        /// Prefills the expression with the main URL and puts the caret at its end, so the user can
        /// extend it.
        /// </summary>
        private void NewFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UrlFilterInfo FilterInfo = new UrlFilterInfo();
            FilterInfo.Owner = this;
            FilterInfo.txtExpression.Text = App.Project.MainUrl;
            FilterInfo.txtExpression.SelectionStart = FilterInfo.txtExpression.Text.Length;
            bool? Ret = FilterInfo.ShowDialog();
            if (Ret != null && Ret.Value)
            {
                UrlInfo.UrlFilter Filter = new UrlFilter(FilterInfo.txtExpression.Text, FilterInfo.SelectedAnalyzeMode);
                // UrlFilter's equality decides whether a filter counts as a duplicate; duplicates
                // are not added.
                if (!App.Project.DownloadFilters.Contains(Filter))
                {
                    App.Project.DownloadFilters.Add(Filter);
                    _UP_FILTER = false;
                    RefreshList();
                }
                else
                    System.Windows.MessageBox.Show("Filters list already contain filter with this settings", "Replication", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Deleting filters needs an editable project and at least one selected filter.
        /// </summary>
        private void DeleteFilter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!NewQURL.Command.CanExecute(null))
                e.CanExecute = false;
            else
                e.CanExecute = (FiltersGrid.SelectedItems.Count > 0);
            e.Handled = true;
        }
        private void DeleteFilter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (UrlInfo.UrlFilter f in FiltersGrid.SelectedItems)
            {
                App.Project.DownloadFilters.Remove(f);
            }
            _UP_FILTER = false;
            RefreshList();
        }

        /// <summary>
        /// Clearing filters needs an editable project and at least one filter in the grid.
        /// </summary>
        private void ClearFilters_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!NewQURL.Command.CanExecute(null))
                e.CanExecute = false;
            else
                e.CanExecute = (FiltersGrid.Items.Count > 0);
            e.Handled = true;
        }
        private void ClearFilters_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App.Project.DownloadFilters.Clear();
            _UP_FILTER = false;
            RefreshList();
        }
        /// <summary>
        /// Resets the filters to one FullAnalyze filter on the project's main URL.
        /// </summary>
        private void DefaultFilters_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ClearFilters.Command.Execute(null);
            App.Project.DownloadFilters.Add(new UrlFilter(App.Project.MainUrl, UrlInfo.AnalyzeModes.FullAnalyze));
            _UP_FILTER = false;
            RefreshList();
        }
        #endregion

        #region Messages
        /// <summary>
        /// Filtering needs exactly one selected row on the Messages or URL tab; on other tabs
        /// CanExecute stays false.
        /// </summary>
        private void FilterMessages_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tbiMessages.IsSelected)
                e.CanExecute = (AllMessagesGrid.SelectedItems.Count == 1);
            else if (tbiURL.IsSelected)
                e.CanExecute = (UrlGrid.SelectedItems.Count == 1);
            e.Handled = true;
        }
        /// <summary>
        /// Takes the URL from the selected message on the Messages tab, and from the selected URL
        /// row otherwise.
        /// </summary>
        private void FilterMessages_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (tbiMessages.IsSelected)
                SetFilter(((UrlInfo.UrlMessage)AllMessagesGrid.SelectedItem).URL);
            else
                SetFilter(((UrlInfo.UrlContent)UrlGrid.SelectedItem).URL);
            _UP_MESSAGE = false;
            RefreshList();
        }
        #endregion

        /// <summary>
        /// Saving is blocked while the project is running.
        /// </summary>
        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.Project != null && !App.Project.IsRunningMode;

            e.Handled = true;
        }

        /// <summary>
        /// With no file path yet, runs Save As, which asks for a path.
        /// </summary>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.FilePath == null || App.FilePath == "")
                SaveAsProject.Command.Execute(null);
            else
                SaveProject(App.FilePath);
        }

        /// <summary>
        /// Writes the root attributes, then the queue URLs, the filters and the URL contents, each
        /// inside its own element. Booleans are written as "True"/"False", which Boolean.Parse
        /// reads back in OpenProject_Executed.
        /// </summary>
        private void SaveProject(string FilePath)
        {
            XmlTextWriter XText = null;
            try
            {
                XText = new XmlTextWriter(FilePath, Encoding.UTF8);
                XText.WriteStartElement("iwaproject");

                XText.WriteAttributeString("version", App.ApplicationVersion);
                XText.WriteAttributeString("mainurl", App.Project.MainUrl);
                XText.WriteAttributeString("name", App.Project.Name);
                XText.WriteAttributeString("followurls", App.Project.FollowUrls.ToString());
                XText.WriteAttributeString("downloadheadforall", App.Project.DownloadHeadForAll.ToString());

                XText.WriteStartElement("downloadqueue");
                foreach (string s in App.Project.UrlQueue)
                {
                    XText.WriteElementString("url", s);
                }
                XText.WriteEndElement();

                XText.WriteStartElement("filters");
                foreach (UrlInfo.UrlFilter f in App.Project.DownloadFilters)
                {
                    f.WriteXml(XText);
                }
                XText.WriteEndElement();

                XText.WriteStartElement("urls");
                foreach (UrlContent C in App.Project.UrlContentList)
                {
                    C.WriteXml(XText);
                }
                XText.WriteEndElement();


                XText.WriteEndElement();
                XText.Flush();
                XText.Close();

                // The path and saved state change only after the whole document is written; on
                // failure both stay as they were, so Close_Executed treats the project as unsaved.
                App.FilePath = FilePath;
                isProjectSaved = true;
            }
            catch (Exception ex) { MessageBox.Show("Could not save project\n" + ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error); }

            // Also runs after an exception, so the file is released even when writing stops
            // partway.
            if (XText != null) XText.Close();
        }

        /// <summary>
        /// Parses the whole file into a new Project before touching the current one, so a bad file
        /// leaves the open project as it was. A missing attribute or a bad boolean throws and is
        /// reported in the catch below.
        /// </summary>
        private void OpenProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog Open = new Microsoft.Win32.OpenFileDialog();
            Open.Filter = "Iron Web Analyzer Project File(*.iwa)|*.iwa";
            Open.Title = "Open Project";
            bool? Result = Open.ShowDialog();
            if (Result != null && Result.Value)
            {
                try
                {
                    XmlDocument X = new XmlDocument();
                    X.XmlResolver = null;

                    X.Load(Open.FileName);
                    if (X.DocumentElement.Name == "iwaproject")
                    {
                        Project Pro = new Project(X.DocumentElement.Attributes["mainurl"].Value, X.DocumentElement.Attributes["name"].Value);
                        Pro.FollowUrls = Boolean.Parse(X.DocumentElement.Attributes["followurls"].Value);
                        Pro.DownloadHeadForAll = Boolean.Parse(X.DocumentElement.Attributes["downloadheadforall"].Value);

                        // Cleared so the project holds only what the file lists.
                        Pro.UrlQueue.Clear();
                        Pro.DownloadFilters.Clear();

                        foreach (XmlElement Node in X.DocumentElement.ChildNodes)
                        {
                            // Only the filters, downloadqueue and urls children are read; other
                            // element names are skipped.
                            switch (Node.Name)
                            {
                                case "filters":
                                    foreach (XmlElement Node2 in Node.ChildNodes)
                                    {
                                        Pro.DownloadFilters.Add(UrlInfo.UrlFilter.ReadXml(Node2));
                                    }
                                    break;
                                case "downloadqueue":
                                    foreach (XmlElement Node2 in Node.ChildNodes)
                                    {
                                        Pro.UrlQueue.Enqueue(Node2.InnerText);
                                    }
                                    break;
                                case "urls":
                                    foreach (XmlElement Node2 in Node.ChildNodes)
                                    {
                                        Pro.UrlContentList.Add(UrlInfo.UrlContent.ReadXml(Node2));
                                    }
                                    break;
                            }
                        }
                        if (App.Project != null)
                        {
                            // As in CreateProject_Executed, a cancelled or failed close keeps the
                            // current project and the loaded one is dropped.
                            Close_Executed(sender, e);
                            if (App.Project != null)
                                return;
                        }
                        InitProject(Pro);
                        // InitProject calls RefreshList, which marks the project unsaved, so the
                        // flag is set back to true afterwards.
                        isProjectSaved = true;
                        App.FilePath = Open.FileName;


                    }
                    else
                        MessageBox.Show("'" + Open.FileName + "' is not valid iron web analyze project", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex) { MessageBox.Show("Could not open project\n" + ex.Message, "Open Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            }
        }

        /// <summary>
        /// Opening is blocked only while a project is running.
        /// </summary>
        private void OpenProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (App.Project == null || !App.Project.IsRunningMode);
            e.Handled = true;
        }

        /// <summary>
        /// Cancelling the dialog saves nothing and leaves isProjectSaved unchanged.
        /// </summary>
        private void SaveAsProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog Save = new Microsoft.Win32.SaveFileDialog();
            Save.Filter = "Iron Web Analyzer Project File(*.iwa)|*.iwa";
            Save.Title = "Save Project";
            bool? Result = Save.ShowDialog();
            if (Result != null && Result.Value)
            {

                SaveProject(Save.FileName);

            }
        }
        #region Options Menu

        /// <summary>
        /// Opens the options dialog modally; it is unavailable while a project runs.
        /// </summary>
        private void ProjectOptions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new Options() { Owner = this }.ShowDialog();
        }
        private void ProjectOptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (App.Project == null || !App.Project.IsRunningMode);
            e.Handled = true;
        }

        /// <summary>
        /// Closes the project with the usual save prompt and cancels the window close if the
        /// project is still open afterwards. Settings and active analyzers are saved either way,
        /// even when the close is cancelled.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Close.Command.CanExecute(null))
            {
                Close.Command.Execute(null);
                e.Cancel = (App.Project != null);
            }
            Properties.Settings.Default.Save();
            string fileName = System.IO.Path.Combine(AnalyzerManager.PackagesDirectory, "SavePackage.pkg");
            AnalyzerManager.SaveActiveAnalyzers(fileName);
        }

        private void ManageAnalyzer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opened as a manager only: OK is hidden and Cancel is relabelled Close.
            new AnalyzerManager()
            {
                Owner = this,
                btnOK = { Visibility = Visibility.Hidden },
                btnCancel = { Content = "_Close" }
            }.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Copies the selected message's URL on the Messages tab, or else the selected URL row's
        /// URL.
        /// </summary>
        private void CopyURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (tbiMessages.IsSelected)
                Clipboard.SetText(((UrlInfo.UrlMessage)AllMessagesGrid.SelectedItem).URL);
            else
                Clipboard.SetText(((UrlInfo.UrlContent)UrlGrid.SelectedItem).URL);
        }

        private void GotoURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes the URL to Process.Start, which hands it to the shell's default handler.
            if (tbiMessages.IsSelected)
                Process.Start(((UrlInfo.UrlMessage)AllMessagesGrid.SelectedItem).URL);
            else
                Process.Start(((UrlInfo.UrlContent)UrlGrid.SelectedItem).URL);
        }

        /// <summary>
        /// After confirmation, empties the URL list and marks the URL and message views stale,
        /// since messages come from those contents.
        /// </summary>
        private void ClearURL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear URL List ?", "Clear", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                App.Project.UrlContentList.Clear();
                _UP_MESSAGE = false;
                _UP_URL =false;
                RefreshList();
            }
        }

        /// <summary>
        /// Shows the About box modally.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            new About() { Owner = this }.ShowDialog();
        }
    }
}
