/*
 * Serves the HTTP tests from an in-process listener. The constructor picks a free loopback port,
 * starts listening and runs Serve on the thread pool, which handles requests until the listener is
 * closed. Answer copies each request's method, URL, headers and body into the public properties
 * before it closes the response. A test can therefore read them as soon as its call returns. Only
 * the latest request is kept, because each new one overwrites the previous values.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LorneMex.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers as an API would. It keeps the last request it got,
    /// and by path: /cookie sets a cookie, /image.png serves a 3x2 PNG, /file sends a body with a
    /// "filename" header taken from ?name=, /error answers {"Code":2,"Message":"x"}, /missing gives
    /// 404, /busy gives 503 the first time; any other path echoes the method and the body.
    /// </summary>
    public class TestHttpServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();

        /// <summary>
        /// Counts /busy hits so that only the first one gets a 503.
        /// </summary>
        private int mBusyCount;

        public TestHttpServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            mListener.Prefixes.Add(Url);
            mListener.Start();
            Task.Run(Serve);
        }

        public string Url { get; private set; }

        public string Method { get; private set; }

        public Uri RequestUrl { get; private set; }

        public NameValueCollection Headers { get; private set; }

        public byte[] Body { get; private set; }

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        /// <summary>
        /// Binding port 0 lets the OS choose an unused port, and stopping the listener releases it
        /// for the caller to bind.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Closing ends IsListening and makes the pending GetContextAsync throw, which ends
            // Serve.
            mListener.Close();
        }

        private async Task Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await mListener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Any failure to get a context ends the loop quietly, which is how Dispose
                    // stops the server.
                    return;
                }
                // Answer runs synchronously inside the loop, so requests are handled one at a time
                // in arrival order.
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            Method = request.HttpMethod;
            RequestUrl = request.Url;
            Headers = request.Headers;
            Body = body.ToArray();
            HttpListenerResponse response = context.Response;
            // The default reply echoes the method and the body, such as "POST a=1&b=2". An empty
            // body gives "GET ".
            byte[] answer = Encoding.UTF8.GetBytes(Method + " " + BodyText);
            switch (request.Url.AbsolutePath)
            {
                case "/cookie":
                    response.AddHeader("Set-Cookie", "session=abc; Path=/");
                    break;
                case "/image.png":
                    using (Bitmap image = new Bitmap(3, 2))
                    {
                        MemoryStream png = new MemoryStream();
                        image.Save(png, ImageFormat.Png);
                        answer = png.ToArray();
                    }
                    response.ContentType = "image/png";
                    break;
                case "/file":
                    // The name is taken from ?name= unchanged, so a test can send a path such as
                    // "../escaped.txt".
                    response.AddHeader("filename", request.QueryString["name"]);
                    answer = Encoding.UTF8.GetBytes("file body");
                    break;
                case "/error":
                    answer = Encoding.UTF8.GetBytes("{\"Code\":2,\"Message\":\"x\"}");
                    break;
                case "/busy":
                    // The post-increment tests the old count, so only the first /busy call sees 0
                    // and gets 503. Later calls answer 200.
                    if (mBusyCount++ == 0)
                    {
                        response.StatusCode = 503;
                    }
                    break;
                case "/missing":
                    response.StatusCode = 404;
                    answer = Encoding.UTF8.GetBytes("not here");
                    break;
            }
            // The body is written for every status, so the 404 and 503 replies carry text too.
            response.OutputStream.Write(answer, 0, answer.Length);
            response.Close();
        }
    }
}
