/*
 * Stub: a small working replacement of the QA web API and FAQ web app, which can't be had here.
 * mono QAWebApiStub.exe [port] [log file] listens on http://localhost:<port>/ (default 5080,
 * where examples' Evnevo.QAAccess.config points). POST /API/QAMsgLog/ takes the query parameters
 * that Evnevo.QAAccess's MsgLog sends, prints each message log, appends it to the log file
 * (default QAMsgLog.received.log) and answers 200; without S_SRAL_No or MsgID it answers 400.
 * GET /FAQ answers a FAQ page for the Symbol and MsgID it is given. Anything else answers 404.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace QAWebApiStub
{
    public static class Program
    {
        private static readonly string[] LogKeys = { "S_SRAL_No", "Symbol", "MsgID", "Link", "Adr", "MsgQuery" };

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Start(port, args.Length > 1 ? args[1] : "QAMsgLog.received.log");
            Console.WriteLine("QA web API stub listening on http://localhost:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts listening and serves requests on a background thread until Stop.</summary>
        public static HttpListener Start(int port, string logFile)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try { Handle(context, logFile); } catch (Exception ex) { Console.WriteLine(ex.Message); }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Handle(HttpListenerContext context, string logFile)
        {
            HttpListenerRequest req = context.Request;
            string path = req.Url.AbsolutePath.TrimEnd('/');
            if (req.HttpMethod == "POST" && path == "/API/QAMsgLog")
            {
                new StreamReader(req.InputStream).ReadToEnd();
                if (string.IsNullOrEmpty(req.QueryString["S_SRAL_No"]) || string.IsNullOrEmpty(req.QueryString["MsgID"]))
                {
                    Answer(context, 400, "text/plain", "S_SRAL_No and MsgID are required");
                    return;
                }
                var line = new StringBuilder(DateTime.Now.ToString("s"));
                foreach (string key in LogKeys)
                {
                    line.Append('\t').Append(key).Append('=').Append(req.QueryString[key]);
                }
                lock (LogKeys)
                {
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
                Console.WriteLine("QAMsgLog received: " + line);
                Answer(context, 200, "application/json", "{}");
            }
            else if (req.HttpMethod == "GET" && path == "/FAQ")
            {
                Answer(context, 200, "text/html", string.Format("<html><body><h1>FAQ {0} / {1}</h1><p>Answers for message {1} of {0}.</p></body></html>",
                    WebUtility.HtmlEncode(req.QueryString["Symbol"]), WebUtility.HtmlEncode(req.QueryString["MsgID"])));
            }
            else
            {
                Answer(context, 404, "text/plain", "not found");
            }
        }

        private static void Answer(HttpListenerContext context, int status, string type, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
