/*
 * Holds a flat key-to-value table that is read from and written to an XML file of item elements,
 * each keyed by its name attribute. The constructor fills the public Hashtable from the file, and
 * GetValue and SetValue work on it in memory. Nothing reaches disk until Save rewrites the whole
 * table. GetKeyValue reads one key from a file without keeping an instance.
 */
using System;
using System.Collections;
using System.Xml;

namespace WELVINIA
{
    /// <summary>
    /// 键值映射文件，格式与 map 标签相同：
    /// &lt;map&gt;&lt;item name="key"&gt;value&lt;/item&gt;...&lt;/map&gt;
    /// </summary>
    public class XMLSXmlMap
    {
        /// <summary>
        /// Replaced by the constructor's Load result. Values read from a file are strings, but
        /// SetValue can store any object.
        /// </summary>
        public Hashtable Map = new Hashtable();

        public XMLSXmlMap(string path)
        {
            Map = Load(path);
        }

        public object GetValue(string key)
        {
            return Map[key];
        }

        public void SetValue(string key, object value)
        {
            Map[key] = value;
        }

        public void Save(string path)
        {
            // A null encoding makes the writer use UTF-8. Entries come out in the Hashtable's
            // enumeration order, not file order. Each value is written as text through
            // Convert.ToString, so a null value becomes an empty element.
            XmlTextWriter writer = new XmlTextWriter(path, null);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartDocument();
            writer.WriteStartElement("map");
            foreach (DictionaryEntry i in Map)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("name", i.Key.ToString());
                writer.WriteString(Convert.ToString(i.Value));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// 读取映射文件中一个键的值，没有该键返回 null
        /// </summary>
        public static string GetKeyValue(string path, string key)
        {
            // Parses the entire file on every call.
            return (string)Load(path)[key];
        }

        static Hashtable Load(string path)
        {
            Hashtable map = new Hashtable();
            using (XmlReader reader = XmlReader.Create(path))
            {
                // MoveToContent skips the declaration to the root element. ReadToDescendant finds
                // the first item below it, and ReadToNextSibling walks the items at that same
                // level. A repeated name keeps the last value.
                reader.MoveToContent();
                if (reader.ReadToDescendant("item"))
                {
                    do
                    {
                        map[reader.GetAttribute("name")] = reader.ReadString();
                    } while (reader.ReadToNextSibling("item"));
                }
            }
            return map;
        }
    }
}
