using System.Collections.Generic;
using System.Linq;
using WebAnalyzer.Analyzers;
using System.Runtime.CompilerServices;
using System.Net;
using WebAnalyzer.UrlInfo;

namespace WebAnalyzer {
    public class UrlContentEventHandlerArg : System.EventArgs {
        public UrlContentEventHandlerArg(UrlContent content) {
            this.Content = content;
        }
        public UrlContent Content { get; private set; }
    }

    /// <summary>
    /// نمایانگر یک پروژه تحلیل مربوط به یک نشانی
    /// </summary>
    public class Project {
        /// <summary>
        /// نشانی اصلی مربوط به پروژه
        /// </summary>
        public string MainUrl {
            get {
                return _MainUrl;
            }
            set {
                // Must be absolute, because relative queue entries are resolved against it.
                if (!System.Uri.IsWellFormedUriString(value, System.UriKind.Absolute))
                    throw new System.ArgumentException(value + " is not valid absolute Url");
                _MainUrl = value;
            }
        }
        private string _MainUrl;
        /// <summary>
        /// نام پروژه
        /// </summary>
        public string Name {
            get {
                return _Name;
            }
            set {
                if (value == "" || value == null)
                    throw new System.ArgumentException("Name cannot be empty");
                _Name = value;
            }
        }
        private string _Name;
        /// <summary>
        /// درصورت فعال بودن این گزینه و بدست آمدن یک نشانی جدید از نشانی دریافت شده، نشانی جدید به عنوان ورودي به صف پردازش افزوده مي شود
        /// </summary>
        public bool FollowUrls { get; set; }

        /// <summary>
        /// اطلاعات دریافت فعلی
        /// </summary>
        public UrlContent ActiveDownload { get; private set; }

        /// <summary>
        /// نشانی هایی که در صف دریافت قرار دارند
        /// </summary>
        public UrlQueue UrlQueue { get; private set; }
        /// <summary>
        /// افزودن یک نشانی به صف دریافت
        /// </summary>
        /// <param name="Url">نشانی جدید</param>
        public void AddUrlToQueue(string Url) {
            // Relative paths resolve against MainUrl, not against the page they came from.
            // Duplicates are checked only against the queue; FetchNextUrl later skips URLs already
            // downloaded.
            string FullUrl = "";
            System.Uri Base = new System.Uri(this.MainUrl);
            System.Uri RelativeUrl = null;

            if (System.Uri.IsWellFormedUriString(Url, System.UriKind.Absolute)) {
                FullUrl = Url;
            } else if (System.Uri.TryCreate(Base, Url, out RelativeUrl)) {
                FullUrl = RelativeUrl.AbsoluteUri;
            }
            // if it's not in queue
            if (FullUrl != "" && !this.UrlQueue.Contains(FullUrl))
                this.UrlQueue.Enqueue(FullUrl);
        }
        /// <summary>
        /// اطلاعات نشانی های دریافت شده
        /// </summary>
        public List<UrlContent> UrlContentList { get; private set; }
        /// <summary>
        /// درصورت درست بودن این گزینه، اطلاعاتی در مورد همه نشانی های موجود در صف دریافت، شامل اندازه فایل قبل از دریافت و محتوای فایل، درخواست می شوند
        /// </summary>
        public bool DownloadHeadForAll { get; set; }
        /// <summary>
        /// فیلتر های دریافت نشانی ها که نوع و شیوه دریافت نشانی ها را سامان می بخشند. چنانکه در مورد یک نشانی، دریافت محتوای آن نشانی لازم نباشد، فقط فایل هاي جُستار HTTP از وب سامانه دریافت مي شوند
        /// </summary>
        public List<UrlFilter> DownloadFilters { get; private set; }
        /// <summary>
        /// بیشینه اندازه مجاز فایل بر حسب بایت که میزان داده های دریافتی از هر فایل را محدود مي سازد
        /// </summary>
        public long MaxLength { get; set; }

        #region UrlDownload
        private void InitUrlDownload() {
            UrlQueue = new UrlQueue();
            UrlQueue.ItemAdded += UrlQueue_ItemAdded;
            UrlContentList = new List<UrlContent>();
            DownloadFilters = new List<UrlFilter>();
            DownloadHeadForAll = true; // default is yes
            // 0 means no size limit.
            MaxLength = 0;
        }
        private void StartUrlDownload() {
            DownloadNextUrl();
        }
        private void StopUrlDownload() {
            // The cancelled URL goes back to the front of the queue and leaves UrlContentList, so
            // FetchNextUrl doesn't skip it as done and the next Start resumes with it.
            if (ActiveDownload != null) {
                ActiveDownload.CancelASync();
                UrlQueue.EnqueueBegin(ActiveDownload.URL);
                UrlContentList.Remove(ActiveDownload);
                RaiseUrlDownloadCompleted(ActiveDownload);
                ActiveDownload = null;
            }
        }

        public event UrlContentEventHandler UrlDownloadBegin;
        private void RaiseUrlDownloadBegin(UrlContent content) {
            if (UrlDownloadBegin != null)
                UrlDownloadBegin(this, new UrlContentEventHandlerArg(content));
        }


        public event UrlContentEventHandler UrlDownloadCompleted;
        private void RaiseUrlDownloadCompleted(UrlContent content) {
            if (UrlDownloadCompleted != null)
                UrlDownloadCompleted(this, new UrlContentEventHandlerArg(content));
        }


        private void UrlQueue_ItemAdded(object sender, System.EventArgs e) {
            // DownloadNextUrl returns while a download is active, so only one runs at a time.
            if (IsRunningMode) DownloadNextUrl();
        }

        /// <summary>
        /// دریافت داده ها با بر نشانی بعدی در صف دریافت
        /// </summary>
        private void DownloadNextUrl() {
            if (ActiveDownload != null) return;

            string Url;
            while ((Url = FetchNextUrl()) != null) {
                // ایجاد یک شیء جدید که حاوی تمام اطلاعات لازم در مورد یک نشانی باشد
                var content = new UrlContent(Url);
                // URLs failing ShouldDownloadHead stay in UrlContentList without being requested,
                // and the loop moves on. It stops once one download has started.
                UrlContentList.Add(content);
                // اگر تنظیمات برای نشانی جاری اجازه می دهد
                if (ShouldDownloadHead(Url)) {
                    // افزودن رویداد اتمام دریافت داده
                    content.DownloadCompleted += content_DownloadCompleted;
                    // درخواست داده به صورت همزمان
                    content.DownloadHeadASync();
                    // ذخیره نشانی جاری
                    ActiveDownload = content;
                    // ارسال رویداد شروع دریافت داده
                    RaiseUrlDownloadBegin(content);
                    break;
                }
            }
        }


        /// <summary>
        /// انتخاب نشانی بعدی در صف
        /// </summary>
        /// <returns></returns>
        private string FetchNextUrl() {
            string Url;
            // Skips URLs already in UrlContentList; a null from Dequeue ends the loop.
            do {
                // انتخاب اولین نشانی از صف
                Url = UrlQueue.Dequeue();
                // اگر نشانی تکراری نباشد
            } while (UrlContentList.Count(x => x.URL == Url) > 0 && Url != null);
            return Url;
        }
        /// <summary>
        /// تکمیل دریافت فایل
        /// </summary>
        /// <param name="content"></param>
        private void DownloadContentCompleted(UrlContent content) {
            // حذف رویداد اتمام دریافت از شیء دریافت
            content.DownloadCompleted -= content_DownloadCompleted;
            // نشانی جاری صفر می شود
            ActiveDownload = null;

            // ارسال رویداد اتمام دریافت داده
            RaiseUrlDownloadCompleted(content);

            // درصورت دریافت موفقیت آمیز داده ها
            if (content.DownloadStatus == UrlDownloadStatuses.ContentRecieved)
                // بررسی محتویات دریافت شده
                AnalyzeContent(content);
            // IsRunningMode is false after Stop, so a download ending then doesn't start another.
            if (IsRunningMode) {
                // دریافت نشانی بعدی
                DownloadNextUrl();
            }
        }
        /// <summary>
        /// For a URL taken to full download this fires twice on the same handler. The first time,
        /// with HeadRecieved, it may start the content request; the second time, with the final
        /// status, it completes the URL.
        /// </summary>
        private void content_DownloadCompleted(object sender, System.EventArgs e) {
            var content = (UrlContent)sender;
            if (content.DownloadStatus == UrlDownloadStatuses.HeadRecieved) {
                // درصورت دریافت موفقیت آمیز اطلاعات و تمایل به دریافت محتویات نشانی جاری
                if (ShouldDownloadContent(content)) {
                    // تنظیم فیلتر های شیء دریافت و فعال کردن دریافت محتویات
                    content.DownloadContentASync();
                } else {
                    // حذف رویداد اتمام دریافت و تعیین نبودن دریافت جاری
                    DownloadContentCompleted(content);
                }
            } 
            // پردازش محتویات
            else DownloadContentCompleted(content);
        }

        /// <summary>
        /// بازگرداندن درست برای صحیح بودن نشانی جدید
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private bool ShouldDownloadContent(UrlContent content) {
            // فیلتر های ادغام شده
            // محدودیت اندازه فایل و تعیین بیشینه اندازه آن و 
            if (MaxLength != 0 && content.TotalBytesToReceive != 0 && content.TotalBytesToReceive > MaxLength) return false;
            // امکان تحلیل محتویات بر حسب نوع محتویات
            if (AnalyzerManager.CanAnyAnalyze(content.ContentType.Split(';')[0]) == false) return false;
            // فیلتر های جُستار Head
            if (DownloadFilters.Exists(x => x.IsMatch(content.URL) && (x.AnalyzeMode == AnalyzeModes.HeadAnalyze || x.AnalyzeMode == AnalyzeModes.NotAnalyze))) {
                // Head and NotAnalyze filters win over FullAnalyze ones on the same URL. The size
                // check above passes when either MaxLength or the reported size is 0.
                return false;
            }
            // ،فیلتر های دریافت محتوا
            if (DownloadFilters.Exists(x => x.IsMatch(content.URL) && x.AnalyzeMode == AnalyzeModes.FullAnalyze)) {
                return true;
            }
            // With no matching FullAnalyze filter, the content is not downloaded.
            return false;
        }
        /// <summary>
        /// بازگرداندن درست برای تعیین جُستار Head برای نشانی جاری
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        private bool ShouldDownloadHead(string Url) {
            // A NotAnalyze filter wins even over DownloadHeadForAll; such URLs are recorded but
            // never requested.
            if (DownloadFilters.Exists(x => x.AnalyzeMode == AnalyzeModes.NotAnalyze && x.IsMatch(Url))) {
                return false;
            }

            if (DownloadHeadForAll) return true;

            if (DownloadFilters.Exists(x => x.AnalyzeMode != AnalyzeModes.NotAnalyze && x.IsMatch(Url)))
                return true;

            return false;
        }

        #endregion

        #region Analyze


        /// <summary>
        /// راه اندازی تحلیل خودکار محتویات
        /// </summary>
        private void InitAnalyzer() {
            AnalyzeQueue = new Queue<UrlContent>();
        }

        /// <summary>
        /// انجام پردازش پس از اتمام تحلیل محتویات
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        private void AnalyzerManager_AnalyzeFinished(object Sender, UrlContentEventHandlerArg e) {
            // AnalyzerManager's event is static and outlives Stop, so the handler detaches itself
            // on the first completion after Stop.
            if (!IsRunningMode) AnalyzerManager.AnalyzeFinished -= AnalyzerManager_AnalyzeFinished;
            // Content removed by Clear is not reported and its links are not followed, but the
            // analysis queue keeps going.
            if (!UrlContentList.Contains(e.Content)) {
                AnalyzeNext();
                return;
            }
            RaiseAnalyzeFinished(e.Content);
            // دریافت نشانی های مرتبط با نشانی جاری و افزودن ایشان به صف دریافت نشانی ها
            foreach (var st in e.Content.RelatedUrls) {
                // Only http/https links not yet queued or downloaded are followed. Enqueuing
                // raises ItemAdded, which starts a download while running.
                if (FollowUrls &&
                      (
                       st.ToLower().StartsWith("http:") ||
                       st.ToLower().StartsWith("https:")
                      )
                      &&
                      (
                         this.UrlQueue.Contains(st) == false &&
                         UrlContentList.Exists(x => x.URL == st) == false
                      )
                   )
                    this.UrlQueue.Enqueue(st);
            }

            AnalyzeNext();
        }
        /// <summary>
        /// رخداد آغاز تحلیل نشانی
        /// </summary>
        public event UrlContentEventHandler AnalyzeBegin;
        private void RaiseAnalyzeBegin(UrlContent content) {
            if (AnalyzeBegin != null)
                AnalyzeBegin(this, new UrlContentEventHandlerArg(content));
        }
        /// <summary>
        /// رخداد اتمام تحلیل یک نشانی
        /// </summary>
        public event UrlContentEventHandler AnalyzeFinished;
        private void RaiseAnalyzeFinished(UrlContent content) {
            if (AnalyzeFinished != null)
                AnalyzeFinished(this, new UrlContentEventHandlerArg(content));
        }

        /// <summary>
        /// صف انتظار تحلیل
        /// </summary>
        private Queue<UrlContent> AnalyzeQueue { get; set; }

        /// <summary>
        /// خودکار بارگیری و تحلیل محتویات
        /// </summary>
        /// <param name="content"></param>
        private void AnalyzeContent(UrlContent content) {
            if (content.DownloadStatus != UrlDownloadStatuses.ContentRecieved)
                throw new System.ArgumentException("Can't analyze UrlContent while DownloadStatus is not ContentRecieved");
            // Content already waiting is not queued twice.
            if (!AnalyzeQueue.Contains(content)) {
                //نشانی جاری برای تحلیل فرستاده مي شود
                AnalyzeQueue.Enqueue(content);
                //تحلیل بعدی فراخوانی می شود
                AnalyzeNext();
            }
        }
        /// <summary>
        /// تحلیل محتویات نشانی بعدی
        /// </summary>
        private void AnalyzeNext() {
            // AnalyzerManager is shared, so IsAnalyzing is checked first; Analyze throws while
            // another analysis runs. Nothing starts while stopped.
            if (AnalyzerManager.IsAnalyzing == false && AnalyzeQueue.Count > 0 && IsRunningMode) {
                var content = AnalyzeQueue.Dequeue();
                AnalyzerManager.Analyze(content);
                RaiseAnalyzeBegin(content);
            }
        }

        /// <summary>
        /// آغاز فرآیند تحلیل
        /// بررسی بودن پردازنده در مسیر پردازش
        /// </summary>
        private void StartAnalyze() {
            // Removing first keeps a single subscription across repeated Start calls. Removing a
            // handler that isn't attached does nothing.
            AnalyzerManager.AnalyzeFinished -= AnalyzerManager_AnalyzeFinished;
            AnalyzerManager.AnalyzeFinished += AnalyzerManager_AnalyzeFinished;
            //اگر پردازنده دردسترس نباشد
            //پردازش مربوطه انجام می گیرد
            AnalyzeNext();
        }
        private void StopAnalyze() {
        }
        #endregion

        #region Interface
        /// <summary>
        /// ایجاد یک نمونه از پروژه تحلیل
        /// </summary>
        /// <param name="MainUrl">نشانی وب سامانه</param>
        /// <param name="Name">نام</param>
        public Project(string MainUrl, string Name) {
            this.MainUrl = MainUrl;
            this.Name = Name;

            FollowUrls = true;

            // InitUrlDownload creates the queue used below. The main URL is enqueued while not
            // running, so ItemAdded starts nothing until Start.
            InitUrlDownload();
            InitAnalyzer();

            this.UrlQueue.Enqueue(this.MainUrl);

            // By default, only URLs matching this filter are downloaded in full.
            DownloadFilters.Add(new UrlFilter(this.MainUrl, AnalyzeModes.FullAnalyze));
        }

        /// <summary>
        /// پاک کردن کلیه داده های دریافتی و نتایج تحلیل
        /// </summary>
        public void Clear() {
            this.UrlQueue.Clear();
            AnalyzeQueue.Clear();
            foreach (var content in UrlContentList) {
                // Cleared contents leave the list, so AnalyzerManager_AnalyzeFinished ignores any
                // analysis still finishing for one of them.
                content.Dispose();
            }
            UrlContentList.Clear();

        }

        /// <summary>
        /// نمایش وضعیت پردازش جاری
        /// </summary>
        public bool IsRunningMode { get; private set; }
        /// <summary>
        /// آغاز فعالیت پروژه
        /// </summary>
        public void Start() {
            if (!IsRunningMode) {
                // Set before starting so that the IsRunningMode checks in UrlQueue_ItemAdded,
                // DownloadContentCompleted and AnalyzeNext pass.
                IsRunningMode = true;
                StartUrlDownload();
                StartAnalyze();
            }
        }
        /// <summary>
        /// توقف پروژه بدون پاک کردن داده ها
        /// </summary>
        public void Stop() {
            if (IsRunningMode) {
                // Cleared first so callbacks raised while stopping don't start new work. An
                // analysis already running still finishes.
                IsRunningMode = false;
                StopUrlDownload();
                StopAnalyze();
            }
        }
        /// <summary>
        /// پراکسی مورد نظر
        /// </summary>
        public static IWebProxy Proxy { get; set; }
        /// <summary>
        /// شیوه بکارگیری پراکسی
        /// </summary>
        public static ProxyModes ProxyMode { get; set; }
        /// <summary>
        /// بیشینه زمان انتظار برای پاسخ پراکسی
        /// </summary>
        public static int RequestTimeout { get { return _RequestTimeout; } set { _RequestTimeout = value; } }
        private static int _RequestTimeout = -1;
        #endregion
    }
}
