/*
 * Compresses files into a zip archive and extracts zip or gzip files using SharpZipLib and the
 * framework's GZipStream. ZipFile wraps one path and forwards to ZipFiles, which reports success
 * as a bool instead of throwing. UnZipSingleFile extracts through UnZipFiles and renames the first
 * extracted file. If that path throws, it falls back to UnZipFile2DestinationFile, which reads the
 * source as gzip. UnZipFiles checks each entry's target folder with IsInsideDirectory before
 * writing anything.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace LorneMex
{
    #region Zip/Unzip
    public class ZipHelper
    {
        /// <summary>
        /// Empty password and comment make ZipFiles skip both settings.
        /// </summary>
        public static bool ZipFile(string srcFileName, string zipFileName)
        {
            return ZipFiles(new List<string>(new string[] { srcFileName }),
                zipFileName, "", "");
        }
        public static bool ZipFile(string srcFileName, string zipFileName,
            string password, string comment)
        {
            return ZipFiles(new List<string>(new string[] { srcFileName }), zipFileName, password, comment);
        }

        /// <summary>
        /// Each entry is named by the source's file name only, so folders are not kept, and two
        /// sources with the same name give two entries with the same name. Paths that do not exist
        /// are skipped without error. Any exception is traced and turned into false, and the
        /// archive file may be left partly written.
        /// </summary>
        public static bool ZipFiles(List<string> FileNames, string zipedFileName,
            string password, string comment)
        {
            try
            {
                using (ZipOutputStream zipoutputstream = new ZipOutputStream(File.Open(zipedFileName, FileMode.Create)))
                {
                    // Level 6 on SharpZipLib's 0 to 9 scale, between fastest and smallest.
                    zipoutputstream.SetLevel(6);
                    if (!string.IsNullOrEmpty(password))
                    {
                        zipoutputstream.Password = password;
                    }
                    if (!string.IsNullOrEmpty(comment))
                    {
                        zipoutputstream.SetComment(comment);
                    }
                    foreach (string FileName in FileNames)
                    {
                        if (File.Exists(FileName))
                        {
                            FileInfo fi = new FileInfo(FileName);
                            using FileStream fs = File.OpenRead(fi.FullName);
                            ZipEntry entry = new ZipEntry(fi.Name);
                            zipoutputstream.PutNextEntry(entry);
                            // A 10 MB buffer is allocated for each file, and the loop copies
                            // chunks until Read returns 0.
                            byte[] buffer = new byte[10 * 1024 * 1024];
                            int sizeRead = 0;
                            do
                            {
                                sizeRead = fs.Read(buffer, 0, buffer.Length);
                                zipoutputstream.Write(buffer, 0, sizeRead);

                            } while (sizeRead > 0);
                            buffer = null;
                            fs.Close();
                            fs.Dispose();
                        }
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Unzips the archive and renames the first extracted file
        /// </summary>
        /// <param name="zipedFileName">path+name</param>
        /// <param name="DestinationFileName">name only</param>
        public static void UnZipSingleFile(string zipedFileName, string unZipDirectory, string DestinationFileName)
        {
            // Extracts every entry with no password, then moves the first extracted file to
            // DestinationFileName inside unZipDirectory; any other extracted files stay where they
            // were written. Any failure retries the source as a gzip stream written straight to
            // the destination. This also covers a source that is not a zip.
            try
            {
                List<String> files = UnZipFiles(zipedFileName, unZipDirectory, "");
                // An archive with no file entries leaves nothing to rename, and no error is
                // raised.
                if (files.Count > 0)
                {
                    // Skipped when the first file already has the destination path; otherwise the
                    // delete below would remove it before the move.
                    if (files[0] != Path.Combine(unZipDirectory, DestinationFileName))
                    {
                        // File.Move throws when the target exists, so an existing file with that
                        // name is deleted first.
                        if (File.Exists(Path.Combine(unZipDirectory, DestinationFileName)))
                        {
                            File.Delete(Path.Combine(unZipDirectory, DestinationFileName));
                        }
                        File.Move(files[0], Path.Combine(unZipDirectory, DestinationFileName));
                    }
                }
            }
            catch
            {
                UnZipFile2DestinationFile(zipedFileName, Path.Combine(unZipDirectory, DestinationFileName));
            }
        }

        /// <summary>
        /// Writes each entry under unZipDirectory, recreating its folder path, and returns the full
        /// paths of the files written, in archive order. Entries with an empty file name only
        /// create their folder. Existing files are overwritten.
        /// </summary>
        public static List<String> UnZipFiles(string zipedFileName, string unZipDirectory, string password)
        {
            List<String> unZippedFiles = new List<string>();
            using (ZipInputStream zipInputStream = new ZipInputStream(File.Open(zipedFileName, FileMode.Open)))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zipInputStream.Password = password;
                }
                ZipEntry zipEntry;
                while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                {
                    string directoryName = Path.GetDirectoryName(zipEntry.Name);
                    string fileName = Path.GetFileName(zipEntry.Name);
                    // Dots in the folder part become $, so a ".." segment becomes "$$" and "v1.2"
                    // becomes "v1$2"; the file name keeps its dots.
                    directoryName = directoryName.Replace(".", "$");
                    string targetDirectory = Path.Combine(unZipDirectory, directoryName);
                    // Entries whose folder resolves outside unZipDirectory are skipped entirely.
                    if (!IsInsideDirectory(unZipDirectory, targetDirectory))
                    {
                        continue;
                    }
                    if (!Directory.Exists(targetDirectory))
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        using FileStream fileStream = File.Create(Path.Combine(targetDirectory, fileName));
                        int bufferSize = 2048;
                        byte[] data = new byte[bufferSize];
                        while (true)
                        {
                            // A return of 0 marks the end of the current entry, not of the
                            // archive.
                            bufferSize = zipInputStream.Read(data, 0, data.Length);
                            if (bufferSize > 0)
                            {
                                fileStream.Write(data, 0, bufferSize);
                            }
                            else
                            {
                                break;
                            }
                        }
                        fileStream.Close();
                        unZippedFiles.Add(Path.Combine(targetDirectory, fileName));
                    }
                }
            }
            return unZippedFiles;
        }

        /// <summary>
        /// Both paths are made absolute and given exactly one trailing separator before the prefix
        /// test. With base C:\out, C:\out\sub passes while C:\outer does not. An empty argument
        /// stands for the current directory, and case is ignored.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
                .TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decompresses a gzip file into destinationFile, replacing any existing file. A missing
        /// source throws FileNotFoundException before anything is opened. Any later error is
        /// rethrown as a plain Exception that carries only the message, so the original type and
        /// stack are lost.
        /// </summary>
        public static void UnZipFile2DestinationFile(string sourceFile, string destinationFile)
        {
            if (!System.IO.File.Exists(sourceFile))
                throw (new System.IO.FileNotFoundException());

            System.IO.FileStream inFile = null;
            System.IO.FileStream outFile = null;
            System.IO.Compression.GZipStream decompStream = null;
            try
            {
                inFile = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open);
                // leaveOpen is true, so closing the GZipStream leaves inFile open, and the finally
                // block closes each stream itself.
                decompStream = new System.IO.Compression.GZipStream(inFile, System.IO.Compression.CompressionMode.Decompress, true);
                outFile = new System.IO.FileStream(destinationFile, System.IO.FileMode.Create);

                int bufferSize = 0;
                byte[] bytes = new byte[2048];
                while (true)
                {
                    bufferSize = decompStream.Read(bytes, 0, bytes.Length);
                    if (bufferSize > 0)
                    {
                        outFile.Write(bytes, 0, bufferSize);
                    }
                    else
                    {
                        break;
                    }
                }
                outFile.Flush();
            }
            catch (Exception err)
            {
                throw new System.Exception(err.Message);
            }
            finally
            {
                if (inFile != null) inFile.Close();
                if (decompStream != null) decompStream.Close();
                if (outFile != null) outFile.Close();
            }
        }
    }
    #endregion
}
