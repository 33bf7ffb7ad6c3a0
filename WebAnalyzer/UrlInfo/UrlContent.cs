/*
 * Tracks the download of one absolute URL through WebClientEx, synchronously or asynchronously,
 * head-only or full content, and keeps the resulting status, timings, byte counts, response
 * metadata, messages and related URLs. Each Download call gets a fresh client from
 * CreateWebClient, which replaces any client held in _webClient, and stores the start time in
 * dlnBeginDate. The async path reports through the client's progress and completion events, and
 * the completion handler ignores clients that are no longer current. Both paths end in
 * SetPropertiesFromReponse, which copies response fields, disposes the client and raises
 * DownloadCompleted. WriteXml and ReadXml store and restore this state, excluding the downloaded
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace WebAnalyzer.UrlInfo
{
    public class UrlContent : IDisposable
    {
        readonly String _Url;
        public String URL
        {
            get { return _Url; }
        }

        public UrlDownloadStatuses DownloadStatus { get; private set; }
        public int DownloadPercentage { get; private set; }

        public bool IsDownloadCompleted
        {
            // True once DownloadPercentage is 100, which the success paths set explicitly;
            // DownloadStatus is not consulted.
            get { return DownloadPercentage == 100; }
        }

        public String FatalErrorMessage { get; private set; }
        public int TotalDownloadTime { get; private set; }
        public int TimeToRecieveFirstByte { get; private set; }

        public delegate void ProgressChanged(Object Sender, ProgressChangedEventArg e);
        public event ProgressChanged DownloadProgressChanged;
        public event EventHandler DownloadCompleted;

        public List<UrlMessage> Messages { get; private set; }
        public List<String> RelatedUrls { get; private set; }

        protected void RaiseDownloadProgressChanged()
        {
            if (DownloadProgressChanged != null)
                DownloadProgressChanged(this, new ProgressChangedEventArg(DownloadPercentage,TotalBytesToReceive,BytesReceived));
        }

        protected void RaiseDownloadCompleted()
        {
            if (DownloadCompleted != null)
                DownloadCompleted(this, new EventArgs());
        }

        public UrlContent(String URL)
        {
            // Relative strings such as "/index.html" are rejected, so every instance, including
            // those built by ReadXml, holds an absolute URL.
            if (!Uri.IsWellFormedUriString(URL, UriKind.Absolute))
                throw new ArgumentException("URL is not valid absolute URL string");

            _Url = URL;
            // NotAvailable is the state before any download and after ClearData.
            DownloadStatus = UrlDownloadStatuses.NotAvailable;
            Messages = new List<UrlMessage>();
            RelatedUrls = new List<string>();

        }

        //Extracted from WebClient GetWebResponse 
        #region WebResponse Properties

        public String CharacterSet { get; private set; }
        public String ContentType { get; private set; }
        public CookieCollection Cookies { get; private set; }
        public WebHeaderCollection Headers { get; private set; }
        public DateTime LastModified { get; private set; }
        public Version ProtocolVersion { get; private set; }
        public Uri ResponseUri { get; private set; }
        public String Server { get; private set; }
        public HttpStatusCode HttpStatusCode { get; private set; }
        public String HttpStatusDescription { get; private set; }

        #endregion

        public long TotalBytesToReceive { get; private set; }
        public long BytesReceived { get; private set; }

        public Byte[] Data { get; private set; }



        public void DownloadHead()
        {
            Download( false, true);
        }

        public void DownloadContent()
        {
            Download( false, false);   
        }
        
        public void DownloadHeadASync()
        {
            Download( true,true );
        }   

        public void DownloadContentASync()
        {
            Download( true, false );
        }

        /// <summary>
        /// Cancels any pending async transfer before disposing and nulls the field, so a completion
        /// arriving later from that client has a sender that differs from _webClient.
        /// </summary>
        void DisposeWebClient()
        {
            if (_webClient != null)
            {
                _webClient.CancelAsync();
                _webClient.Dispose();
                _webClient = null;
            }
        }

        WebClientEx _webClient;
        WebClientEx CreateWebClient(bool HeadOnly)
        {
            // Disposing the previous client cancels its transfer; its late completion is then
            // dropped by the sender check in WebClient_DownloadCompleted.
            if (_webClient != null)
                DisposeWebClient();

            _webClient = new WebClientEx();
            _webClient.Headers.Add("user-agent", ApplicationResource.BrowserName);
            _webClient.HeadOnly = HeadOnly;
            _webClient.Timeout = Project.RequestTimeout;

            // NoProxy sets a null proxy for direct connections, SystemProxy keeps the client's
            // default proxy, and SpecifiedProxy uses Project.Proxy.
            switch (Project.ProxyMode)
            {
                case ProxyModes.NoProxy:
                    _webClient.Proxy = null;
                    break;
                case ProxyModes.SystemProxy:
                        break;
                case ProxyModes.SpecifiedProxy:
                    _webClient.Proxy = Project.Proxy;
                    break;
            }

            return _webClient;
        }


        long dlnBeginDate;
        bool dlnFirstRec;

        void Download(bool Async, bool HeadOnly)
        {
            this.DownloadStatus = UrlDownloadStatuses.Downloading;

            WebClientEx webclient = CreateWebClient(HeadOnly);

            // Start time in ticks, the base for both TimeToRecieveFirstByte and TotalDownloadTime;
            // dlnFirstRec marks the next progress event as the first.
            this.dlnBeginDate = DateTime.Now.Ticks;
            this.dlnFirstRec = true;


            // The async branch returns as soon as the transfer starts; results arrive later
            // through the two handlers attached here.
            if (Async)
            {
                webclient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WebClient_DownloadCompleted);
                webclient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClient_DownloadProgressChanged);
                webclient.DownloadDataAsync(new Uri(this.URL));
            }
            else
            {
                try
                {
                    this.Data = webclient.DownloadData(new Uri(this.URL));
                    // With the whole body in hand, received and total bytes both equal its length;
                    // a 2048-byte body gives 2048 of 2048 at 100 percent.
                    this.BytesReceived = this.Data.Length;
                    this.TotalBytesToReceive = this.Data.Length;
                    this.DownloadPercentage = 100;

                    if (webclient.HeadOnly)
                        this.DownloadStatus = UrlDownloadStatuses.HeadRecieved;
                    else
                        this.DownloadStatus = UrlDownloadStatuses.ContentRecieved;

                }
                catch (Exception ex)
                {
                    // Any exception marks FatalError and is kept both as FatalErrorMessage and as
                    // a "[Downloader]" error message; SetPropertiesFromReponse still runs
                    // afterwards, so timing is recorded and the client disposed.
                    this.DownloadStatus = UrlDownloadStatuses.FatalError;
                    this.FatalErrorMessage = ex.Message;

                    this.Messages.Add(new UrlMessage(this.URL, "[Downloader]", ex.Message, MessageTypes.Error));
                }

                SetPropertiesFromReponse(webclient);
            }
        }

        /// <summary>
        /// Only this async handler sets TimeToRecieveFirstByte, on the first progress event, and
        /// takes TotalBytesToReceive from that event, which is -1 when the length is unknown.
        /// Percentage and received bytes are updated on every event before DownloadProgressChanged
        /// is raised.
        /// </summary>
        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if(dlnFirstRec)
            {
                this.TimeToRecieveFirstByte = GetDiffofBeginDate();
                this.TotalBytesToReceive = e.TotalBytesToReceive;
                dlnFirstRec = false;
            }

            this.DownloadPercentage = e.ProgressPercentage;
            this.BytesReceived = e.BytesReceived;
            this.RaiseDownloadProgressChanged();
        }

        void WebClient_DownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Completions after CancelASync, or from a client that has since been replaced or
            // disposed, are dropped without touching state or raising DownloadCompleted.
            if (DownloadStatus == UrlDownloadStatuses.Canceled || sender != _webClient)
                return;

            WebClientEx webclient = (WebClientEx)sender;

            if (e.Cancelled)
            {
                this.DownloadStatus = UrlDownloadStatuses.Canceled;
            }
            else if (e.Error != null)
            {
                this.DownloadStatus = UrlDownloadStatuses.FatalError;
                this.FatalErrorMessage = e.Error.Message;
                this.Messages.Add(new UrlMessage(this.URL, "[Downloader]", e.Error.Message, MessageTypes.Error));
                // When present, the inner exception's message is added as a separate error entry.
                if (e.Error.InnerException != null)
                    this.Messages.Add(new UrlMessage(this.URL, "[Downloader]", e.Error.InnerException.Message, MessageTypes.Error));
            }
            else
            {
                DownloadPercentage = 100;
                // A head-only success leaves Data and the byte counts as the progress events set
                // them; only a full download stores e.Result.
                if (webclient.HeadOnly)
                    DownloadStatus = UrlDownloadStatuses.HeadRecieved;
                else
                {
                    DownloadStatus = UrlDownloadStatuses.ContentRecieved;
                    Data = e.Result;
                    BytesReceived = Data.Length;
                    TotalBytesToReceive = Data.Length;
                }
            }

            SetPropertiesFromReponse( webclient );
        }

        int GetDiffofBeginDate()
        { 
            // A tick is 100 ns, so a difference of 25,000,000 ticks gives 2500 ms; Convert.ToInt32
            // rounds any fractional milliseconds.
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dlnBeginDate);
            return Convert.ToInt32(ts.TotalMilliseconds);
        }

        void SetPropertiesFromReponse(WebClientEx client)
        {
            // Total time is recorded even for canceled or failed downloads.
            this.TotalDownloadTime = GetDiffofBeginDate();
                      
            // Response fields are copied only for the two received statuses, so earlier values
            // stay in place after a failure; client.Response must be an HttpWebResponse for the
            // cast to succeed.
            if (DownloadStatus != UrlDownloadStatuses.Canceled && DownloadStatus != UrlDownloadStatuses.FatalError)
            {
                HttpWebResponse response = (HttpWebResponse)client.Response;
                this.Headers = response.Headers;
                this.CharacterSet = response.CharacterSet;
                this.ContentType = response.ContentType;
                this.Cookies = response.Cookies;
                this.LastModified = response.LastModified;
                this.ProtocolVersion = response.ProtocolVersion;
                this.ResponseUri = response.ResponseUri;
                this.Server = response.Server;
                this.HttpStatusCode = response.StatusCode;
                this.HttpStatusDescription = response.StatusDescription;
            }

            // The client is disposed before DownloadCompleted is raised, so handlers already see
            // _webClient as null.
            DisposeWebClient();
            RaiseDownloadCompleted();
        }

        public void ClearData()
        {
            // Resets progress, status, messages, related URLs and the buffer; response metadata,
            // timings and FatalErrorMessage keep their values.
            DisposeWebClient();
            DownloadPercentage = 0;
            TotalBytesToReceive = 0;
            BytesReceived = 0;
            DownloadStatus = UrlDownloadStatuses.NotAvailable;
            Messages.Clear();
            RelatedUrls.Clear();
            ClearBuffer();
        }

        public void CancelASync()
        {
            // The status is set before disposing, so the completion handler sees Canceled and
            // returns, and no DownloadCompleted is raised for the cancel.
            DownloadStatus = UrlDownloadStatuses.Canceled;
            DisposeWebClient();
        }

        public void ClearBuffer()
        {
            Data = null;
        }

        public void Dispose()
        {
            DisposeWebClient();
        }

        public void WriteXml( XmlTextWriter writer )
        {
            // Writes one urlcontent element with state attributes, a messages child with one
            // message element per entry, and a suburls child with one url element per related URL.
            writer.WriteStartElement("urlcontent");

            writer.WriteAttributeString("url", URL);
            writer.WriteAttributeString("downloadpercentage", this.DownloadPercentage.ToString());
            writer.WriteAttributeString("fatalerrormessage", this.FatalErrorMessage);
            writer.WriteAttributeString("downloadstatus", this.DownloadStatus.ToString());
            writer.WriteAttributeString("totaldownloadtime", this.TotalDownloadTime.ToString());
            writer.WriteAttributeString("timetorecievefirstbyte", this.TimeToRecieveFirstByte.ToString());

            // Response attributes are written only for the two received statuses, which is the
            // same condition ReadXml uses to read them.
            if (DownloadStatus == UrlDownloadStatuses.ContentRecieved || DownloadStatus == UrlDownloadStatuses.HeadRecieved)
            {
                writer.WriteAttributeString("charset", this.CharacterSet);
                writer.WriteAttributeString("contenttype", this.ContentType);
                // Stored as a tick count so that ReadXml can rebuild the exact DateTime with new
                // DateTime(ticks).
                writer.WriteAttributeString("lastmod", this.LastModified.Ticks.ToString());
                writer.WriteAttributeString("protocol", this.ProtocolVersion.ToString());
                writer.WriteAttributeString("responseuri", this.ResponseUri.ToString());
                writer.WriteAttributeString("server", this.Server);
                writer.WriteAttributeString("statuscode", this.HttpStatusCode.ToString());
                writer.WriteAttributeString("statusdescription", this.HttpStatusDescription);
                writer.WriteAttributeString("totalbytestoreceive", this.TotalBytesToReceive.ToString());
                writer.WriteAttributeString("bytesrecieved", this.BytesReceived.ToString());
            }

            writer.WriteStartElement("messages" );
            foreach(UrlMessage urlmsg in Messages)
            {
                writer.WriteStartElement("message");
                writer.WriteAttributeString("analyzername", urlmsg.AnalyzerName);
                writer.WriteAttributeString("linenumber", urlmsg.LineNumber.ToString());
                writer.WriteAttributeString("lineposition", urlmsg.LinePosition.ToString());
                writer.WriteAttributeString("messagetype", urlmsg.MessageType.ToString());
                writer.WriteValue(urlmsg.Description);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("suburls");
            foreach (String suburl in RelatedUrls)
            {
                writer.WriteElementString("url", suburl);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();

        }

        public static UrlContent ReadXml(XmlElement element)
        {
            // Every attribute read below must be present for .Value to succeed; the URL passes
            // through the constructor's absolute-URL check again.
            UrlContent urlcontent = new UrlContent(element.Attributes["url"].Value);
            urlcontent.DownloadPercentage = int.Parse(element.Attributes["downloadpercentage"].Value);
            urlcontent.FatalErrorMessage = element.Attributes["fatalerrormessage"].Value;
            // Enum.Parse accepts the names that ToString wrote, for example "ContentRecieved".
            urlcontent.DownloadStatus = (UrlDownloadStatuses)Enum.Parse(typeof(UrlDownloadStatuses), element.Attributes["downloadstatus"].Value);
            urlcontent.TotalDownloadTime = int.Parse(element.Attributes["totaldownloadtime"].Value);
            urlcontent.TimeToRecieveFirstByte = int.Parse(element.Attributes["timetorecievefirstbyte"].Value);
            
            if (urlcontent.DownloadStatus == UrlDownloadStatuses.ContentRecieved || urlcontent.DownloadStatus == UrlDownloadStatuses.HeadRecieved)
            {
                urlcontent.CharacterSet = element.Attributes["charset"].Value;
                urlcontent.ContentType = element.Attributes["contenttype"].Value;
                urlcontent.LastModified = new DateTime(long.Parse(element.Attributes["lastmod"].Value));
                urlcontent.ProtocolVersion = new Version(element.Attributes["protocol"].Value);
                urlcontent.ResponseUri = new Uri(element.Attributes["responseuri"].Value);
                urlcontent.Server = element.Attributes["server"].Value;
                // Status codes round-trip by name, such as "NotFound"; Enum.Parse also accepts the
                // plain number that ToString writes for a code without a name.
                urlcontent.HttpStatusCode = (HttpStatusCode)Enum.Parse(typeof(HttpStatusCode), element.Attributes["statuscode"].Value);
                urlcontent.HttpStatusDescription = element.Attributes["statusdescription"].Value;
                urlcontent.TotalBytesToReceive = long.Parse(element.Attributes["totalbytestoreceive"].Value);
                urlcontent.BytesReceived = long.Parse(element.Attributes["bytesrecieved"].Value);
            }


            // Children other than messages and suburls are skipped; each message gets its analyzer
            // name, text, type, line number and position restored into a new UrlMessage.
            foreach (XmlElement itemElement in element.ChildNodes)
            {
                if (itemElement.Name == "messages")
                {
                    foreach (XmlElement messageElement in itemElement.ChildNodes)
                    {
                        urlcontent.Messages.Add( new UrlMessage(
                            urlcontent.URL,
                            messageElement.Attributes["analyzername"].Value,
                            messageElement.InnerText,
                            (MessageTypes)Enum.Parse(typeof(MessageTypes), messageElement.Attributes["messagetype"].Value),
                            int.Parse(messageElement.Attributes["linenumber"].Value),
                            int.Parse(messageElement.Attributes["lineposition"].Value)
                        ));
                    }
                }
                else if (itemElement.Name == "suburls")
                {
                    foreach (XmlElement urlElement in itemElement.ChildNodes)
                    {
                        urlcontent.RelatedUrls.Add( urlElement.InnerText);
                    }
                }
            }

            return urlcontent;
        }

    }


    /// <summary>
    /// Progress snapshot sent with DownloadProgressChanged, copied from the UrlContent at the
    /// moment the event is raised.
    /// </summary>
    public class ProgressChangedEventArg : EventArgs
    {
        public int DownloadPercent { get; private set; }
        public long TotalBytesToRecieve { get; private set; }
        public long BytesRecieved { get; private set; }

        public ProgressChangedEventArg(
            int DownloadPercentage, 
            long TotalBytesToRecieve, 
            long BytesRecieved
        )
        {
            this.BytesRecieved = BytesRecieved;
            this.DownloadPercent = DownloadPercentage;
            this.TotalBytesToRecieve = TotalBytesToRecieve;
        }

        /// <summary>
        /// Yields "512/2048(%25)" for 512 of 2048 bytes at 25 percent, or just "512" when the total
        /// is -1, meaning unknown.
        /// </summary>
        public override string ToString()
        {
            String Description = this.BytesRecieved.ToString();
            if (this.TotalBytesToRecieve != -1)
                Description += "/" + TotalBytesToRecieve.ToString() + "(%" + this.DownloadPercent.ToString() + ")";

            return Description;
        }
    }
}
