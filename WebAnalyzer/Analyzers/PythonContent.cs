using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using WebAnalyzer.UrlInfo;
using WebAnalyzer.Parser;
using System.Xml;
namespace WebAnalyzer.Analyzers {
    /// <summary>
    /// نمایانگر یک Url که قرار است تحلیل بر روی آن اجرا شود را مشخص می کند
    /// </summary>
    public class PythonContent {

        /// <summary>
        /// This is what analyzer scripts see of one downloaded URL; they read the content and
        /// report back through AddMessage and AddUrl.
        /// </summary>
        private List<UrlMessage> Messages;
        private List<string> RelatedUrl;

        /// <summary>
        /// طول کل محتویات دریافتی بر حسب بایت
        /// </summary>
        public long Length { get; private set; }
        /// <summary>
        /// نشانی محتویات دریافت شده
        /// </summary>
        public string Url { get; private set; }
        /// <summary>
        /// وضعیت دریافت Url
        /// </summary>
        public int StatusCode { get; private set; }
        /// <summary>
        /// نشانی واقعی محتویات در صورت فُرمان گرفتن از فرستنده
        /// </summary>
        public string ResponseUrl { get; private set; }
        /// <summary>
        /// رمزگذاری محتویات دریافت شده
        /// </summary>
        public string Charset { get; private set; }
        /// <summary>
        /// محتویات دریافت شده
        /// </summary>
        public byte[] Data { get; private set; }
        /// <summary>
        /// نام تحلیلگر پایتون
        /// </summary>
        public string AnalyzerName { get; set; }

        /// <summary>
        /// دریافت یک آرایه که حاوی پیام ها و خطا های تحلیل محتویات می باشد
        /// </summary>
        public UrlMessage[] GetMessages() {
            return Messages.ToArray();
        }
        /// <summary>
        /// دریافت آرایه ای از نشانی هایی که در کُد های HTML، XML، JavaScript و CSS قید شده اند
        /// </summary>
        /// <returns></returns>
        public string[] GetRelatedUrl() {
            return RelatedUrl.ToArray();
        }
        /// <summary>
        /// دسترسی به محتویات به صورت یک دنباله بر پایه حافظه
        /// </summary>
        public MemoryStream AsStream {
            get {
                // One stream is shared by all readers, so its position carries over between them.
                // Call SeekZero to read from the start.
                if (_Stream == null) _Stream = new MemoryStream(Data);
                return _Stream;
            }
        }
        private MemoryStream _Stream;
        /// <summary>
        /// بازگشت دنباله محتویات به مکان شروع آن
        /// </summary>
        public void SeekZero() {
            AsStream.Seek(0, SeekOrigin.Begin);
        }
        private string _AsString = "";
        private Encoding TextEncoding = Encoding.UTF8;
        /// <summary>
        /// دسترسی به محتویات در یک رشته
        /// </summary>
        public string AsString {
            get {
                // Decoded once and cached. Empty data gives "", which is decoded again on every
                // access.
                if (_AsString == "") _AsString = TextEncoding.GetString(Data);
                return _AsString;
            }
        }

        private HtmlDocument HtmlDoc;
        private bool HtmlDocInit = false;
        /// <summary>
        /// دسترسی به محتویات به عنوان یک سند HTML
        /// </summary>
        public HtmlDocument AsHtml {
            get {
                // Parsed once. It stays null when no top-level node is named html, as with a
                // fragment, and HtmlDocInit stops a second attempt.
                if (HtmlDoc == null && !HtmlDocInit) {
                    HtmlDoc = new HtmlDocument(AsString);
                    var IsValid = false;
                    foreach (var item in HtmlDoc.Document.DocumentNode.ChildNodes) {
                        if (item.Name.ToLower() == "html") {
                            IsValid = true;
                            break;
                        }
                    }
                    if (!IsValid) HtmlDoc = null;
                    HtmlDocInit = true;
                }
                return HtmlDoc;
            }
        }

        private XmlDocument XmlDoc;
        private bool XmlDocInit = false;
        /// <summary>
        /// دسترسی به محتویات به عنوان یک سند XML
        /// </summary>
        public XmlDocument AsXml {
            get {
                // Parsed once per instance, so a parse failure is reported only to the analyzer
                // that reads AsXml first. Later reads get null with no message.
                if (XmlDoc == null && !XmlDocInit) {
                    try {
                        var settings = new XmlReaderSettings();
                        settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;
                        settings.ValidationType = ValidationType.None;
                        // Rewind, because a script may already have read from the shared stream.
                        SeekZero();

                        var reader = XmlReader.Create(AsStream, settings);
                        XmlDoc = new XmlDocument();
                        XmlDoc.Load(reader);
                    } catch (XmlException ex) {
                        AddMessage("XML Parser: " + ex.Message, "e", ex.LineNumber, ex.LinePosition);
                        XmlDoc = null;
                    } catch (Exception ex) {
                        AddMessage("XML Parser: " + ex.Message, "e");
                        XmlDoc = null;
                    }
                    XmlDocInit = true;
                }
                return XmlDoc;
            }
        }

        public PythonContent(UrlContent content) {
            this.Length = content.BytesReceived;
            this.Url = content.URL;
            this.StatusCode = (int)content.HttpStatusCode;
            this.ResponseUrl = content.ResponseUri.ToString();
            this.Charset = content.CharacterSet;
            // The declared charset replaces UTF-8 only when the content type names one, and an
            // unknown name keeps UTF-8.
            if (content.ContentType != null && content.ContentType.ToLower().Contains("charset="))
                try { TextEncoding = Encoding.GetEncoding(Charset); } catch (ArgumentException) { }
            this.Data = content.Data;
            Messages = new List<UrlMessage>();
            RelatedUrl = new List<string>();
        }

        /// <summary>
        /// افزودن پیام یا خطا به فهرست پیام های تولید شده
        /// </summary>
        /// <param name="message">پیام یا خطا</param>
        /// <param name="ErrorType">نوع خطا</param>
        /// <param name="LineNumber">شماره خطی که خطا به آن مربوط است</param>
        /// <param name="LinePosition">شماره ستونی که خطا به آن مربوط است</param>
        public void AddMessage(string message, string ErrorType, int LineNumber, int LinePosition) {
            MessageTypes MessageType;
            // Matched case-insensitively: "error"/"e" and "warning"/"w". Any other text becomes a
            // normal message.
            switch (ErrorType.ToLower()) {
                case "error":
                case "e":
                    MessageType = MessageTypes.Error;
                    break;
                case "warning":
                case "w":
                    MessageType = MessageTypes.Warning;
                    break;
                default:
                    MessageType = MessageTypes.Normal;
                    break;
            }

            if (LineNumber == 0 && LinePosition == 0)
                Messages.Add(new UrlMessage(Url, AnalyzerName, message, MessageType));
            else
                Messages.Add(new UrlMessage(Url, AnalyzerName, message, MessageType, LineNumber, LinePosition));

        }

        /// <summary>
        /// افزودن پیام یا خطا به فهرست پیام های تولید شده
        /// </summary>
        /// <param name="message">پیام یا خطا</param>
        /// <param name="ErrorType">نوع خطا</param>
        public void AddMessage(string message, string ErrorType) {
            AddMessage(message, ErrorType, 0, 0);
        }
        /// <summary>
        /// افزودن یک نشانی مرتبط به فهرست نشانی های مرتبط
        /// </summary>
        /// <param name="Url"></param>
        public void AddUrl(string Url) {
            RelatedUrl.Add(Url);
        }


        /// <summary>
        /// Clears the output only. The cached stream, string and parsed documents stay for the next
        /// analyzer.
        /// </summary>
        internal void Clear() {
            Messages.Clear();
            RelatedUrl.Clear();
        }
    }
}
