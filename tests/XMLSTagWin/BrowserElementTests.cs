using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WELVINIA;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Window
{
    [Collection("AppCommand")]
    public class BrowserElementTests
    {
        static string Page(string name)
        {
            return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "XMLSTagWin", name)).AbsoluteUri;
        }

        /// <summary>
        /// A browser made and closed without being opened gives its slot back, and one opened and
        /// then closed gives it back once.
        /// </summary>
        [Fact]
        public void CloseGivesTheBrowserSlotBack()
        {
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxBrowser = 1;
                int before = XMLSHtmlElement.GetBrowserCount();
                new XMLSHtmlElement("a", 1).Close();
                Task<XMLSHtmlElement> second = Task.Run(() => new XMLSHtmlElement("b", 1));
                Assert.True(second.Wait(5000));
                second.Result.Open(Page("done.html"), 10);
                second.Result.Close();
                Assert.Equal(before, XMLSHtmlElement.GetBrowserCount());
            }
        }
    }
}
