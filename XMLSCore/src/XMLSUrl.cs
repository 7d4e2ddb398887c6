using System;
using System.Collections.Specialized;
using WELVINIA;

namespace XMLSCore
{
    /// <summary>
    /// A script address "about:ROOT?xmls=file&amp;k=v": Root is the module, File the script and
    /// Query every pair of the query string (read as the browser's BeforeNavigate2 handler does).
    /// </summary>
    public class XMLSUrl
    {
        public string Root;
        public string File;
        public NameValueCollection Query;

        public XMLSUrl(string url)
        {
            Uri uri = new Uri(url);
            this.Root = uri.AbsolutePath;
            this.Query = XMLSHelper.GetQueryString(uri.Query, true);
            this.File = this.Query["xmls"];
        }
    }
}
