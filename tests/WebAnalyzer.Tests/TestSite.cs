/*
 * Runs an HttpListener on a free loopback port, accepts requests on a background thread and
 * answers each one on the thread pool. Tests register pages with Add, send requests to Root, then
 * check Requests or Count, which share a lock with the answering threads. Dispose closes the
 * listener, which also ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebAnalyzer.Tests
{
    /// <summary>
    /// A small web site served on 127.0.0.1 for the tests; it logs every request it gets.
    /// </summary>
    public class TestSite : IDisposable
    {
        private HttpListener Listener = new HttpListener();
        private Dictionary<string, KeyValuePair<string, string>> Pages = new Dictionary<string, KeyValuePair<string, string>>();
        public List<string> Requests = new List<string>();
        public string Root { get; private set; }

        public TestSite()
        {
            // Binding port 0 makes the OS pick a free port, which the probe then releases so
            // HttpListener can claim it.
            TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            Root = "http://127.0.0.1:" + Port + "/";
            Listener.Prefixes.Add(Root);
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Serves Body at Path in the charset its content type names, else UTF-8; a path under /slow/ answers after two seconds.</summary>
        public void Add(string Path, string ContentType, string Body)
        {
            Pages[Path] = new KeyValuePair<string, string>(ContentType, Body);
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext Context;
                // GetContext throws once Dispose closes the listener, which ends this thread.
                try { Context = Listener.GetContext(); }
                catch (Exception) { return; }
                // Answering on pool threads keeps a /slow/ page from holding up the accept loop.
                ThreadPool.QueueUserWorkItem(_ => Answer(Context));
            }
        }

        private void Answer(HttpListenerContext Context)
        {
            string Path = Context.Request.Url.AbsolutePath;
            // Several pool threads can log at once, so the list is locked; Count takes the same
            // lock.
            lock (Requests) Requests.Add(Context.Request.HttpMethod + " " + Path);
            if (Path.StartsWith("/slow/")) Thread.Sleep(2000);
            KeyValuePair<string, string> Page;
            try
            {
                if (!Pages.TryGetValue(Path, out Page))
                    Context.Response.StatusCode = 404;
                else
                {
                    int Charset = Page.Key.IndexOf("charset=");
                    // The charset is everything after "charset=", which is 8 characters long;
                    // "text/html; charset=iso-8859-1" gives "iso-8859-1".
                    byte[] Data = (Charset < 0 ? Encoding.UTF8 : Encoding.GetEncoding(Page.Key.Substring(Charset + 8))).GetBytes(Page.Value);
                    Context.Response.ContentType = Page.Key;
                    Context.Response.ContentLength64 = Data.Length;
                    // A HEAD request still gets the content type and length, but no body.
                    if (Context.Request.HttpMethod != "HEAD")
                        Context.Response.OutputStream.Write(Data, 0, Data.Length);
                }
                Context.Response.Close();
            }
            catch (Exception) { }
        }

        public int Count(string Request)
        {
            lock (Requests) return Requests.FindAll(x => x == Request).Count;
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
