/*
 * Stand-in for the SHDocVw interop assembly (the COM interface of the IE WebBrowser control that
 * WebBrowser.ActiveXInstance hands out on Windows). It holds the WebBrowser events the code hooks,
 * BeforeNavigate2, NavigateComplete2 and NewWindow3, with their delegates. Nothing on Mono hands
 * out such an object: Mono's WebBrowser.ActiveXInstance throws NotSupportedException.
 */
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    public interface WebBrowser
    {
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
    }
}
