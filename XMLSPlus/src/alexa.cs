using WELVINIA;
using XMLSCore;
using System;
using System.IO;
using System.Net;
using System.Text;
using XMLSTag;

namespace XMLSPlus
{
    public class alexa : XMLSTag.XMLSIPlus
    {

        public String[] Parameters
        {
            get { return new string[] { "value" }; }
        }

        public string MethodName { get; set; }
        public string Root { get; set; }
        public int ReturnCode
        {
            get { return 280; }
        }

        public XMLSReturn Execute(XMLSShell shell, XMLSNode node)
        {
            string url;
            // If the first attribute can't be read, the call ends with EmptyArgument and no return
            // value is set on the node.
            if (!(node.TryGetAttribute(shell, 0, out url)))
                return XMLSReturn.EmptyArgument;

            if (url.StartsWith("http://"))
                url = url.Substring(7);
            else if (url.StartsWith("https://"))
                url = url.Substring(8);

            node.SetReturnValue(shell, getAlexa(url));
            return XMLSReturn.Ok;
        }

        public static int getAlexa(string strUrl)
        {    
            try
            {
                // The address is appended to the query string without escaping.
                strUrl = "http://data.alexa.com/data?cli=10&dat=snba&url=" + strUrl;

                StreamReader sr;
                Stream resStream;
                string res = "";

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                // On a status other than OK, res stays empty, no tag is found and the method
                // returns 0.
                if (response.StatusDescription.ToUpper() == "OK")
                {
                    resStream = response.GetResponseStream();
                    sr = new StreamReader(resStream, Encoding.UTF8);
                    res = sr.ReadToEnd();
                }
                response.Close();

                string startTag = "<REACH RANK=\"";
                int index1 = res.IndexOf(startTag);
                string rank = "";
                if (index1 > -1)
                {
                    int index2 = res.IndexOf("/>", index1);
                    if (index2 > 0)
                    {
                        // The length drops the closing quote before "/>" and commas are removed;
                        // for example, <REACH RANK="1,234"/> at index 0 gives 19-0-13-1 = 5
                        // characters, "1,234", which becomes 1234.
                        rank = res.Substring(index1 + startTag.Length, (index2 - index1) - startTag.Length - 1).Replace(",", "");
                        try
                        {
                            return Convert.ToInt32(rank);
                        }
                        catch
                        {
                            return 0;
                        }
                    }
                }
            }
            catch 
            { 
                
            }

            return 0;
        }

        /// <summary>
        /// 获取两个特征字符串之间子字符串
        /// </summary>
        /// <param name="sstr">被截取的字符串</param>
        /// <param name="s">开始判断字符串</param>
        /// <param name="e">结束判断字符串</param>
        /// <returns>返回获取的子字符串</returns>
        public static string strForm2S(string sstr, string s, string e)
        {
            string str;
            int start;
            int end;
            str = "";
            start = sstr.IndexOf(s, 0);
            if (start >= 0)
            {
                // The end marker is searched from the start marker's position, and if either
                // marker is absent the result is an empty string.
                end = sstr.IndexOf(e, start);
                if (end >= 0)
                {
                    str = sstr.Substring(start + s.Length, end - start - s.Length);
                }
            }
            return str;
        }  
       
    }
}
