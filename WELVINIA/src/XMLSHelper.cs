/*
 * Static helpers for relative path arithmetic, query-string parsing, string escaping and width
 * counting, random strings, and reading, copying and encoding detection of files. The path helpers
 * share one form: directories end with '/' and have no leading '/', so GetSelfPath,
 * GetRelativePath and ConvertRelativeUrl can join results by plain concatenation. No state is kept
 * between calls. Each random string uses a fresh Random seeded from a cryptographic generator.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Mozilla.NUniversalCharDet;

namespace WELVINIA
{
    /// <summary>
    /// 公共函数：路径、文件、随机数、字符串
    /// </summary>
    public class XMLSHelper
    {
        #region 路径
        /// <summary>
        /// 应用根(相对 XMLSGlobal.Directory)：本程序没有 Web 请求可取模块，恒为空
        /// </summary>
        public static string GetRoot()
        {
            // Always empty, so GetAbsoluteFilePath adds nothing between the base directory and the
            // path.
            return string.Empty;
        }

        /// <summary>
        /// 文件所在目录(以 / 结尾，不带开头的 /)，前面加上 root
        /// news/list.xmls -> root + "news/"
        /// </summary>
        public static string GetSelfPath(string root, string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                // A null or empty file, or one without a '/', yields root alone.
                return root;
            }
            // "\news\list.xmls" is normalized to "news/list.xmls", and the text up to its last '/'
            // is kept.
            file = file.Replace('\\', '/').TrimStart('/');
            int idx = file.LastIndexOf('/');
            if (idx < 0)
            {
                return root;
            }
            return root + file.Substring(0, idx + 1);
        }

        /// <summary>
        /// 以文件所在目录解析 ../ 相对地址，返回相对根的地址
        /// news/list.xmls , ../img/a.png -> img/a.png
        /// </summary>
        public static string ConvertRelativeUrl(string file, string src)
        {
            string dir = GetSelfPath(string.Empty, file);
            // Each leading "../" removes one segment from src and one directory level from dir.
            // For "a/b/page" and "../../x", dir goes "a/b/" to "a/" to "", giving "x". Extra "../"
            // beyond the root leaves dir empty.
            while (src.StartsWith("../"))
            {
                src = src.Substring(3);
                dir = GetRelativePath(dir, 1);
            }
            return dir + src;
        }

        /// <summary>
        /// 路径所在目录向上 level 层(以 / 结尾)
        /// a/b/c.html , 1 -> a/
        /// </summary>
        public static string GetRelativePath(string path, int level)
        {
            int idx = path.LastIndexOf('/');
            // The first cut drops everything after the last '/', so level 0 returns the containing
            // directory.
            path = idx < 0 ? string.Empty : path.Substring(0, idx + 1);
            for (int i = 0; i < level && path.Length > 0; i++)
            {
                // The search starts before the trailing '/', so each pass removes one directory:
                // "a/b/" becomes "a/".
                idx = path.LastIndexOf('/', path.Length - 2 < 0 ? 0 : path.Length - 2);
                path = idx < 0 ? string.Empty : path.Substring(0, idx + 1);
            }
            return path;
        }

        /// <summary>
        /// 相对应用目录的文件路径
        /// </summary>
        public static string GetAbsoluteFilePath(string path)
        {
            // Uses XMLSGlobal.Directory when set; otherwise the application base directory as a
            // URI string. LocalPath turns the combined URI back into an operating-system path.
            string dir = XMLSGlobal.Directory ?? new Uri(AppDomain.CurrentDomain.BaseDirectory).ToString();
            return new Uri(dir + GetRoot() + path).LocalPath;
        }

        /// <summary>
        /// 解析查询字符串(可带 ?)
        /// </summary>
        public static NameValueCollection GetQueryString(string query, bool decode)
        {
            NameValueCollection list = new NameValueCollection();
            if (string.IsNullOrEmpty(query))
            {
                return list;
            }
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            foreach (string item in query.Split('&'))
            {
                if (item.Length == 0)
                {
                    continue;
                }
                // An item without '=' gets an empty value.
                int idx = item.IndexOf('=');
                string key = idx < 0 ? item : item.Substring(0, idx);
                string value = idx < 0 ? string.Empty : item.Substring(idx + 1);
                if (decode)
                {
                    key = HttpUtility.UrlDecode(key);
                    value = HttpUtility.UrlDecode(value);
                }
                // A repeated key replaces the earlier value: "?a=1&b&a=2" gives a = "2" and b =
                // "".
                list[key] = value;
            }
            return list;
        }
        #endregion

        #region 数组/字符串
        /// <summary>
        /// 重设数组大小，保留原内容
        /// </summary>
        public static Array Redim(Array array, int length)
        {
            // The new array keeps the element type. Shrinking drops trailing items, and growing
            // fills with default values.
            Array newArray = Array.CreateInstance(array.GetType().GetElementType(), length);
            Array.Copy(array, newArray, Math.Min(array.Length, length));
            return newArray;
        }

        /// <summary>
        /// 宽度(字节，全角字符算 2)内可容纳的字符数；整串都容纳时返回值大于串长
        /// </summary>
        public static int GetCharWidth(ref string value, int width)
        {
            int used = 0;
            for (int i = 0; i < value.Length; i++)
            {
                // Characters above 255 count as width 2. For "ab中" and width 3, the count reaches
                // 4 at index 2, so 2 is returned; with width 4 the whole string fits and 4, its
                // length plus one, is returned.
                used += value[i] > 255 ? 2 : 1;
                if (used > width)
                {
                    return i;
                }
            }
            return value.Length + 1;
        }

        /// <summary>
        /// 去除 HTML 标记
        /// </summary>
        public static string StripHTML(string html)
        {
            if (html == null)
            {
                return string.Empty;
            }
            // Script and style blocks are removed together with their content first; the later
            // generic tag pass would otherwise leave their code behind as text.
            string text = Regex.Replace(html, @"<(script|style)[^>]*>[\s\S]*?</\1\s*>", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<!--[\s\S]*?-->", "");
            text = Regex.Replace(text, @"<[^>]*>", "");
            // Entities are decoded only after tags are gone, so an encoded "&lt;b&gt;" survives as
            // the text "<b>".
            return HttpUtility.HtmlDecode(text);
        }

        /// <summary>
        /// XML 字符编码
        /// </summary>
        public static string ToXmlString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // '&' is replaced first so the ampersands of the entities added afterward are not
            // escaped again.
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
        #endregion

        #region 随机数
        /// <summary>
        /// 随机种子
        /// </summary>
        public static int GetRandomSeed()
        {
            byte[] bytes = new byte[4];
            new RNGCryptoServiceProvider().GetBytes(bytes);
            // Four random bytes give any int value, including negative ones.
            return BitConverter.ToInt32(bytes, 0);
        }

        static string Rnd(string chars, int length)
        {
            // Each call seeds its own Random from GetRandomSeed rather than from the clock. A
            // length of 0 gives an empty string.
            Random random = new Random(GetRandomSeed());
            StringBuilder buff = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                buff.Append(chars[random.Next(chars.Length)]);
            }
            return buff.ToString();
        }

        /// <summary>
        /// 随机数字串
        /// </summary>
        public static string RndNum(int length)
        {
            return Rnd("0123456789", length);
        }

        /// <summary>
        /// 随机字母串
        /// </summary>
        public static string RndChar(int length)
        {
            return Rnd("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", length);
        }

        /// <summary>
        /// 随机字母数字串
        /// </summary>
        public static string RndCode(int length)
        {
            return Rnd("0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", length);
        }
        #endregion

        #region 文件
        /// <summary>
        /// 按编码读取文本文件
        /// </summary>
        public static string ReadTextFile(string path, string encoding)
        {
            // The encoding is looked up by name; an unknown name makes GetEncoding throw.
            return File.ReadAllText(path, Encoding.GetEncoding(encoding));
        }

        /// <summary>
        /// 按编码保存文本文件
        /// </summary>
        public static void SaveTextFile(string path, string encoding, string value)
        {
            File.WriteAllText(path, value, Encoding.GetEncoding(encoding));
        }

        /// <summary>
        /// 复制目录(含子目录)
        /// </summary>
        public static void CopyDirectory(string fromPath, string toPath)
        {
            // The target is created even when the source is empty, and existing files of the same
            // name are overwritten. Subdirectories are copied by recursion.
            Directory.CreateDirectory(toPath);
            foreach (string file in Directory.GetFiles(fromPath))
            {
                File.Copy(file, Path.Combine(toPath, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(fromPath))
            {
                CopyDirectory(dir, Path.Combine(toPath, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// 文本文件的编码名称(BOM，否则自动检测，检测不到为 ASCII 即 utf-8)
        /// </summary>
        public static string GetTextFileEncode(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            // Byte-order marks are checked in order: UTF-8, UTF-16 little-endian, then UTF-16
            // big-endian. The whole file is read into memory for this.
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                return "utf-8";
            }
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
            {
                return "utf-16";
            }
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
            {
                return "utf-16BE";
            }
            UniversalDetector det = new UniversalDetector(null);
            det.HandleData(data, 0, data.Length);
            det.DataEnd();
            string charset = det.GetDetectedCharset();
            // Without a BOM the detector decides. When it reports nothing the result is "utf-8";
            // otherwise it is the detected name in lower case.
            return charset == null ? "utf-8" : charset.ToLower();
        }
        #endregion
    }
}
