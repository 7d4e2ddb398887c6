using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WELVINIA;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Part007
{
    [Collection("007")]
    public class BrowserElementTests
    {
        static string Page(string name)
        {
            return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "007", name)).AbsoluteUri;
        }

        [Fact]
        public void OpenLoadsPageAndElementsReadAndWrite()
        {
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxBrowser = 2;
                XMLSHtmlElement b = new XMLSHtmlElement(1);
                b.Open(Page("form.html"), 10);
                Assert.Equal("Sign up", b.GetLocationName());
                Assert.Equal(Page("form.html"), b.GetUrl());
                Assert.Equal("anna", b.GetElementById("user").GetInputValue());
                Assert.Equal(1, b.GetElementByName("city").GetSelectIndex());
                XMLSHtmlElement ps = b.GetElementsByTagName("p");
                Assert.Equal(2, ps.GetElementsLength());
                Assert.Equal("second", ps.GetAt(1).GetInnerText());
                XMLSHtmlElement h1 = b.GetElementByTagName("h1");
                Assert.Equal("Sign <b>up</b>", h1.GetInnerHtml());
                h1.SetAttribute("title", "x");
                Assert.Equal("x", h1.GetAttribute("title"));
                h1.SetOuterHtml("<h2 id=\"head\">Hi</h2>");
                Assert.Equal("Hi", b.GetElementById("head").GetOuterText());
                Assert.Contains("<h2 id=\"head\">Hi</h2>", b.GetBodyText());
                b.Close();
                Assert.Equal(0, XMLSHtmlElement.Exist(b.GetName()));
            }
        }

        [Fact]
        public void ClickSubmitsTheEditedForm()
        {
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxBrowser = 2;
                XMLSHtmlElement b = new XMLSHtmlElement("signup", 1);
                b.Open(Page("form.html"), 10);
                b.GetElementById("user").SetInputValue("bob");
                b.GetElementById("agree").SetInputChecked(true);
                Assert.True(b.GetElementById("agree").GetInputChecked());
                b.GetElementById("city").SetSelectIndex(2);
                b.GetElementById("send").Click();
                for (int i = 0; i < 100 && !b.GetUrl().Contains("done.html"); i++)
                    Thread.Sleep(50);
                Assert.Equal(Page("done.html") + "?user=bob&agree=yes&city=gz", b.GetUrl());
                Assert.Equal("thanks", b.GetElementById("msg").GetInnerText());
                b.Close();
            }
        }

        [Fact]
        public void SaveImageNextShowAndScripts()
        {
            using (BrowserHost host = new BrowserHost())
            {
                XMLSGlobal.MaxBrowser = 2;
                XMLSHtmlElement b = new XMLSHtmlElement("shot", 1);
                b.Open(Page("done.html"), 10);
                string file = Path.Combine(Path.GetTempPath(), "h007shot.jpg");
                b.SaveImage(320, 200, file, 80);
                using (Image img = Image.FromFile(file))
                    Assert.Equal(new Size(320, 200), img.Size);
                b.InsertScript("window.x = 1;");
                Assert.Equal(1, b.GetElementsByTagName("script").GetElementsLength());
                Assert.Null(b.InvokeScript("f", new object[] { 1 }));
                b.Next("continue", "about:sample?xmls=next.xmls");
                Assert.Equal("continue", host.Browsers["shot"].Next.Text);
                b.Show();
                Assert.Contains("shot", host.Shown);
                b.Close();
            }
        }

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
