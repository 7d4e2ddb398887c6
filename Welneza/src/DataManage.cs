/*
 * Rebuilds two combined navigation files, _start.xml and _attach.xml, in the executable's folder
 * from every module subfolder of the engine directory. For each subfolder it loads data\start.xml
 * and data\attach.xml and rewrites their link and icon attributes into absolute form. It then
 * appends the children of each document's root under one shared <tree> element. AutoUpdate
 * rebuilds only when either output file is missing, so later changes to module data take effect
 * only after an explicit Update call.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using WELVINIA;

namespace Welneza
{
    static class DataManage
    {
        public static void Update()
        {
            StringBuilder start = new StringBuilder();
            start.Append("<tree>");
            StringBuilder attach = new StringBuilder();
            attach.Append("<tree>");

            DirectoryInfo dir = new DirectoryInfo(new Uri(XMLSGlobal.Directory).LocalPath);
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                // A module that lacks one of the files, or whose file fails to load, returns null,
                // and Append(null) adds nothing; the module is simply skipped.
                start.Append(GetNode(d, @"\data\start.xml"));
                attach.Append(GetNode(d, @"\data\attach.xml"));
            }

            start.Append("</tree>");
            attach.Append("</tree>");

            XMLSHelper.SaveTextFile(AppDomain.CurrentDomain.BaseDirectory + "_start.xml", "UTF-8", start.ToString());
            XMLSHelper.SaveTextFile(AppDomain.CurrentDomain.BaseDirectory + "_attach.xml", "UTF-8", attach.ToString());
        }

        public static void AutoUpdate()
        {
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "_start.xml") ||
              !File.Exists(AppDomain.CurrentDomain.BaseDirectory + "_attach.xml"))
            {
                Update();
            }
        }

        private static string GetNode(DirectoryInfo dir, string file)
        {
            string path = dir.FullName + file;
            try
            {
                XmlDocument xml = new XmlDocument();
                // With the resolver cleared, the document is loaded without fetching any external
                // DTD or entity.
                xml.XmlResolver = null;
                xml.Load(path);
                MakeAbsolute(dir, xml.DocumentElement);

                // InnerXml drops the module's own root element and keeps only its children, so
                // they nest directly under the shared <tree>.
                return xml.DocumentElement.InnerXml;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Walks the elements of the tree recursively and rewrites each link and icon relative to
        /// the module folder dir.
        /// </summary>
        private static void MakeAbsolute(DirectoryInfo dir, XmlNode root)
        {
            foreach (XmlElement node in root.SelectNodes("*"))
            {
                //link=?f.html转换成绝对地址 link=c:\***\f.html
                string link = node.GetAttribute("link");
                if (link.StartsWith("?"))
                {
                    // In a folder named "news", the link "?f.html" becomes "about:news?f.html".
                    link = "about:" + dir.Name + link;
                    node.SetAttribute("link", link);
                }
                else if (!link.StartsWith("http://") && !link.StartsWith("https://"))
                {
                    // FullName has no trailing separator, so the link is expected to start with a
                    // backslash: "\page.html" becomes "C:\app\news\page.html". A missing attribute
                    // reads as "" and becomes just the folder path.
                    link = dir.FullName + link;
                    node.SetAttribute("link", link);
                }

                //如果有孩子节点递归
                if (node.HasChildNodes)
                {
                    MakeAbsolute(dir, node);
                }

                //模组文件夹的图标绝对路径
                string icon = node.GetAttribute("icon");
                if (icon != "")
                {
                    // Icons get the same folder prefix, so they also need a leading backslash.
                    icon = dir.FullName + icon;
                    node.SetAttribute("icon", icon);
                }
            }
        }
    }
}
