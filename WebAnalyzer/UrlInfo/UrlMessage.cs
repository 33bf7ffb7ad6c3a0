namespace WebAnalyzer.UrlInfo {
    /// <summary>
    /// نمایانگر پیام ها و خطا های تولید شده حین تحلیل فایل های دریافت شده
    /// </summary>
    public class UrlMessage {
        /// <summary>
        /// نام تحلیل گر
        /// </summary>
        public string AnalyzerName { get; private set; }
        /// <summary>
        /// توصیف پیام
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// نوع پیام
        /// </summary>
        public MessageTypes MessageType { get; private set; }
        /// <summary>
        /// شماره خطی که خطا به آن مربوط مي شود
        /// </summary>
        public int LineNumber { get; private set; }
        /// <summary>
        /// شماره ستونی که خطا به آن مربوط مي شود
        /// </summary>
        public int LinePosition { get; private set; }

        /// <summary>
        /// نشانی که پیام به آن مربوط می شود
        /// </summary>
        public string URL { get; private set; }

        /// <summary>
        /// With this overload LineNumber and LinePosition stay 0, which marks a message with no
        /// source position.
        /// </summary>
        public UrlMessage(string URL, string AnalyzerName, string Description, MessageTypes MessageType) {
            this.AnalyzerName = AnalyzerName;
            this.Description = Description;
            this.MessageType = MessageType;
            this.URL = URL;
        }

        /// <summary>
        /// Common fields are set through the four-argument constructor, then the position is added.
        /// </summary>
        public UrlMessage(string URL, string AnalyzerName, string Description, MessageTypes MessageType, int LineNumber, int LinePosition)
            : this(URL, AnalyzerName, Description, MessageType) {
            this.LineNumber = LineNumber;
            this.LinePosition = LinePosition;
        }

        /// <summary>
        /// ایجاد یک پیام پدیدار به عنوان توصیف پیام
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Only the description is returned, so lists that show messages display just the text.
            return this.Description;
        }
    }
}
