/*
 * Exercises the zip helper against real files in the temporary folder mDir supplied by the base
 * class. One test round-trips a password-protected archive with a comment, then zips and unpacks a
 * single file under a new name. Another checks that an entry path climbing out of the target lands
 * inside it. The last checks the gunzip fallback and that missing inputs raise
 * FileNotFoundException.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace LorneMex.Tests
{
    public class ZipHelperTest : TempFolderTest
    {
        [Fact]
        public void ZipsWithPasswordAndUnzipsBack()
        {
            string a = Path.Combine(mDir, "a.txt");
            string b = Path.Combine(mDir, "b.bin");
            File.WriteAllText(a, "alpha");
            File.WriteAllBytes(b, new byte[] { 0, 1, 2, 255 });
            string zip = Path.Combine(mDir, "files.zip");

            // The list includes a path that was never written, yet the call still returns true and
            // the archive holds only the two real files, as the count of 2 below confirms.
            Assert.True(ZipHelper.ZipFiles(new List<string> { a, Path.Combine(mDir, "missing.txt"), b }, zip, "secret", "two files"));
            using (ICSharpCode.SharpZipLib.Zip.ZipFile archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
            {
                Assert.Equal("two files", archive.ZipFileComment);
                Assert.Equal(2, archive.Count);
            }
            string outDir = Path.Combine(mDir, "out");
            List<string> files = ZipHelper.UnZipFiles(zip, outDir, "secret");

            // Extracted paths come back in the order the files were zipped, directly under outDir.
            Assert.Equal(new List<string> { Path.Combine(outDir, "a.txt"), Path.Combine(outDir, "b.bin") }, files);
            Assert.Equal("alpha", File.ReadAllText(files[0]));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(files[1]));

            string plain = Path.Combine(mDir, "plain.zip");
            Assert.True(ZipHelper.ZipFile(a, plain));
            // The single entry is written under the given name rather than its name in the
            // archive.
            ZipHelper.UnZipSingleFile(plain, outDir, "renamed.txt");
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(outDir, "renamed.txt")));
        }

        [Fact]
        public void KeepsClimbingEntriesInsideTheTarget()
        {
            string zip = Path.Combine(mDir, "climb.zip");
            using (ZipOutputStream stream = new ZipOutputStream(File.Create(zip)))
            {
                // Joined naively with the target, "../" would resolve to mDir/escaped.
                stream.PutNextEntry(new ZipEntry("../escaped/x.txt"));
                stream.Write(Encoding.UTF8.GetBytes("x"), 0, 1);
            }
            string target = Path.Combine(mDir, "target");

            // An empty password opens an archive written without one.
            List<string> files = ZipHelper.UnZipFiles(zip, target, "");

            Assert.False(Directory.Exists(Path.Combine(mDir, "escaped")));
            Assert.Single(files);
            // Appending the separator stops a sibling such as "target2" from passing the prefix
            // check.
            Assert.StartsWith(target + Path.DirectorySeparatorChar, Path.GetFullPath(files[0]));
        }

        [Fact]
        public void FallsBackToGunzip()
        {
            string gz = Path.Combine(mDir, "data.gz");
            using (GZipStream stream = new GZipStream(File.Create(gz), CompressionMode.Compress))
            {
                stream.Write(Encoding.UTF8.GetBytes("gzipped"), 0, 7);
            }

            // data.gz is not a zip archive, so this only succeeds through the gunzip fallback.
            ZipHelper.UnZipSingleFile(gz, mDir, "data.txt");

            Assert.Equal("gzipped", File.ReadAllText(Path.Combine(mDir, "data.txt")));
            Assert.Throws<FileNotFoundException>(() => ZipHelper.UnZipFile2DestinationFile(Path.Combine(mDir, "none.gz"), Path.Combine(mDir, "none.txt")));
            Assert.Throws<FileNotFoundException>(() => ZipHelper.UnZipSingleFile(Path.Combine(mDir, "none.zip"), mDir, "none.txt"));
            // The failing call must not create the archive it was asked to read.
            Assert.False(File.Exists(Path.Combine(mDir, "none.zip")));
        }
    }
}
