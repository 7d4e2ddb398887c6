/*
 * Implements script methods over maps held as Hashtables: building one from text, reading,
 * writing, merging and HTML-encoding entries, running a script body per entry, and moving maps to
 * and from XML files and strings. Methods that act on an existing map first fetch the node's
 * referenced variable with TryGetRef and reject anything but a Hashtable through ThrowRef. They
 * then read positional attributes and change that Hashtable in place. File methods share one
 * layout: a map root of item elements, whose name attribute is the key and whose text is the
 * value. Outside debug mode, parsed maps are cached in HttpRuntime.Cache by file path, and writers
 * clear that entry.
 */
using System;
using System.Text;
using System.Collections;
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    class XMLSTagMapMethod
    {
        /// <summary>
        /// Without an argument the result is an empty map. Otherwise the text is split into pairs
        /// on '|' and each pair on ':', keeping only the first two parts. "a:1|b:2|c" gives {a:"1",
        /// b:"2"}, dropping "c" because it has no colon, and "t:10:30" stores only "10". Later
        /// duplicate keys overwrite earlier ones, and every value is a string.
        /// </summary>
        public static XMLSReturn New(XMLSShell shell, XMLSNode node)
        {
            if (!node.ContainsAttribute(0))
            {
                node.SetReturnValue(shell, new Hashtable());
            }
            else
            {
                string param;
                if(!node.TryGetAttribute(shell,0,out param))
                {
                    return XMLSReturn.Error;
                }

                Hashtable value = new Hashtable();
                foreach (string i in param.Split('|'))
                {
                    string[] d = i.Split(':');
                    if (d.Length > 1)
                    {
                        value[d[0]] = d[1];
                    }
                }
                node.SetReturnValue(shell, value);
            }            

            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Reads one entry by key; a missing key gives null. The same handler serves typed getters:
        /// method code 12 converts the value to double and code 13 to DateTime. A null value skips
        /// conversion, so a missing key stays null. A failed conversion, e.g. "abc" under code 12,
        /// raises TypeNotMatch on attribute 0 instead of returning a value.
        /// </summary>
        public static XMLSReturn Get(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            
            //参数解析
            string param;
            if (!node.TryGetAttribute(shell, 0, out param))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            object value = instance[param];
            try
            {
                //getNumber, getDatetime
                if (value != null && node.MethodCode == 12) value = Convert.ToDouble(value);
                if (value != null && node.MethodCode == 13) value = Convert.ToDateTime(value);
            }
            catch
            {
                return shell.ThrowError(node, XMLSError.TypeNotMatch, 0);
            }
            node.SetReturnValue(shell, value);
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Replaces the value under the given key with its MD5 hash, an uppercase hex string from
        /// FormsAuthentication.HashPasswordForStoringInConfigFile. The value is first turned into
        /// text with Convert.ToString. A missing key leaves the map unchanged, no return value is
        /// set, and calling it twice hashes the hash.
        /// </summary>
        public static XMLSReturn Md5(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            if (instance.ContainsKey(param0))
            {
                instance[param0] = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(Convert.ToString(instance[param0]), "MD5");
            }
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Runs the node's script body once per selected entry and concatenates the format output
        /// of every run into the returned string.
        /// </summary>
        public static XMLSReturn List(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            Hashtable instance = (Hashtable)varObject;

            //format
            object param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            XMLSTextFormat format;
            // Attribute 0 may already hold a parsed XMLSTextFormat; any other value is converted
            // to text and parsed into a new format on each call.
            if (param0 is XMLSTextFormat)
            {
                format = (XMLSTextFormat)param0;
            }
            else
            {
                format= new XMLSTextFormat(Convert.ToString(param0));
            }

            //list
            string list;
            if (!node.TryGetAttribute(shell, 1, out list))
            {
                return XMLSReturn.Error;
            }
            //value
            string value = null;
            // Attributes 2 and 3 are optional names of script variables that receive each entry's
            // value and key. When one is absent, that variable is not set.
            if(node.ContainsAttribute(2) && !node.TryGetAttribute(shell, 2, out value))
            {
                return XMLSReturn.Error;
            }
            //key
            string key = null;
            if (node.ContainsAttribute(3) && !node.TryGetAttribute(shell, 3, out key))
            {
                return XMLSReturn.Error;
            }

            StringBuilder builder = new StringBuilder();
            // With "*", every entry is visited in Hashtable order, which is unspecified. The
            // script body must not add, remove or reassign entries of this same map meanwhile,
            // because changing a Hashtable during foreach makes the enumerator throw.
            if (list == "*")
            {
                //遍历整个列表
                foreach (DictionaryEntry i in instance)
                {
                    //设置变量
                    if (key != null)
                    {
                        shell.SetVarObject(key, 270, i.Key);
                    }
                    if (value != null)
                    {
                        shell.SetVarObject(value, 270, i.Value);
                    }
                    //解析脚本内容
                    XMLSReturn result = shell.Script.Parse(shell, node);
                    // A Break result ends the loop and still returns the text built so far. Any
                    // result other than Normal or Break is passed up at once, without setting a
                    // return value.
                    if (result == XMLSReturn.Break)
                    {
                        break;
                    }
                    else if (result == XMLSReturn.Normal)
                    {
                        //解格式
                        result = format.Parse(shell, node, builder);
                        if (result != XMLSReturn.Normal)
                        {
                            return result;
                        }
                        continue;
                    }
                    else
                    {
                        return result;
                    }
                }
            }
            else
            {
                //遍历列表
                foreach (string i in list.Split('|'))
                {
                    if (key != null)
                    {
                        shell.SetVarObject(key, 270, i);
                    }
                    if (value != null)
                    {
                        shell.SetVarObject(value, 270, instance[i]);
                    }
                    XMLSReturn result = shell.Script.Parse(shell, node);
                    if (result == XMLSReturn.Break)
                    {
                        break;
                    }
                    else if (result == XMLSReturn.Normal)
                    {
                        result = format.Parse(shell, node, builder);
                        if (result != XMLSReturn.Normal)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        return result;
                    }
                }
            }

            //设置返回值
            node.SetReturnValue(shell, builder.ToString());
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Assigns through the indexer, so an existing key is overwritten and a new one added. The
        /// value keeps whatever type attribute 1 produced, unlike New, which stores strings.
        /// </summary>
        public static XMLSReturn Set(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            object param1;
            if (!node.TryGetAttribute(shell, 1, out param1))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            instance[param0] = param1;
            return XMLSReturn.Normal;
        }

        public static XMLSReturn Remove(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            // Removing a key that is not present does nothing.
            instance.Remove(param0);
            return XMLSReturn.Normal;
        }

        public static XMLSReturn Count(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            // The count is returned as an int.
            node.SetReturnValue(shell, ((Hashtable)varObject).Count);
            return XMLSReturn.Normal;
        }

        public static XMLSReturn Clear(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            ((Hashtable)varObject).Clear();
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Copies every entry of the map in attribute 0 into the referenced map. The optional
        /// attribute 1 defaults to 0, which keeps existing keys; any other value overwrites them.
        /// With target {a:1} and source {a:2, b:3}, flag 0 gives {a:1, b:3} and flag 1 gives {a:2,
        /// b:3}. Values are copied as references, not cloned.
        /// </summary>
        public static XMLSReturn Merge(XMLSShell shell, XMLSNode node)
        {
            //引用
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            object param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            if (!(param0 is Hashtable))
            {
                // A non-map argument is reported against attribute 0.
                return shell.ThrowError(node, XMLSError.TypeNotMatch, 0);
            }
            int param1 = 0;
            if (node.ContainsAttribute(1) && !node.TryGetAttribute(shell, 1, out param1))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            Hashtable map = (Hashtable)param0;
            foreach (DictionaryEntry i in map)
            {
                if (param1 == 0)
                {
                    if (!instance.ContainsKey(i.Key))
                    {
                        instance[i.Key] = i.Value;
                    }
                }
                else
                {
                    instance[i.Key] = i.Value;
                }
            }
            return XMLSReturn.Normal;
        }

        public static XMLSReturn Add(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            object param1;
            if (!node.TryGetAttribute(shell, 1, out param1))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            // Unlike Set, Hashtable.Add throws ArgumentException when the key already exists, and
            // that exception is not caught here.
            instance.Add(param0, param1);
            return XMLSReturn.Normal;
        }

        public static XMLSReturn HtmlEncode(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            // The attribute lists keys separated by '|'. Each key present has its value replaced
            // by the HTML-encoded text, and absent keys are skipped. Convert.ToString turns a null
            // value into an empty string, so the stored value becomes a string whatever its type
            // was. Encoding twice escapes again: "&" becomes "&amp;" and then "&amp;amp;".
            foreach (string i in param0.Split('|'))
            {
                if (instance.ContainsKey(i))
                {
                    instance[i] = System.Web.HttpUtility.HtmlEncode(Convert.ToString(instance[i]));
                }
            }
            return XMLSReturn.Normal;
        }

        public static XMLSReturn HtmlDecode(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }

            Hashtable instance = (Hashtable)varObject;
            // Reverses HtmlEncode with HttpUtility.HtmlDecode over the same '|'-separated key
            // list, likewise storing strings and skipping absent keys.
            foreach (string i in param0.Split('|'))
            {
                if (instance.ContainsKey(i))
                {
                    instance[i] = System.Web.HttpUtility.HtmlDecode(Convert.ToString(instance[i]));
                }
            }
            return XMLSReturn.Normal;
        }
        #region Global

        /// <summary>
        /// 载入全局数据
        /// </summary>
        public static XMLSReturn LoadGlobal(XMLSShell shell, XMLSNode node)
        {
            //声明数据
            Hashtable map = null;

            //获取文件路径
            string file = shell.Environ.GetAbsoluteFilePath("/data/global.xml");

            //非debug状态，从缓存中取出
            if (!XMLSGlobal.Debug)
            {
                // Outside debug mode the map comes from the shared cache, keyed by the resolved
                // file path. In debug mode the file is reparsed on every call, so edits show at
                // once.
                map = (Hashtable)System.Web.HttpRuntime.Cache[file];
            }

            //缓存无额外数据，读取文件
            if (map == null)
            {
                map = new Hashtable();
                try
                {
                    //读取文件
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(file))
                    {
                        reader.MoveToContent();
                        // Each item element under the root is read in turn: its name attribute
                        // becomes the key and ReadString gives its text as the value. With no item
                        // elements the map stays empty. Hashtable.Add throws on a duplicate name
                        // or a missing name attribute (a null key), and the catch then reports an
                        // error without caching anything.
                        if (reader.ReadToDescendant("item"))
                        do
                        {
                            map.Add(
                                reader.GetAttribute("name"),
                                reader.ReadString()
                                );
                        } while (reader.ReadToNextSibling("item"));
                    }
                }
                catch (Exception e)
                {
                    // The value ThrowError returns is discarded, and Error is returned either way.
                    shell.ThrowError(node, XMLSError.Exception, e.Message);
                    return XMLSReturn.Error;
                }
                //如果不是debug状态，存储到缓存
                if (!XMLSGlobal.Debug)
                {
                    // The entry has no absolute expiry and a five-minute sliding window, so it
                    // stays cached as long as it is read at least every five minutes.
                    System.Web.HttpRuntime.Cache.Insert(
                        file,
                        map,
                        null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(5)
                        );
                }
            }

            //设置返回值(缓存中的数据各请求共用，返回副本)
            node.SetReturnValue(shell, map.Clone());
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// 获取全局数据
        /// </summary>
        public static XMLSReturn GetGlobal(XMLSShell shell, XMLSNode node)
        {
            //参数解析
            string param0;
            // Only the value for this key is returned, or null when the key is absent. The cached
            // map is read directly rather than cloned, since nothing here changes it.
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }

            //声明数据
            Hashtable map = null;

            //获取文件路径
            string file = (new Uri(XMLSGlobal.Directory + shell.Environ.ROOT+ "/data/global.xml")).LocalPath;

            //非debug状态，从缓存中取出
            if (!XMLSGlobal.Debug)
            {
                // This path is built from XMLSGlobal.Directory and ROOT through Uri.LocalPath
                // rather than GetAbsoluteFilePath. It shares a cache entry with LoadGlobal and
                // SaveGlobal only when both routes yield the identical string.
                map = (Hashtable)System.Web.HttpRuntime.Cache[file];
            }

            //缓存无额外数据，读取文件
            if (map == null)
            {
                map = new Hashtable();
                try
                {
                    //读取文件
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(file))
                    {
                        reader.MoveToContent();
                        if (reader.ReadToDescendant("item"))
                        do
                        {
                            map.Add(
                                reader.GetAttribute("name"),
                                reader.ReadString()
                                );
                        } while (reader.ReadToNextSibling("item"));
                    }
                }
                catch (Exception e)
                {
                    shell.ThrowError(node, XMLSError.Exception, e.Message);
                    return XMLSReturn.Error;
                }
                //如果不是debug状态，存储到缓存
                if (!XMLSGlobal.Debug)
                {
                    System.Web.HttpRuntime.Cache.Insert(
                        file,
                        map,
                        null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(5)
                        );
                }
            }

            //读取值
            node.SetReturnValue(shell, map[param0]);
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Writes the referenced map over the global data file, replacing its whole contents with
        /// exactly the entries of that map.
        /// </summary>
        public static XMLSReturn SaveGlobal(XMLSShell shell, XMLSNode node)
        {
            //参数解析
            object varObject;
            if (!node.TryGetRef(shell,out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            Hashtable map = varObject as Hashtable;

            //获取文件路径
            string file = shell.Environ.GetAbsoluteFilePath("/data/global.xml");

            if (!XMLSGlobal.Debug)
            {
                // Removing the cache entry first makes the next LoadGlobal reparse the file
                // instead of serving the old map.
                System.Web.HttpRuntime.Cache.Remove(file);
            }
            try
            {
                // A null encoding makes XmlTextWriter write UTF-8. Keys go out via ToString and
                // values via Convert.ToString, so a null value is written as empty text, and every
                // value is read back later as a string.
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(file, null);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument();
                writer.WriteStartElement("map");
                foreach (DictionaryEntry i in map)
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
            catch (Exception e)
            {
                shell.ThrowError(node, XMLSError.Exception, e.Message);
                return XMLSReturn.Error;
            }
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// 保存全局数据
        /// </summary>
        public static XMLSReturn SetGlobal(XMLSShell shell, XMLSNode node)
        {
            //声明数据
            Hashtable map = null;

            //参数解析
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            string param1;
            if (!node.TryGetAttribute(shell, 1, out param1))
            {
                return XMLSReturn.Error;
            }

            //获取文件路径
            string file = (new Uri(XMLSGlobal.Directory + shell.Environ.ROOT + "/data/global.xml")).LocalPath;

            //非debug状态，从缓存中取出
            if (!XMLSGlobal.Debug)
            {
                //先从缓存取出数据
                map = (Hashtable)System.Web.HttpRuntime.Cache[file];
                //移除缓存中的数据
                System.Web.HttpRuntime.Cache.Remove(file);
            }
            // Outside debug mode, the cached map was taken out of the cache above, so this call
            // changes that object in place and leaves the cache empty; the next load rereads the
            // file written here. If nothing was cached, the file is parsed first. A missing or
            // malformed file ends the call with an error before anything is written.
            try
            {
                //缓存无额外数据，读取文件
                if (map == null)
                {
                    map = new Hashtable();

                    //读取文件
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(file))
                    {
                        reader.MoveToContent();
                        if (reader.ReadToDescendant("item"))
                        do
                        {
                            map.Add(
                                reader.GetAttribute("name"),
                                reader.ReadString()
                                );
                        } while (reader.ReadToNextSibling("item"));
                    }
                }
                //修改值
                map[param0] = param1;

                //保存数据
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(file, null);
                // The whole map is rewritten, not just the changed item: with items a and b on
                // disk, setting "title" to "Home" writes a, b and title, in Hashtable order.
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument();
                writer.WriteStartElement("map");
                foreach (DictionaryEntry i in map)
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
            catch (Exception e)
            {
                shell.ThrowError(node, XMLSError.Exception, e.Message);
                return XMLSReturn.Error;
            }
            return XMLSReturn.Normal;
        }

        #endregion
        /// <summary>
        /// Uses the same cache-then-parse steps as LoadGlobal, but for the path in attribute 0,
        /// resolved with GetAbsoluteFilePath. That resolved path is the cache key Save clears.
        /// </summary>
        public static XMLSReturn Load(XMLSShell shell, XMLSNode node)
        {
            //参数处理
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }

            //声明数据
            Hashtable map = null;
            param0 = shell.Environ.GetAbsoluteFilePath(param0);

            //非debug状态，从缓存中取出
            if (!XMLSGlobal.Debug)
            {
                map = (Hashtable)System.Web.HttpRuntime.Cache[param0];
            }
            
            //缓存无额外数据
            if (map == null)
            {
                map = new Hashtable();
                try
                {
                    //读取文件
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(param0))
                    {
                        reader.MoveToContent();
                        if (reader.ReadToDescendant("item"))
                        do
                        {
                            map.Add(
                                reader.GetAttribute("name"),
                                reader.ReadString()
                                );
                        } while (reader.ReadToNextSibling("item"));
                    }
                }
                catch (Exception e)
                {
                    shell.ThrowError(node, XMLSError.Exception, e.Message);
                    return XMLSReturn.Error;
                }
                //如果不是debug状态，存储到缓存
                if (!XMLSGlobal.Debug)
                {
                    System.Web.HttpRuntime.Cache.Insert(
                        param0,
                        map,
                        null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMinutes(5)
                        );
                }
            }

            //设置返回值(缓存中的数据各请求共用，返回副本)
            node.SetReturnValue(shell, map.Clone());
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Parses map XML supplied as text rather than a file, without caching, and returns the
        /// newly built map directly with no copy.
        /// </summary>
        public static XMLSReturn LoadXml(XMLSShell shell, XMLSNode node)
        {
            //参数处理
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            //读取XML文本
            System.IO.StringReader reader = new System.IO.StringReader(param0);
            //声明存储映射
            Hashtable map = new Hashtable();
            try
            {
                //读取文件
                System.Xml.XmlTextReader xml = new System.Xml.XmlTextReader(reader);
                // With XmlResolver set to null, external resources referenced from the text, such
                // as a DTD, are not fetched.
                xml.XmlResolver = null;
                xml.MoveToContent();
                if (xml.ReadToDescendant("item"))
                do
                {
                    // As in the file loaders, a duplicate or missing name attribute makes Add
                    // throw, and the whole call ends with an error and no return value.
                    map.Add(
                        xml.GetAttribute("name"),
                        xml.ReadString()
                        );
                } while (xml.ReadToNextSibling("item"));
            }
            catch (Exception e)
            {
                shell.ThrowError(node, XMLSError.Exception, e.Message);
                return XMLSReturn.Error;
            }
            //设置返回值
            node.SetReturnValue(shell, map);
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Builds the same map/item layout as a single string, without an XML declaration or
        /// indentation, passing keys and values through XMLSHelper.ToXmlString before insertion.
        /// This is the shape LoadXml reads, and an empty map gives "&lt;map&gt;&lt;/map&gt;".
        /// </summary>
        public static XMLSReturn ToString(XMLSShell shell, XMLSNode node)
        {
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            Hashtable instance = (Hashtable)varObject;

            StringBuilder builder = new StringBuilder();
            builder.Append("<map>");
            foreach (DictionaryEntry i in instance)
            {
                builder.AppendFormat("<item name=\"{0}\">{1}</item>",
                    XMLSHelper.ToXmlString(Convert.ToString(i.Key)),
                    XMLSHelper.ToXmlString(Convert.ToString(i.Value))
                    );
            }
            builder.Append("</map>");
            node.SetReturnValue(shell, builder.ToString());
            return XMLSReturn.Normal;
        }

        /// <summary>
        /// Writes the referenced map to the file named in attribute 0, in the layout Load reads. It
        /// first removes that path's cache entry so the next Load reparses the file. Errors opening
        /// or writing the file become an Exception script error.
        /// </summary>
        public static XMLSReturn Save(XMLSShell shell, XMLSNode node)
        {
            //参数解析
            object varObject;
            if (!node.TryGetRef(shell, out varObject))
            {
                return XMLSReturn.Error;
            }
            if (!(varObject is Hashtable))
            {
                return shell.ThrowRef(node, XMLSError.TypeNotMatch);
            }
            Hashtable instance = varObject as Hashtable;

            //参数处理
            string param0;
            if (!node.TryGetAttribute(shell, 0, out param0))
            {
                return XMLSReturn.Error;
            }
            
            param0 = shell.Environ.GetAbsoluteFilePath(param0);

            if (!XMLSGlobal.Debug)
            {
                System.Web.HttpRuntime.Cache.Remove(param0);
            }
            try
            {
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(param0, null);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument();
                writer.WriteStartElement("map");
                foreach (DictionaryEntry i in instance)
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
            catch (Exception e)
            {
                shell.ThrowError(node, XMLSError.Exception, e.Message);
                return XMLSReturn.Error;
            }
            return XMLSReturn.Normal;
        }
    }
}
