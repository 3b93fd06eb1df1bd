// Stand-in for the Pushover message API, which can't be reached from here. It takes the form
// posted to /1/messages.json, checks the required fields, prints and keeps what it accepts and
// answers as the API does. It sends no notification.
namespace PushoverApi {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// Message API stand-in listening on one HttpListener prefix
    /// </summary>
    public class PushoverApiServer : IDisposable {

        /// <summary>
        /// Every form the stand-in accepted, in the order they arrived
        /// </summary>
        public List<NameValueCollection> Received { get; } = new List<NameValueCollection>();

        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Starts listening on the given prefix, such as http://127.0.0.1:8080/
        /// </summary>
        public PushoverApiServer(string prefix) {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(_serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args) {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            using (new PushoverApiServer(prefix)) {
                Console.WriteLine("Pushover API stand-in listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() {
            listener.Close();
        }

        private void _serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) {
                    return;
                }
                _answer(context);
            }
        }

        private void _answer(HttpListenerContext context) {
            int status = 404;
            string body = "{\"status\":0,\"errors\":[\"not found\"]}";
            if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/1/messages.json") {
                string posted = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(posted);
                string error = _check(form);
                if (error != null) {
                    status = 400;
                    body = "{\"status\":0,\"errors\":[\"" + error + "\"]}";
                } else {
                    status = 200;
                    body = "{\"status\":1,\"request\":\"" + Guid.NewGuid().ToString("N") + "\"}";
                    Console.WriteLine(posted);
                    lock (Received) {
                        Received.Add(form);
                    }
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Returns why the form is refused, or null when it is accepted
        /// </summary>
        private static string _check(NameValueCollection form) {
            foreach (string field in new[] { "token", "user", "message" }) {
                if (string.IsNullOrEmpty(form[field]))
                    return field + " cannot be blank";
            }
            if (form["priority"] == "2" && (string.IsNullOrEmpty(form["retry"]) || string.IsNullOrEmpty(form["expire"])))
                return "retry and expire are required for priority 2";
            return null;
        }
    }
}
