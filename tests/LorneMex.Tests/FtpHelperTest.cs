/*
 * Runs FtpHelper against a real local FTP server. Each test case starts pyftpdlib in a Python
 * child process on a free loopback port, rooted in a "server" folder inside the test's temp
 * folder. The test then checks uploads, listings, a download, folder creation and deletion by
 * looking at that folder directly. The theory runs twice: once with pyftpdlib's own listing format
 * and once with a patch that lists entries in Windows style, so both listing formats reach the
 * parser. Dispose kills the server before the base class deletes the temp folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LorneMex.Tests
{
    public class FtpHelperTest : TempFolderTest
    {
        /// <summary>
        /// Python run before pyftpdlib's main: it makes the server list folders the way Windows
        /// servers do, "08-13-15  12:12PM       &lt;DIR&gt;          docs".
        /// </summary>
        private const string WindowsListing = "import os, pyftpdlib.filesystems as f; f.AbstractedFS.format_list = lambda self, folder, names, ignore_err=True: ((('08-13-15  12:12PM       <DIR>          ' if os.path.isdir(os.path.join(folder, name)) else '12-31-18  02:07PM %20d ' % os.path.getsize(os.path.join(folder, name))) + name + '\\r\\n').encode() for name in names); ";

        private string mServerDir;
        private Process mServer;
        private int mPort;

        private void StartServer(string listing)
        {
            mServerDir = Path.Combine(mDir, "server");
            Directory.CreateDirectory(mServerDir);
            mPort = TestHttpServer.FreePort();
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3")
            {
                ArgumentList = { "-c", listing + "import pyftpdlib.__main__ as m; m.main()", "-i", "127.0.0.1", "-p", mPort.ToString(), "-w", "-d", mServerDir, "-u", "tester", "-P", "secret" },
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            mServer = Process.Start(info);
            // Both redirected streams are read asynchronously so the server never blocks on a full
            // output pipe.
            mServer.BeginErrorReadLine();
            mServer.BeginOutputReadLine();
            // Each failed connect sleeps 100 ms while i is below 100. The 101st failure no longer
            // matches the filter, so a server that never starts fails the test after about ten
            // seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", mPort).Dispose();
                    break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public override void Dispose()
        {
            // The server is stopped first so the base Dispose can delete the folder it was
            // serving.
            mServer.Kill();
            mServer.WaitForExit();
            base.Dispose();
        }

        [Theory]
        [InlineData("")]
        [InlineData(WindowsListing)]
        public void WalksTheFtpJobs(string listing)
        {
            StartServer(listing);
            string local = Path.Combine(mDir, "local.txt");
            File.WriteAllText(local, "report body");
            Directory.CreateDirectory(Path.Combine(mServerDir, "docs"));
            using (FtpHelper ftp = new FtpHelper($"ftp://127.0.0.1:{mPort}", "tester", "secret"))
            {
                ftp.Upload(local, "report.txt");
                ftp.Upload(local, "data.csv");
                Assert.Equal("report body", File.ReadAllText(Path.Combine(mServerDir, "report.txt")));

                // The listing order is not assumed, so the names are sorted before comparing.
                Assert.Equal(new[] { "data.csv", "report.txt" }, ftp.GetFileList().OrderBy(name => name));
                Assert.Equal(new[] { "docs" }, ftp.GetDirectoryList());
                // Only the file whose name contains ".csv" is expected back.
                Assert.Equal(new[] { "data.csv" }, ftp.GetListByKeyword(2, ".csv"));
                Assert.True(ftp.IsFileExist("report.txt"));
                Assert.False(ftp.IsFileExist("missing.txt"));

                string downloads = Path.Combine(mDir, "downloads");
                ftp.Download(downloads, "report.txt", "copy.txt");
                Assert.Equal("report body", File.ReadAllText(Path.Combine(downloads, "copy.txt")));

                Assert.True(ftp.CreateDirectory("made"));
                Assert.True(Directory.Exists(Path.Combine(mServerDir, "made")));
                // A second CreateDirectory on an existing folder is expected to report false
                // rather than throw.
                Assert.False(ftp.CreateDirectory("made"));

                ftp.DeleteFile("data.csv");
                Assert.False(File.Exists(Path.Combine(mServerDir, "data.csv")));
            }
        }
    }
}
