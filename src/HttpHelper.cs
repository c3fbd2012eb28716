/*
 * Sends HTTP requests with HttpWebRequest in several independent styles that differ in how they
 * report failure. HttpPost returns the exception message in place of the body, Post retries and
 * then returns an empty string, Get returns error-status bodies and otherwise the exception
 * message, HttpPOST lets exceptions propagate, and HttpApi returns a JSON MessageEntity with Code
 * -1. Post and Get share the instance's cookie container, so cookies from one reply go out with
 * later calls on the same instance. Image downloads retry once and decode the body as a bitmap.
 */
using System;
using System.Web;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Drawing;

namespace LorneMex
{
    public class HttpHelper
    {
        /// <summary>
        /// Shared by Post and Get across calls; DownloadImage uses a fresh container for each
        /// attempt instead.
        /// </summary>
        private CookieContainer cookie = new CookieContainer();
        /// <summary>
        /// post 服务器URL地址,仅限json
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="postDataStr"></param>
        /// <returns></returns>
        public string HttpPost(string Url, string postDataStr)
        {

            // Changes a process-wide setting that applies to connection pools created afterwards,
            // not just to this request.
            System.Net.ServicePointManager.DefaultConnectionLimit = 20;
            HttpWebRequest httpwr = null;
            try
            {
                Encoding encoding = Encoding.UTF8;
                httpwr = (HttpWebRequest)WebRequest.Create(Url);
                httpwr.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/45.0.2454.101 Safari/537.36";
                httpwr.Method = "POST";
                httpwr.Accept = "text/html, application/json";
                httpwr.ContentType = "application/json";
                httpwr.KeepAlive = false;
                // Timeout is in milliseconds, so 600000 is ten minutes.
                httpwr.Timeout = 600000;

                byte[] postData = encoding.GetBytes(postDataStr);

                httpwr.ContentLength = postData.Length;
                Stream stream = httpwr.GetRequestStream();
                stream.Write(postData, 0, postData.Length);
                stream.Close();

                HttpWebResponse http = (HttpWebResponse)httpwr.GetResponse();
                string result = "";
                using (StreamReader sr = new StreamReader(http.GetResponseStream(), Encoding.UTF8))
                {
                    result = sr.ReadToEnd();
                }
                http.Close();
                httpwr.Abort();
                return result;
            }
            catch (Exception allException)
            {
                // The message comes back as the result text, the same way a response body would.
                return allException.Message;
            }
            finally
            {
                if (httpwr != null)
                {
                    httpwr.Abort();
                }
            }
        }
        public string Post(string url, string content, string referer, Encoding encode, bool keepalive)
        {
            int iTry = 3;
            // The post-decrement gives three attempts (3, 2, 1). Any exception, including an error
            // status thrown by GetResponse, moves on to the next attempt, and after the third
            // failure an empty string is returned.
            while (iTry-- > 0)
            {
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/68.0.3440.106 Safari/537.36";
                    req.CookieContainer = cookie;
                    req.Referer = referer;
                    // The body is encoded with encode, and the reply is decoded with the same
                    // encoding.
                    var postData = encode.GetBytes(content);

                    req.Method = "POST";
                    req.ContentType = "application/json;charset=utf-8";
                    req.ContentLength = postData.Length;
                    if (keepalive)
                        req.KeepAlive = true;
                    Stream stream = req.GetRequestStream();
                    stream.Write(postData, 0, postData.Length);
                    stream.Close();
                    using (var res = (HttpWebResponse)req.GetResponse())
                        return new StreamReader(res.GetResponseStream(), encode).ReadToEnd();
                }
                catch (Exception)
                {
                }
            }
            return string.Empty;
        }
        public string Get(string url, string referer, Encoding encode)
        {
            HttpWebRequest httpwr = (HttpWebRequest)WebRequest.Create(new Uri(url));
            HttpWebResponse httpwp = null;
            string result = string.Empty;
            try
            {


                httpwr.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/76.0.3809.132 Safari/537.36";
                httpwr.CookieContainer = cookie;
                httpwr.KeepAlive = false;
                httpwr.Referer = referer;
                httpwr.Method = "GET";

                try
                {
                    httpwp = (HttpWebResponse)httpwr.GetResponse();
                }
                catch (WebException e)
                {
                    // An error status raises WebException but carries the response, so its body is
                    // still read. With no response at all, such as a failed connection, e.Response
                    // is null, the next line throws, and the outer catch returns the exception
                    // message.
                    httpwp = (HttpWebResponse)e.Response;
                }
                StreamReader sr = new StreamReader(httpwp.GetResponseStream(), encode);
                // Writes each received cookie's name and value to the console with no separator
                // between them.
                foreach (Cookie cook in httpwp.Cookies)
                {
                    Console.Write(cook.Name + cook.Value);
                }
                result = sr.ReadToEnd();
            }
            catch (Exception E)
            {
                result = E.Message;
            }
            finally
            {
                if (httpwp != null)
                {
                    httpwp.Close();
                }
                if (httpwr != null)
                {
                    httpwr.Abort();
                }
            }
            return result;
        }


        public string HttpPOST(string Url, string postDataStr)
        {
            HttpWebRequest httpwr = (HttpWebRequest)WebRequest.Create(Url);
            httpwr.Method = "POST";
            httpwr.ContentType = "application/x-www-form-urlencoded";
            // A redirect reply is returned as it is rather than being followed.
            httpwr.AllowAutoRedirect = false;
            httpwr.KeepAlive = true;

            byte[] postData = Encoding.UTF8.GetBytes(postDataStr);

            httpwr.ContentLength = postData.Length;
            Stream stream = httpwr.GetRequestStream();
            stream.Write(postData, 0, postData.Length);
            stream.Close();

            // There is no catch in this method, so network and error-status exceptions reach the
            // caller.
            HttpWebResponse http = (HttpWebResponse)httpwr.GetResponse();
            using (StreamReader sr = new StreamReader(http.GetResponseStream(), Encoding.GetEncoding("utf-8")))
            {
                string result = sr.ReadToEnd();
                return result;
            }
        }
        public static string HttpApi(string url, string jsonstr, string type)
        {
            Encoding encoding = Encoding.UTF8;
            HttpWebRequest httpwr = (HttpWebRequest)WebRequest.Create(url);
            httpwr.Accept = "text/html,application/xhtml+xml,*/*";
            httpwr.ContentType = "application/json";
            // type is the HTTP verb in any case, so "put" becomes "PUT".
            httpwr.Method = type.ToUpper();
            byte[] buffer = encoding.GetBytes(jsonstr);
            // A body is written only when jsonstr is non-empty; failures while writing it happen
            // outside the try and propagate.
            if (buffer.Length != 0)
            {
                httpwr.ContentLength = buffer.Length;
                using (Stream stream = httpwr.GetRequestStream())
                    stream.Write(buffer, 0, buffer.Length);
            }
            try
            {
                using (StreamReader streamReader = new StreamReader(httpwr.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Any failure while getting or reading the response becomes a JSON object with
                // Code -1 and the exception message, serialized by JsonUtil.
                return JsonUtil.ObjectToJson(new MessageEntity
                {
                    Code = -1,
                    Message = ex.Message
                });
            }
        }
        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="url">url</param>
        /// <returns></returns>
        public Image DownloadImage(string url)
        {
            // Two attempts are made; the error is traced only when the last one fails, and null is
            // returned after both have failed.
            int iTry = 2;
            while (iTry > 0)
            {
                iTry--;
                try
                {
                    HttpWebRequest httpwr = (HttpWebRequest)WebRequest.Create(new Uri(url));
                    httpwr.UserAgent = reqUserAgent;
                    httpwr.CookieContainer = new CookieContainer();
                    httpwr.Method = "GET";

                    HttpWebResponse httpwp;
                    try
                    {
                        httpwp = (HttpWebResponse)httpwr.GetResponse();
                    }
                    catch (WebException E)
                    {
                        // Error-status bodies are decoded too; a missing response makes
                        // GetResponseStream throw, which counts as a failed attempt.
                        httpwp = (HttpWebResponse)E.Response;
                    }
                    using (httpwp)
                    {
                        Image image = Bitmap.FromStream(httpwp.GetResponseStream());
                        return image;
                    }
                }
                catch (Exception error)
                {
                    if (iTry == 0)
                    {
                        Trace.WriteLine(url + ":" + error.Message);
                    }
                }
            }
            return null;
        }
        public bool DownloadImage(string url, string localfile)
        {
            try
            {
                using Image image = DownloadImage(url);
                // A null image means both download attempts failed; an existing file is deleted
                // before saving.
                if (image != null)
                {
                    if (System.IO.File.Exists(localfile))
                        System.IO.File.Delete(localfile);
                    image.Save(localfile);
                    return true;
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine(url + ":" + error.Message);
            }
            return false;

        }
        /// <summary>
        /// Used only by DownloadImage.
        /// </summary>
        private string reqUserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/45.0.2454.101 Safari/537.36";
    }
}
