/*
 * Wraps FtpWebRequest to run file and directory commands on one server, building a new request for
 * every command from the server, the current remote directory and a name. _RemotePath is the only
 * state that changes: GotoDirectory updates it, and every later request is relative to it.
 * Listing, existence and size checks all come from ListDirectoryDetails output, parsed line by
 * line in ParseDetail as Unix or Windows style. Failed commands surface as exceptions from
 * GetResponse; no method here catches them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WELVINIA
{
    /// <summary>
    /// FTP 客户端(FtpWebRequest)：服务器、帐户、密码和远程目录，操作都相对当前远程目录
    /// </summary>
    public class XMLSFtp
    {
        /// <summary>
        /// Server, user and password are set once and sent with every request.
        /// </summary>
        string _Server;
        string _User;
        string _Password;
        string _RemotePath;

        public XMLSFtp(string server, string user, string password, string remotePath)
        {
            _Server = server;
            _User = user;
            _Password = password;
            // Stored normalized, for example "a/b/" or empty, so names can be appended directly.
            _RemotePath = GetDirectory(remotePath);
        }

        //目录以 / 结尾，不以 / 开始
        static string GetDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            // "\a\b\" becomes "a/b/". A path that is only slashes becomes empty rather than "/".
            path = path.Replace('\\', '/').Trim('/');
            return path.Length == 0 ? string.Empty : path + "/";
        }

        FtpWebRequest Create(string name, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _Server + "/" + _RemotePath + name));
            request.Credentials = new NetworkCredential(_User, _Password);
            request.Method = method;
            // Binary transfer keeps file bytes unchanged, and KeepAlive false closes the control
            // connection after each request.
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }

        void Execute(string name, string method)
        {
            FtpWebRequest request = Create(name, method);
            // The response is only opened and disposed; getting it is what sends the command and
            // raises any server error.
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
            }
        }

        string[] ReadLines(string name, string method)
        {
            List<string> lines = new List<string>();
            FtpWebRequest request = Create(name, method);
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Blank lines are dropped and the rest are decoded as UTF-8.
                    if (line.Trim().Length > 0)
                    {
                        lines.Add(line);
                    }
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// 上传本地文件到当前目录(同名)
        /// </summary>
        public void Upload(string localFile)
        {
            // The remote name is the local file name without its directory. The whole file is read
            // into memory before sending.
            FtpWebRequest request = Create(Path.GetFileName(localFile), WebRequestMethods.Ftp.UploadFile);
            byte[] data = File.ReadAllBytes(localFile);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
            }
        }

        /// <summary>
        /// 下载当前目录的文件 remoteFile 到本地 localPath(为目录时存为同名文件)
        /// </summary>
        public void Download(string localPath, string remoteFile)
        {
            // If localPath is an existing directory, the file goes inside it under the remote
            // name; otherwise localPath is the target file, replaced by FileMode.Create.
            if (Directory.Exists(localPath))
            {
                localPath = Path.Combine(localPath, Path.GetFileName(remoteFile));
            }
            FtpWebRequest request = Create(remoteFile, WebRequestMethods.Ftp.DownloadFile);
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream file = new FileStream(localPath, FileMode.Create))
            {
                stream.CopyTo(file);
            }
        }

        public void Delete(string remoteFile)
        {
            Execute(remoteFile, WebRequestMethods.Ftp.DeleteFile);
        }

        public void RemoveDirectory(string remoteDirectory)
        {
            Execute(remoteDirectory, WebRequestMethods.Ftp.RemoveDirectory);
        }

        public void CreateDirectory(string remoteDirectory)
        {
            Execute(remoteDirectory, WebRequestMethods.Ftp.MakeDirectory);
        }

        public void Rename(string oldFileName, string newFileName)
        {
            FtpWebRequest request = Create(oldFileName, WebRequestMethods.Ftp.Rename);
            // The old name is resolved in the current remote directory.
            request.RenameTo = newFileName;
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
            }
        }

        /// <summary>
        /// 当前目录中文件的大小(取自详细列表：Mono 的 SIZE 命令在 ASCII 模式下发出，服务器会拒绝)，没有该文件返回 -1
        /// </summary>
        public long GetFileSize(string remoteFile)
        {
            string name;
            bool isDirectory;
            long size;
            foreach (string line in GetFileDetails())
            {
                // Names are compared exactly and case-sensitively, and directories are skipped.
                // The result is -1 when only a directory has that name.
                if (ParseDetail(line, out name, out isDirectory, out size) && !isDirectory && name == remoteFile)
                {
                    return size;
                }
            }
            return -1;
        }

        /// <summary>
        /// 当前目录的详细列表(每项一行)
        /// </summary>
        public string[] GetFileDetails()
        {
            // An empty name lists the current remote directory.
            return ReadLines(string.Empty, WebRequestMethods.Ftp.ListDirectoryDetails);
        }

        //从详细列表取出名称；isDirectory 为目录
        static bool ParseDetail(string line, out string name, out bool isDirectory, out long size)
        {
            // unix: drwxr-xr-x 1 owner group 0 Jan 01 12:00 name
            Match m = Regex.Match(line, @"^([dl\-])\S*\s+\S+\s+\S+\s+\S+\s+(\d+)\s+\S+\s+\S+\s+\S+\s(.+)$");
            // The Unix form has nine fields: the type letter (d for directory, l for link, - for
            // file), three skipped fields, the size, three date/time fields, and the rest as the
            // name. Names with spaces are therefore kept whole, and links count as files.
            if (m.Success)
            {
                isDirectory = m.Groups[1].Value == "d";
                size = long.Parse(m.Groups[2].Value);
                name = m.Groups[3].Value;
                return true;
            }
            // windows: 01-01-20  12:00PM  <DIR>  name
            m = Regex.Match(line, @"^\S+\s+\S+\s+(<DIR>|\d+)\s+(.+)$");
            if (m.Success)
            {
                isDirectory = m.Groups[1].Value == "<DIR>";
                size = isDirectory ? 0 : long.Parse(m.Groups[1].Value);
                name = m.Groups[2].Value;
                return true;
            }
            // A line matching neither form, such as a "total" header, is reported as not parsed.
            name = null;
            isDirectory = false;
            size = 0;
            return false;
        }

        List<string> GetNames(bool directory, string path = "")
        {
            List<string> list = new List<string>();
            string name;
            bool isDirectory;
            long size;
            // The given path is normalized and appended to the current directory before listing.
            foreach (string line in ReadLines(GetDirectory(path), WebRequestMethods.Ftp.ListDirectoryDetails))
            {
                // "." and ".." entries are left out.
                if (ParseDetail(line, out name, out isDirectory, out size) && isDirectory == directory && name != "." && name != "..")
                {
                    list.Add(name);
                }
            }
            return list;
        }

        /// <summary>
        /// 当前目录中符合 mask(* ? 通配)的文件名
        /// </summary>
        public string[] GetFileList(string mask)
        {
            // The mask is escaped, then * and ? are turned back into wildcards. "*.TXT" becomes
            // ^.*\.TXT$ and, matched case-insensitively, accepts "a.txt". An empty mask lists
            // every file.
            string pattern = "^" + Regex.Escape(string.IsNullOrEmpty(mask) ? "*" : mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            List<string> list = new List<string>();
            foreach (string name in GetNames(false))
            {
                if (Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase))
                {
                    list.Add(name);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// path(相对当前目录，空为当前目录)中的子目录名
        /// </summary>
        public string[] GetDirectoryList(string path)
        {
            return GetNames(true, path).ToArray();
        }

        public bool FileExist(string remoteFile)
        {
            // Each check issues one listing of the current directory and compares names exactly.
            return GetNames(false).Contains(remoteFile);
        }

        public bool DirectoryExist(string remoteDirectory)
        {
            // Surrounding slashes are trimmed, so "sub/" matches the listed "sub".
            return GetNames(true).Contains(remoteDirectory.Trim('/'));
        }

        /// <summary>
        /// 切换当前目录：isRoot 时 directory 从根目录算起，否则相对当前目录
        /// </summary>
        public void GotoDirectory(string directory, bool isRoot)
        {
            if (isRoot)
            {
                _RemotePath = GetDirectory(directory);
            }
            else
            {
                // The relative text is appended as is: with the current directory "a/", going to
                // "b" gives "a/b/".
                _RemotePath = _RemotePath + GetDirectory(directory);
            }
        }
    }
}
