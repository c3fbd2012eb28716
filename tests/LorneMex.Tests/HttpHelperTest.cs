/*
 * Tests HttpHelper's request methods against a TestHttpServer, reading back the recorded headers
 * and body after each call. The cases cover JSON and form posts, Referer and cookie handling,
 * error bodies, the static HttpApi verb switch with its failure JSON, and image download to memory
 * and to a file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace LorneMex.Tests
{
    public class HttpHelperTest : IDisposable
    {
        private readonly TestHttpServer mServer = new TestHttpServer();
        private readonly HttpHelper mHttp = new HttpHelper();

        public void Dispose()
        {
            mServer.Dispose();
        }

        [Fact]
        public void HttpPostSendsJson()
        {
            Assert.Equal("POST {\"a\":1}", mHttp.HttpPost(mServer.Url + "echo", "{\"a\":1}"));
            Assert.Equal("application/json", mServer.Headers["Content-Type"]);
            Assert.Equal("{\"a\":1}", mServer.BodyText);
        }

        [Fact]
        public void PostSendsRefererAndKeepsCookies()
        {
            // /cookie sets session=abc, and later calls on the same instance send it back, so the
            // helper is expected to keep cookies between requests.
            mHttp.Post(mServer.Url + "cookie", "{}", "http://from.example/", Encoding.UTF8, false);
            Assert.Equal("http://from.example/", mServer.Headers["Referer"]);

            Assert.Equal("POST {\"b\":2}", mHttp.Post(mServer.Url + "echo", "{\"b\":2}", "http://from.example/", Encoding.UTF8, true));
            Assert.Equal("session=abc", mServer.Headers["Cookie"]);

            Assert.Equal("POST {}", mHttp.Post(mServer.Url + "busy", "{}", "", Encoding.UTF8, false));
        }

        [Fact]
        public void GetSendsRefererAndCookiesAndReadsErrorBodies()
        {
            mHttp.Get(mServer.Url + "cookie", "http://from.example/", Encoding.UTF8);

            // The 404 body "not here" is returned as text instead of raising an error.
            Assert.Equal("not here", mHttp.Get(mServer.Url + "missing", "http://other.example/", Encoding.UTF8));
            Assert.Equal("http://other.example/", mServer.Headers["Referer"]);
            Assert.Equal("session=abc", mServer.Headers["Cookie"]);
        }

        [Fact]
        public void HttpPOSTSendsAForm()
        {
            Assert.Equal("POST a=1&b=2", mHttp.HttpPOST(mServer.Url + "form", "a=1&b=2"));
            Assert.Equal("application/x-www-form-urlencoded", mServer.Headers["Content-Type"]);
        }

        [Fact]
        public void HttpApiUsesTheVerbAndReportsFailures()
        {
            // The verb is given in lower case and still arrives as PUT.
            Assert.Equal("PUT {\"c\":3}", HttpHelper.HttpApi(mServer.Url + "api", "{\"c\":3}", "put"));
            Assert.Equal("GET ", HttpHelper.HttpApi(mServer.Url + "api", "", "GET"));

            // FreePort returns a port nothing listens on, so the request fails and HttpApi reports
            // it as JSON with Code -1.
            string failure = HttpHelper.HttpApi("http://127.0.0.1:" + TestHttpServer.FreePort() + "/", "{\"c\":3}", "PUT");
            Assert.StartsWith("{\"Code\":-1,\"Message\":\"", failure);
        }

        [Fact]
        public void DownloadsImages()
        {
            using (Image image = mHttp.DownloadImage(mServer.Url + "image.png"))
            {
                Assert.Equal(new Size(3, 2), image.Size);
            }
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            Assert.True(mHttp.DownloadImage(mServer.Url + "image.png", file));
            Assert.True(new FileInfo(file).Length > 0);
            File.Delete(file);

            // Both overloads report a 404 without throwing: null for the image, false for the
            // file, and no file is left behind.
            Assert.Null(mHttp.DownloadImage(mServer.Url + "missing"));
            Assert.False(mHttp.DownloadImage(mServer.Url + "missing", file));
            Assert.False(File.Exists(file));
        }
    }
}
