/*
 * Exposes FTP operations to scripts. New reads four string attributes, builds an XMLSFtp and sets
 * it as the node's return value. Every other method first resolves the node's reference and
 * requires that object to be an XMLSFtp, so a script must create one with New and pass it back
 * before using the rest. Each operation reads its string attributes by position, resolves local
 * paths against the shell environment, and forwards to the matching XMLSFtp method. Any exception
 * from that call is reported as URLError carrying only the exception message.
 */
using System;
using XMLSCore;
using WELVINIA;
using System.Collections;

namespace XMLSTag
{
    class XMLSTagFtpMethod
    {
        /// <summary>
        /// Attributes 0 to 3 are all required and read in order; the first one that cannot be read
        /// makes the method return Error before any XMLSFtp is constructed.
        /// </summary>
        public static XMLSReturn New(XMLSShell shell, XMLSNode node)
        {
            string server;                              // ftp server 地址
            string user;                                // ftp server 帐户
            string password;                            // ftp server 密碼
            string remotePath;                          // ftp server 预设主目录
            if (!node.TryGetAttribute(shell, 0, out server)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 1, out user)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 2, out password)) { return XMLSReturn.Error; }
            if (!node.TryGetAttribute(shell, 3, out remotePath)) { return XMLSReturn.Error; }

            // The new XMLSFtp is only handed back as the return value; the other methods in this
            // class expect to receive this object as their node reference.
            node.SetReturnValue(shell, new XMLSFtp(server, user, password, remotePath));

            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Uploads a single local file; only attribute 0 is read and no remote name is passed, so
        /// where the file lands is decided inside XMLSFtp.Upload.
        /// </summary>
        public static XMLSReturn Upload(XMLSShell shell, XMLSNode node)
        {
            object value;
            // A failed reference read returns Error directly, while a reference of the wrong type
            // goes through ThrowRef with RefError; every method below except New starts with this
            // same two-step guard.
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if(!(value is XMLSFtp)){ return shell.ThrowRef(node, XMLSError.RefError); }

            XMLSFtp ftp = value as XMLSFtp;
            string local;
            if (!node.TryGetAttribute(shell, 0, out local)) { return XMLSReturn.Error; }
            // Path resolution sits outside the try block, so an exception thrown here is not
            // turned into URLError by this method.
            local = shell.Environ.GetAbsoluteFilePath(local);       // 取得实际路径
            try
            {
                ftp.Upload(local);
            }
            catch (Exception ex)
            {
                // Every exception type, including argument errors, is reported as URLError; only
                // ex.Message is kept, and the stack and exception type are dropped.
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Attribute 0 is the local path, which is resolved against the environment, and attribute
        /// 1 is the remote path; XMLSFtp.Download receives them in that order, local first.
        /// </summary>
        public static XMLSReturn Download(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string local;
            string remote;
            if (!node.TryGetAttribute(shell, 0, out local)) { return XMLSReturn.Error; }
            local = shell.Environ.GetAbsoluteFilePath(local);       // 取得实际路径
            // Unlike the local path, the remote path is passed through unchanged.
            if (!node.TryGetAttribute(shell, 1, out remote)) { return XMLSReturn.Error; }
            try
            {
                ftp.Download(local, remote);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        // 对应 ftp delete 指令
        public static XMLSReturn Delete(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string remote;
            // The remote path is passed as written, with no resolution against the local
            // environment.
            if (!node.TryGetAttribute(shell, 0, out remote)) { return XMLSReturn.Error; }

            try
            {
                ftp.Delete(remote);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        // 对应 ftp rmdir 指令
        public static XMLSReturn RemoveDirectory(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string remote;
            // Only the path is read here; whether the directory must be empty is left to
            // XMLSFtp.RemoveDirectory.
            if (!node.TryGetAttribute(shell, 0, out remote)) { return XMLSReturn.Error; }

            try
            {
                ftp.RemoveDirectory(remote);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        // 具有群组资料的档案资料列表
        public static XMLSReturn GetFileDetails(XMLSShell shell, XMLSNode node)
        {
            // Takes no attributes besides the reference.
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            try
            {
                // The result is copied into a new ArrayList, and the ArrayList(ICollection)
                // constructor throws on null, so a null result from GetFileDetails ends up as
                // URLError.
                node.SetReturnValue(shell, new ArrayList(ftp.GetFileDetails()));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }
        
        // 对应 ftp dir 指令
        public static XMLSReturn GetFileList(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string directoryPath;
            // The directory path is required here, unlike in GetDirectoryList.
            if (!node.TryGetAttribute(shell, 0, out directoryPath)) { return XMLSReturn.Error; }

            try
            {
                node.SetReturnValue(shell, new ArrayList(ftp.GetFileList(directoryPath)));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        // 对应 ftp dir 指令
        public static XMLSReturn GetDirectoryList(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            // When attribute 0 is absent, the empty string is passed on. When it is present but
            // cannot be read, the method returns Error instead of falling back.
            string directoryPath = string.Empty;        // 空为当前目录
            if (node.ContainsAttribute(0) && !node.TryGetAttribute(shell, 0, out directoryPath)) { return XMLSReturn.Error; }

            try
            {
                node.SetReturnValue(shell, new ArrayList(ftp.GetDirectoryList(directoryPath)));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        // 对应 ftp file 指令
        public static XMLSReturn FileExist(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string filePath;
            if (!node.TryGetAttribute(shell, 0, out filePath)) { return XMLSReturn.Error; }

            try
            {
                // Convert.ToInt32 turns the answer into an integer for the script; a bool result
                // gives 1 for true and 0 for false.
                node.SetReturnValue(shell, Convert.ToInt32(ftp.FileExist(filePath)));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        // 对应 ftp size 指令
        public static XMLSReturn GetFileSize(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string filePath;
            if (!node.TryGetAttribute(shell, 0, out filePath)) { return XMLSReturn.Error; }

            try
            {
                // If the size is a number beyond the Int32 range, Convert.ToInt32 throws
                // OverflowException, and the catch below reports it as URLError.
                node.SetReturnValue(shell, Convert.ToInt32(ftp.GetFileSize(filePath)));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        public static XMLSReturn DirectoryExist(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string directoryPath;
            if (!node.TryGetAttribute(shell, 0, out directoryPath)) { return XMLSReturn.Error; }

            try
            {
                // The result is converted to an integer flag the same way as in FileExist.
                node.SetReturnValue(shell, Convert.ToInt32(ftp.DirectoryExist(directoryPath)));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        public static XMLSReturn CreateDirectory(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string directoryPath;
            if (!node.TryGetAttribute(shell, 0, out directoryPath)) { return XMLSReturn.Error; }

            try
            {
                ftp.CreateDirectory(directoryPath);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        public static XMLSReturn Rename(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string oldFileName;
            if (!node.TryGetAttribute(shell, 0, out oldFileName)) { return XMLSReturn.Error; }
            string newFileName;
            // Both names are required, and the old name is read before the new one; XMLSFtp.Rename
            // receives them in that order.
            if (!node.TryGetAttribute(shell, 1, out newFileName)) { return XMLSReturn.Error; }

            try
            {
                ftp.Rename(oldFileName, newFileName);
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }

        public static XMLSReturn GotoDirectory(XMLSShell shell, XMLSNode node)
        {
            object value;
            if (!node.TryGetRef(shell, out value)) { return XMLSReturn.Error; }
            if (!(value is XMLSFtp)) { return shell.ThrowRef(node, XMLSError.RefError); }
            XMLSFtp ftp = value as XMLSFtp;

            string dirName;
            if (!node.TryGetAttribute(shell, 0, out dirName)) { return XMLSReturn.Error; }
            // The flag defaults to 0 when attribute 1 is absent; when attribute 1 is present but
            // unreadable, the method returns Error.
            int isRoot = 0;
            if (node.ContainsAttribute(1))
            {
                if (!node.TryGetAttribute(shell, 1, out isRoot)) { return XMLSReturn.Error; }
            }

            try
            {
                // Convert.ToBoolean maps 0 to false and any other integer to true, so both 1 and 2
                // select the root form.
                ftp.GotoDirectory(dirName, Convert.ToBoolean(isRoot));
            }
            catch (Exception ex)
            {
                return shell.ThrowError(node, XMLSError.URLError, ex.Message);
            }

            return XMLSReturn.Normal;
        }
    }
}
