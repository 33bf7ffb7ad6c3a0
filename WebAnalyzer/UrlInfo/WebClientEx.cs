using System;
using System.Net;
using System.Reflection;

namespace WebAnalyzer.UrlInfo {
    public class WebClientEx: WebClient {
        public WebClientEx() {
            // This 30-second default is overwritten by CreateWebClient with the project timeout.
            this.Timeout = 30000;
            this.HeadOnly = false;
        }
        /// <summary>
        /// تنها فرمان HEAD ارسال می شود
        /// </summary>
        public bool HeadOnly { get; set; }

        /// <summary>
        /// بیشینه زمان انتظار برای دریافت پاسخ از سمت فرستنده
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// پاسخ کامل دریافت شده
        /// </summary>
        public WebResponse Response {
            get {
                Type type = typeof(WebClient);
                // The response lives in a private WebClient field read by reflection. Two field
                // names are tried. If neither exists, fieldInfo is null and GetValue throws.
                FieldInfo fieldInfo = type.GetField("m_WebResponse", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? type.GetField("_webResponse", BindingFlags.NonPublic | BindingFlags.Instance);
                return (WebResponse)fieldInfo.GetValue(this);
            }
        }
        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest wr = base.GetWebRequest(address);
            if (HeadOnly)
                wr.Method = "HEAD";
            else
                wr.Method = "GET";
            // The timeout is applied per request, because WebClient exposes none of its own.
            wr.Timeout = this.Timeout;
            return wr;
        }
    }
}
