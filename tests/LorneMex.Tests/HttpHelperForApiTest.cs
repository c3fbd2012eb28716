/*
 * Tests HttpHelperForApi against a TestHttpServer, which records the last request so each call can
 * be checked by its headers, body and query. The cases cover JSON, form and query encoding,
 * multipart uploads, and image and file downloads. They also cover error handling through the
 * static HandlerException hook and the per-instance CheckException, and request signing from a
 * token set with the static SetToken. ChecksAnswers resets the hook in finally so that later tests
 * don't report into its list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Xunit;

namespace LorneMex.Tests
{
    /// <summary>
    /// HandlerException and SetToken are static, so every HttpHelperForApi test stays in this class.
    /// </summary>
    public class HttpHelperForApiTest : TempFolderTest
    {
        private readonly TestHttpServer mServer = new TestHttpServer();
        private readonly HttpHelperForApi mApi = new HttpHelperForApi();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own server and helper.
        /// Dispose closes the server before the base class removes the temp folder.
        /// </summary>
        public override void Dispose()
        {
            mServer.Dispose();
            base.Dispose();
        }

        [Fact]
        public void PostsJsonAndFormsAndGetsWithParameters()
        {
            Dictionary<string, object> param = new Dictionary<string, object> { { "a", 1 }, { "b", "x" } };

            Assert.Equal("POST {\"a\":1,\"b\":\"x\"}", mApi.Post_Json(mServer.Url + "json", param, false));
            Assert.Equal("application/json", mServer.Headers["Content-Type"]);
            Assert.Equal("POST a=1&b=x", mApi.Post_Form(mServer.Url + "form", param, false));
            Assert.Equal("application/x-www-form-urlencoded", mServer.Headers["Content-Type"]);
            Assert.Equal("GET ", mApi.Get(mServer.Url + "query", param));
            Assert.Equal("?a=1&b=x", mServer.RequestUrl.Query);

            // The value mixes &, =, space, + and % with a non-ASCII character, so ParseQueryString
            // can only recover it unchanged if it was percent-encoded correctly.
            Dictionary<string, object> special = new Dictionary<string, object> { { "q", "x&y=1 +%中" } };
            mApi.Post_Form(mServer.Url + "form", special, false);
            Assert.Equal("x&y=1 +%中", HttpUtility.ParseQueryString(mServer.BodyText)["q"]);
            // The URL already carries ?c=3, and both c and q are expected in the final query, so
            // the parameters are appended to the existing query rather than replacing it.
            mApi.Get(mServer.Url + "query?c=3", special);
            Assert.Equal("3", HttpUtility.ParseQueryString(mServer.RequestUrl.Query)["c"]);
            Assert.Equal("x&y=1 +%中", HttpUtility.ParseQueryString(mServer.RequestUrl.Query)["q"]);
        }

        [Fact]
        public void UploadsFilesAsMultipart()
        {
            string file = Path.Combine(mDir, "up.bin");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });

            mApi.UploadFiles(mServer.Url + "upload", new[] { file }, new Dictionary<string, object> { { "kind", "report" } }, false);

            Assert.StartsWith("multipart/form-data; boundary=", mServer.Headers["Content-Type"]);
            string body = Encoding.UTF8.GetString(mServer.Body);
            Assert.Contains("name=\"kind\"\r\n\r\nreport", body);
            Assert.Contains("filename=\"up.bin\"", body);
            // The file bytes 1, 2, 3 must sit between the part's blank line and the next boundary.
            Assert.Contains("\r\n\r\n\u0001\u0002\u0003\r\n--", body);

            // With the server closed and no files given, UploadFiles is expected to return an
            // empty string.
            mServer.Dispose();
            Assert.Equal("", mApi.UploadFiles(mServer.Url + "upload", new string[0], null, false));
        }

        [Fact]
        public void DownloadsImagesAndFilesInsideTheFolder()
        {
            Assert.Equal(new Size(3, 2), mApi.DownloadImage(mServer.Url + "image.png").Size);
            Assert.True(mApi.DownloadImage(mServer.Url + "image.png", Path.Combine(mDir, "saved.png")));
            Assert.Null(mApi.DownloadImage(mServer.Url + "missing"));

            // On success HttpDownloadFile returns the target folder, and the file name comes from
            // the server's "filename" header.
            Assert.Equal(mDir, mApi.HttpDownloadFile(mServer.Url + "file?name=saved.txt", mDir, null, false));
            Assert.Equal("file body", File.ReadAllText(Path.Combine(mDir, "saved.txt")));

            string inner = Path.Combine(mDir, "inner");
            Directory.CreateDirectory(inner);
            // The header "../escaped.txt" would place the file outside inner, so the download must
            // throw IOException and leave nothing in the parent folder.
            Assert.Throws<IOException>(() => mApi.HttpDownloadFile(mServer.Url + "file?name=../escaped.txt", inner, null, false));
            Assert.False(File.Exists(Path.Combine(mDir, "escaped.txt")));
        }

        [Fact]
        public void ChecksAnswers()
        {
            List<RequestException> errors = new List<RequestException>();
            HttpHelperForApi.HandlerException = error => errors.Add(error);
            try
            {
                // The /error body carries Code 2, so the default check builds a RequestException
                // with message "[2]x", hands it to the hook, and makes the call return null.
                Assert.Null(mApi.Post_Json(mServer.Url + "error", new Dictionary<string, object>(), false));
                Assert.Equal("[2]x", errors.Single().errorMsg);
                Assert.Equal(mServer.Url + "error", errors.Single().url);

                // A CheckException that returns an empty string lets the raw body through, and the
                // hook receives nothing new.
                mApi.CheckException = answer => "";
                Assert.Equal("{\"Code\":2,\"Message\":\"x\"}", mApi.Get(mServer.Url + "error"));
                Assert.Single(errors);

                string file = Path.Combine(mDir, "up.txt");
                File.WriteAllText(file, "x");
                Assert.Null(mApi.UploadFiles(mServer.Url + "missing", new[] { file }, null, false));
                Assert.Equal(mServer.Url + "missing", errors.Last().url);
            }
            finally
            {
                HttpHelperForApi.HandlerException = null;
            }
        }

        [Fact]
        public void SignsRequestsWithTheToken()
        {
            string salt = "pepper";
            // The token's middle part is base64url JSON, with padding stripped and + and /
            // swapped. Its TokenKey is the salt DES-encoded under the iss value, and the helper is
            // expected to recover "pepper" from it.
            string payload = "{\"IsApiSignature\":1,\"iss\":\"key12345\",\"TokenKey\":\"" + DesCrypHelper.EncodeDES(salt, "key12345") + "\"}";
            string token = "eyJhbGciOiJub25lIn0." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";
            HttpHelperForApi.SetToken(token);

            mApi.Post_Json(mServer.Url + "signed", new Dictionary<string, object> { { "b", 2 }, { "a", "x" } }, true);

            Assert.Equal(token, mServer.Headers["token"]);
            // The expected signature is the uppercase hex MD5 of the salt, the token, the
            // timestamp, the nonce and the JSON body with keys sorted. Here b was added before a,
            // yet a comes first.
            string signed = salt + token + mServer.Headers["timestamp"] + mServer.Headers["nonce"] + "{\"a\":\"x\",\"b\":2}";
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed))), mServer.Headers["signature"]);

            // Passing false sends none of the signing headers, even though a token is set.
            mApi.Get(mServer.Url + "plain", false);
            Assert.Null(mServer.Headers["token"] ?? mServer.Headers["timestamp"] ?? mServer.Headers["nonce"] ?? mServer.Headers["signature"]);
        }
    }
}
