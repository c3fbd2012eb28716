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
        private readonly string mServerDir;
        private readonly Process mServer;
        private readonly int mPort;

        public FtpHelperTest()
        {
            mServerDir = Path.Combine(mDir, "server");
            Directory.CreateDirectory(mServerDir);
            mPort = TestHttpServer.FreePort();
            mServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {mPort} -w -d {mServerDir} -u tester -P secret")
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            mServer.BeginErrorReadLine();
            mServer.BeginOutputReadLine();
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
            mServer.Kill();
            mServer.WaitForExit();
            base.Dispose();
        }

        [Fact]
        public void WalksTheFtpJobs()
        {
            string local = Path.Combine(mDir, "local.txt");
            File.WriteAllText(local, "report body");
            Directory.CreateDirectory(Path.Combine(mServerDir, "docs"));
            using (FtpHelper ftp = new FtpHelper($"ftp://127.0.0.1:{mPort}", "tester", "secret"))
            {
                ftp.Upload(local, "report.txt");
                ftp.Upload(local, "data.csv");
                Assert.Equal("report body", File.ReadAllText(Path.Combine(mServerDir, "report.txt")));

                Assert.Equal(new[] { "data.csv", "report.txt" }, ftp.GetFileList().OrderBy(name => name));
                Assert.Equal(new[] { "docs" }, ftp.GetDirectoryList());
                Assert.Equal(new[] { "data.csv" }, ftp.GetListByKeyword(2, ".csv"));
                Assert.True(ftp.IsFileExist("report.txt"));
                Assert.False(ftp.IsFileExist("missing.txt"));

                string downloads = Path.Combine(mDir, "downloads");
                ftp.Download(downloads, "report.txt", "copy.txt");
                Assert.Equal("report body", File.ReadAllText(Path.Combine(downloads, "copy.txt")));

                Assert.True(ftp.CreateDirectory("made"));
                Assert.True(Directory.Exists(Path.Combine(mServerDir, "made")));
                Assert.False(ftp.CreateDirectory("made"));

                ftp.DeleteFile("data.csv");
                Assert.False(File.Exists(Path.Combine(mServerDir, "data.csv")));
            }
        }
    }
}
