/*
 * Runs FTP commands through FtpWebRequest against a base URL that both constructors end with "/",
 * appending remote names to it. Each operation builds a new request in the request field.
 * Operations that need a reply go through Open, which first closes the previous response, so at
 * most one response is held and Dispose closes or aborts whatever is left. Listings are parsed
 * line by line from the detailed format, for both Unix-style lines and lines starting with a date.
 * Connections are not kept alive between commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace LorneMex
{
    public class FtpHelper : IDisposable
    {
        /// <summary>
        /// Used only to decode listing lines; file transfers use binary mode.
        /// </summary>
        public Encoding EncodingType { get; set; } = Encoding.UTF8;
        private FtpWebRequest request;
        private FtpWebResponse response;
        public string ftpURI { get; private set; }
        public string ftpServerIP { get; private set; }
        public string ftpUserID { get; private set; }
        public string ftpPassword { get; private set; }
        public FtpHelper(string ftpUrl, string ftpUserID, string ftpPassword)
        {
            EncodingType = System.Text.Encoding.UTF8;
            this.ftpUserID = ftpUserID;
            this.ftpPassword = ftpPassword;
            if (!ftpUrl.EndsWith("/"))
            {
                ftpUrl += "/";
            }
            ftpURI = ftpUrl;
        }
        public FtpHelper(string ftpUrl, string ftpUserID, string ftpPassword, System.Text.Encoding encodingType)
        {
            EncodingType = encodingType;
            this.ftpUserID = ftpUserID;
            this.ftpPassword = ftpPassword;
            if (!ftpUrl.EndsWith("/"))
            {
                ftpUrl += "/";
            }
            ftpURI = ftpUrl;
        }
        public void Dispose()
        {
            if (response != null)
            {
                response.Close();
                response = null;
            }
            if (request != null)
            {
                request.Abort();
                request = null;
            }
        }
        private FtpWebResponse Open(Uri uri, string ftpMethod)
        {
            // Closing the prior reply here keeps the response field pointing at a single open
            // reply.
            response?.Close();
            request = WebRequest.Create(uri) as FtpWebRequest;
            request.Method = ftpMethod;
            request.UseBinary = true;
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            // GetResponse throws WebException when the server rejects the command, so callers see
            // failures as exceptions.
            return (FtpWebResponse)request.GetResponse();
        }
        private FtpWebRequest OpenRequest(Uri uri, string ftpMethod)
        {
            request = WebRequest.Create(uri) as FtpWebRequest;
            request.Method = ftpMethod;
            request.UseBinary = true;
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            return request;
        }
        public void Upload(string localFileFullName, string targetFileName)
        {
            FileInfo file = new FileInfo(localFileFullName);

            // OpenRequest never calls GetResponse; the file goes through the request stream, and
            // the request stays in the field until Dispose or the next operation.
            request = OpenRequest(new Uri(ftpURI + targetFileName), WebRequestMethods.Ftp.UploadFile);
            request.ContentLength = file.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            using (FileStream fs = file.OpenRead())
            {
                using (Stream stream = request.GetRequestStream())
                {
                    // Copies in 2048-byte chunks until Read returns 0.
                    contentLen = fs.Read(buff, 0, buffLength);
                    while (contentLen != 0)
                    {
                        stream.Write(buff, 0, contentLen);
                        contentLen = fs.Read(buff, 0, buffLength);
                    }
                }
            }
        }

        public void DeleteFile(string remoteFileName)
        {
            // Because ftpURI ends in a separator, Path.Combine adds none; a rooted remoteFileName
            // would replace ftpURI entirely.
            response = Open(new Uri(Path.Combine(ftpURI, remoteFileName)), WebRequestMethods.Ftp.DeleteFile);
        }
        /// <summary>
        /// ftp获取当前目录文件列表
        /// </summary>
        /// <returns>文件列表</returns>
        /// 1：目录，2:文件
        public List<string> GetListByKeyword(int listType, string keyword)
        {
            // A listType of 1 returns directory names and 2 returns file names; any other value
            // yields an empty list. Only the base folder is listed, and keyword is a
            // case-sensitive substring filter that null or empty turns off.
            List<string> lstFileAndDir = new List<string>();
            response = Open(new Uri(ftpURI), WebRequestMethods.Ftp.ListDirectoryDetails);
            using (Stream ftpStream = response.GetResponseStream())
            {
                using (StreamReader ftpReader = new StreamReader(ftpStream, EncodingType))
                {
                    string line = null;
                    while ((line = ftpReader.ReadLine()) != null)
                    {
                        string fileName = getFtpItemNameFromDetail(line);
                        bool isKeyword = false;
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            if (fileName.Contains(keyword))
                            {
                                isKeyword = true;
                            }
                        }
                        else
                        {
                            isKeyword = true;
                        }
                        // A line counts as a directory if it starts with d, as in a Unix mode
                        // string, or contains " <DIR> ".
                        if (isKeyword)
                        {
                            //08-13-15  12:12PM       <DIR>          aaa
                            if (listType == 1 && (line.ToLower().StartsWith("d") || line.Contains(" <DIR> ")))
                            {
                                lstFileAndDir.Add(fileName);
                            }
                            //12-31-18  02:07PM              2834670 2y.bmp
                            if (listType == 2 && !(line.ToLower().StartsWith("d") || line.Contains(" <DIR> ")))
                            {
                                lstFileAndDir.Add(fileName);
                            }
                        }
                    }
                }
            }
            return lstFileAndDir;
        }
        private string getFtpItemNameFromDetail(string src)
        {
            // Copies characters into prefix up to the start of the Nth run of spaces: 3 runs when
            // the line starts with a digit (date, time, then size or <DIR>), 8 otherwise (mode,
            // links, owner, group, size, month, day, time or year). A run of several spaces counts
            // once.
            StringBuilder prefix = new StringBuilder("");
            int iSpaceCount = 0;
            bool lastCharIsSpace = false;
            foreach (char achar in src)
            {
                prefix.Append(achar);
                if (achar == ' ')
                {
                    if (!lastCharIsSpace)
                    {
                        iSpaceCount++;
                        if (iSpaceCount >= (char.IsDigit(src[0]) ? 3 : 8))
                        {
                            break;
                        }
                    }
                    lastCharIsSpace = true;
                }
                else
                    lastCharIsSpace = false;
            }
            // For "12-31-18  02:07PM              2834670 2y.bmp" copying stops at the space after
            // 2834670, and removing the prefix leaves "2y.bmp"; for the <DIR> line it stops at the
            // first space after <DIR>, and Trim strips the remaining padding to leave "aaa".
            // Spaces inside a name survive because copying stops before the name.
            return src.Replace(prefix.ToString(), "").Trim();
        }
        public List<string> GetFileList()
        {
            return GetListByKeyword(2, "");
        }
        public List<string> GetDirectoryList()
        {
            return GetListByKeyword(1, "");
        }
        public bool IsFileExist(string remoteFileName)
        {
            // Exact, case-sensitive match against files in the base folder only; directories never
            // match.
            if (GetFileList().Count(m => m == remoteFileName) > 0)
            {
                return true;
            }
            return false;
        }
        public void Download(string saveFilePath, string ftpdownloadFileName, string localFileName)
        {
            // Creates the local folder if needed; FileMode.Create overwrites an existing local
            // file with the same name.
            if (!Directory.Exists(saveFilePath))
                Directory.CreateDirectory(saveFilePath);
            using (FileStream outputStream = new FileStream(Path.Combine(saveFilePath, localFileName), FileMode.Create)) //本地文件
            {
                response = Open(new Uri(ftpURI + ftpdownloadFileName), WebRequestMethods.Ftp.DownloadFile);
                using (Stream ftpStream = response.GetResponseStream())
                {
                    int bufferSize = 2048;
                    int readCount;
                    byte[] buffer = new byte[bufferSize];
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                    while (readCount > 0)
                    {
                        outputStream.Write(buffer, 0, readCount);
                        readCount = ftpStream.Read(buffer, 0, bufferSize);
                    }
                }
            }
        }
        public bool CreateDirectory(string newDirectoryName)
        {
            try
            {
                // Any failure, including a directory that already exists, is reported as false
                // rather than thrown.
                response = Open(new Uri(ftpURI + newDirectoryName), WebRequestMethods.Ftp.MakeDirectory);
                return true;
            }
            catch
            {
            }
            return false;
        }
    }
}
