/*
 * Calls a token-protected HTTP API and reports failures through a callback instead of exceptions.
 * Token state is static and shared by every instance: SetToken stores the token and marks it for
 * decoding, and the next request built with checkToken decodes its payload once to learn whether
 * requests must be signed and to recover the signing salt. CreateRequest then adds a token header
 * and, when signing, timestamp, nonce and signature headers computed from the parameters.
 * DoRequest writes the body, reads the reply, treats a non-empty check message as an error, passes
 * errors to HandlerException and returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Principal;

namespace LorneMex
{
    public class MessageEntity
    {
        /// <summary>
        /// Code and Message are the keys commonCheckException looks for; HttpHelper.HttpApi also
        /// serializes this type for its failure result.
        /// </summary>
        public int Code { get; set; }
        public string Message { get; set; }
    }
    /// <summary>
    /// Payload handed to HandlerException, holding the request URL and the error message.
    /// </summary>
    public class RequestException
    {
        public string url { get; set; }
        public string errorMsg { get; set; }
    }
    /// <summary>
    /// HTTP帮助类汇总
    /// </summary>
    public class HttpHelperForApi
    {
        /// <summary>
        /// True from SetToken until GetHeaderInfo has decoded that token's payload.
        /// </summary>
        private static bool mInit = false;
        private static string mToken = "";
        /// <summary>
        /// Set from the token payload; when true, every checked request carries timestamp, nonce
        /// and signature headers.
        /// </summary>
        private static bool mNeedSign = false;
        /// <summary>
        /// Secret mixed into the signature, decrypted from the payload's TokenKey.
        /// </summary>
        private static string mSalt = string.Empty;

        /// <summary>
        /// Static, so a single handler receives failures from all instances; nothing is called
        /// while it is null.
        /// </summary>
        public static Action<RequestException> HandlerException { get; set; }
        /// <summary>
        /// 响应json检测
        /// </summary>
        public Func<string, string> CheckException { get; set; }
        /// <summary>
        /// post请求，服务端参数为json格式
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramList"></param>
        /// <param name="checkToken"></param>
        /// <returns></returns>
        public string Post_Json(string url, Dictionary<string, object> paramList, bool checkToken)
        {
            // paramList feeds both the signature headers and the JSON body.
            HttpWebRequest request = CreateRequest(url, paramList, "POST", "application/json", checkToken);
            return DoRequest(request, JsonUtil.DictionaryToJsonString(paramList), Encoding.UTF8);
        }
        /// <summary>
        /// post请求，服务端参数为form格式
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramList"></param>
        /// <param name="checkToken"></param>
        /// <returns></returns>
        public string Post_Form(string url, Dictionary<string, object> paramList, bool checkToken)
        {
            HttpWebRequest request = CreateRequest(url, paramList, "POST", "application/x-www-form-urlencoded", checkToken);
            string formdata = "";
            // Builds key=value pairs joined by &: keys are sent as given, values are URL-encoded
            // and null values become empty, so {a:1, b:"x y"} gives "a=1&b=x+y".
            foreach (var item in paramList)
            {
                if (!string.IsNullOrEmpty(formdata))
                    formdata += "&";
                formdata += item.Key + "=" + (item.Value == null ? "" : WebUtility.UrlEncode(item.Value.ToString()));
            }
            return DoRequest(request, formdata, Encoding.UTF8);
        }
        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string Get(string url, bool checkToken = false)
        {
            // With no parameters, any signature covers an empty parameter set.
            return Get(url, null, checkToken);
        }
        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public string Get(string url, Dictionary<string, object> paramList, bool checkToken = false)
        {
            if (paramList != null && paramList.Count > 0)
            {
                // Starts the query with ? or continues an existing one with &. Each pair adds a
                // trailing & that TrimEnd then removes, so "/p?x=1" with {a:2} becomes
                // "/p?x=1&a=2".
                url += url.IndexOf('?') < 0 ? "?" : "&";
                foreach (var item in paramList)
                {
                    url += item.Key + "=" + (item.Value == null ? "" : WebUtility.UrlEncode(item.Value.ToString())) + "&";
                }
                url = url.TrimEnd(new char[] { '&' });
            }
            // The same parameters go on to signing, so the query and the signature agree.
            HttpWebRequest request = CreateRequest(url, paramList, "GET", "", checkToken);
            return DoRequest(request, "", Encoding.UTF8);
        }
        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public Image DownloadImage(string url)
        {
            // No token headers are sent; any failure, including an error status, returns null.
            HttpWebRequest request = CreateRequest(url, null, "GET", "", false);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch
            {
                return null;
            }
            using (response)
            {
                Image image = Bitmap.FromStream(response.GetResponseStream());
                return image;
            }
        }
        /// <summary>
        /// 下载到本地
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localfile"></param>
        /// <returns></returns>
        public bool DownloadImage(string url, string localfile)
        {
            using Image image = DownloadImage(url);
            // A null image means the download failed; an existing file is replaced.
            if (image != null)
            {
                if (System.IO.File.Exists(localfile))
                    System.IO.File.Delete(localfile);
                image.Save(localfile);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 向指定url上传文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="files"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public string UploadFiles(string url, string[] files, Dictionary<string, object> paramList, bool checkToken)
        {
            string result = "";
            // With no files, nothing is sent and an empty string is returned.
            if (files.Length == 0)
                return result;
            if (paramList == null)
                paramList = new Dictionary<string, object>();
            // The boundary is built from the current tick count in hex, which makes it unlikely to
            // appear in the uploaded data.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] beginBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            // paramList is both signed and sent as form fields.
            HttpWebRequest hwRequest = CreateRequest(url, paramList, "POST", "multipart/form-data; boundary=" + boundary, checkToken);
            hwRequest.ReadWriteTimeout = 600000;//10分钟
            hwRequest.KeepAlive = true;
            Stream requestStream = hwRequest.GetRequestStream();
            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            //把其他参数按表单方式POST发送
            foreach (var key in paramList.Keys)
            {
                // Each field part is CRLF, --boundary and CRLF, then a Content-Disposition header,
                // a blank line and the value formatted by string.Format, so a null value is sent
                // empty.
                requestStream.Write(beginBoundary, 0, beginBoundary.Length);
                string formitem = string.Format(formdataTemplate, key, paramList[key]);
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                requestStream.Write(formitembytes, 0, formitembytes.Length);
            }
            // This boundary opens the first file part; later files are separated inside the loop,
            // and the closing --boundary-- line ends the body. With field a=1 and one file, the
            // body is CRLF--B CRLF, a's header and 1, CRLF--B CRLF, the file header and bytes,
            // then CRLF--B-- CRLF.
            requestStream.Write(beginBoundary, 0, beginBoundary.Length);

            byte[] endBoundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            for (int i = 0, len = files.Length; i < len; i++)
            {
                // Every file is sent under the field name file, carrying only its file name and
                // not its path.
                string header = string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", Path.GetFileName(files[i]));
                byte[] bytes = Encoding.UTF8.GetBytes(header);
                requestStream.Write(bytes, 0, bytes.Length);
                using FileStream fs = new FileStream(files[i], FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[4096];
                int bytesRead = 0;

                while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                {
                    requestStream.Write(buffer, 0, bytesRead);
                }
                fs.Close();
                if (i < len - 1)
                    requestStream.Write(beginBoundary, 0, beginBoundary.Length);
            }
            requestStream.Write(endBoundarybytes, 0, endBoundarybytes.Length);
            requestStream.Close();
            // Errors while writing the parts, such as a missing file, occur before this try and
            // propagate. Only response errors go to HandlerException and yield null, and
            // CheckException is not applied to upload replies.
            WebResponse webResponse = null;
            try
            {
                webResponse = hwRequest.GetResponse();
                result = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();

            }
            catch (Exception exc)
            {

                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
                HandlerException?.Invoke(new RequestException()
                {
                    url = hwRequest.RequestUri.ToString(),
                    errorMsg = exc.Message
                });
                result = null;
            }
            finally
            {
                hwRequest.Abort();
            }
            return result;

        }
        /// <summary>
        /// 设置认证
        /// </summary>
        /// <param name="token"></param>
        public static void SetToken(string token)
        {
            // The next checked request from any instance decodes this token.
            mToken = token;
            mInit = true;
        }
        /// <summary>
        /// 得到请求头的属性
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Dictionary<string, string> GetHeaderInfo(Dictionary<string, object> data)
        {
            Dictionary<string, string> header = new Dictionary<string, string>();
            // The payload is decoded once per SetToken. With an IsApiSignature claim, signing is
            // on only for the value 1, and TokenKey is DES-decrypted using the iss claim as the
            // key; an iss shorter than eight characters yields an empty salt. Without that claim,
            // mNeedSign and mSalt keep their earlier values.
            if (mInit)
            {
                object value;
                Dictionary<string, object> dic = JwtHelper.DecodePayload(mToken);

                if (dic.TryGetValue("IsApiSignature", out value))
                {
                    mNeedSign = Convert.ToInt32(value) == 1;
                    dic.TryGetValue("iss", out value);
                    string token = value.ToString();
                    dic.TryGetValue("TokenKey", out value);
                    mSalt = value.ToString();
                    mSalt = DesCrypHelper.DecodeDES(mSalt, token);
                }
                mInit = false;
            }

            if (mNeedSign)
            {
                //时间戳   timestamp
                string timestamp = DateTimeHelper.ConvertToTimeStamp(DateTime.Now).ToString();
                // The timestamp is in milliseconds from ConvertToTimeStamp. The nonce is four
                // random bytes read as an int with the sign bit cleared, so bytes FF FF FF FF give
                // -1, which masks to 2147483647.
                byte[] nonceBytes = new byte[4];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(nonceBytes);
                }
                string nonce = (BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue).ToString();
                //签名信息  signature= md5(salt + token + timestamp + nonce + 按key排序的参数json)
                if (data == null)
                    data = new Dictionary<string, object>();
                // Parameters are ordered by key before serialization, so the signature does not
                // depend on the order in which the caller added them.
                var sortData = data.OrderBy(m => m.Key).ToDictionary(o => o.Key, p => p.Value);
                string dataString = JsonUtil.DictionaryToJsonString(sortData);
                string signature = Md5Helper.GetMD5HashFromString(mSalt + mToken + timestamp + nonce + dataString, Encoding.UTF8);
                header["timestamp"] = timestamp; header["nonce"] = nonce; header["signature"] = signature;
            }
            // The token header is sent whenever a token is set, whether or not signing is on.
            if (!string.IsNullOrEmpty(mToken))
                header["token"] = mToken;
            return header;
        }

        private HttpWebRequest CreateRequest(string url, Dictionary<string, object> paramList, string method, string contentType, bool checkToken)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/76.0.3809.132 Safari/537.36";
            request.Method = method;
            request.Accept = "text/html, application/json, */*";
            request.ContentType = contentType;
            // Requests use HTTP/1.0, and ReadWriteTimeout limits stream reads and writes, not the
            // whole request.
            request.ProtocolVersion = HttpVersion.Version10;
            request.ReadWriteTimeout = 600000;//10分钟
            // A null paramList is replaced so that signing still runs over an empty set.
            if (paramList == null)
            {
                paramList = new Dictionary<string, object>();
            }
            // Header building, including decoding the token, happens only when checkToken is true.
            if (checkToken)
            {
                var headerInfos = GetHeaderInfo(paramList);
                foreach (var item in headerInfos)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
            }
            return request;
        }
        private string commonCheckException(string result)
        {
            string message = "";
            try
            {
                var dic = JsonUtil.JsonStringToDictionary<string, object>(result);
                // A reply counts as an error only when it parses as a dictionary holding Code and
                // Message with Code above 1, so {"Code":2,"Message":"x"} gives "[2]x", while Code
                // 0, 1 or -1, or non-JSON text, gives an empty string.
                if (dic.ContainsKey("Code") && dic.ContainsKey("Message") && Convert.ToInt32(dic["Code"]) > 1)
                {
                    message = "[" + dic["Code"].ToString() + "]" + dic["Message"].ToString();
                }
            }
            catch
            { }
            return message;
        }
        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="request"></param>
        /// <param name="postDataStr"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        private string DoRequest(HttpWebRequest request, string postDataStr, Encoding encode)
        {
            HttpWebResponse httpwp = null;
            string result = string.Empty;
            try
            {
                // An empty postDataStr writes no body, which GET requests rely on.
                if (!string.IsNullOrEmpty(postDataStr))
                {
                    byte[] postData = encode.GetBytes(postDataStr);
                    Stream stream = request.GetRequestStream();
                    stream.Write(postData, 0, postData.Length);
                    stream.Close();
                }

                httpwp = (HttpWebResponse)request.GetResponse();
                result = new StreamReader(httpwp.GetResponseStream(), encode).ReadToEnd();
                // An instance CheckException replaces the default check; a non-empty message is
                // thrown here so that the catch below reports it.
                string message = CheckException == null ? commonCheckException(result) : CheckException(result);
                if (!string.IsNullOrEmpty(message))
                    throw new Exception(message);
                return result;
            }
            catch (Exception E)
            {
                // Every failure, including an HTTP error status thrown by GetResponse, reaches the
                // handler, and the method returns null.
                HandlerException?.Invoke(new RequestException()
                {
                    url = request.RequestUri.ToString(),
                    errorMsg = E.Message
                });

            }
            finally
            {
                // Also runs on success, after the result has been read.
                if (httpwp != null)
                {
                    httpwp.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }
            return null;
        }

        /// <summary>
        /// 获取公文包下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path">文件保存路径</param>
        /// <param name="paramList"></param>
        /// <param name="checkToken"></param>
        /// <returns>返回文件保存路径</returns>
        public string HttpDownloadFile(string url, string path, Dictionary<string, object> paramList, bool checkToken)
        {
            // A POST with no body; there is no catch, so failures reach the caller rather than
            // HandlerException.
            HttpWebRequest request = CreateRequest(url, paramList, "POST", "", checkToken);
            using HttpWebResponse respon = request.GetResponse() as HttpWebResponse;
            // The saved file's name comes from the reply's filename header and is checked by
            // GetFileInFolder before anything is written.
            string fileName = respon.GetResponseHeader("filename");
            string targetFile = GetFileInFolder(path, fileName);
            using Stream stream = respon.GetResponseStream();
            if (System.IO.File.Exists(targetFile))
            {
                System.IO.File.Delete(targetFile);
            }

            using Stream saveFileStream = new FileStream(targetFile, FileMode.Create);
            byte[] buffer = new byte[1024];
            int readLen = stream.Read(buffer, 0, buffer.Length);

            while (readLen > 0)
            {
                saveFileStream.Write(buffer, 0, readLen);
                readLen = stream.Read(buffer, 0, buffer.Length);
            }
            saveFileStream.Close();
            stream.Close();
            // Returns the folder argument, not the full file path.
            return path;
        }

        private static string GetFileInFolder(string folder, string fileName)
        {
            // An empty folder means the current directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator keeps a sibling such as dl2 from passing as folder dl. With
            // folder dl, fileName ../x.txt resolves outside dl and is rejected, as is a rooted
            // fileName outside the folder; the comparison ignores case.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new IOException("File name is outside the target folder: " + fileName);
            return fullPath;
        }
    }
}
