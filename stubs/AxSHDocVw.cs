/*
 * Stand-in for the AxSHDocVw interop assembly (the Windows Forms wrapper of the IE WebBrowser
 * ActiveX control), which does not exist outside Windows. It holds only the event types the code
 * uses: NewWindow2, ProgressChange and StatusTextChange. XMLSControls.WebBrowserEx raises them.
 */
namespace AxSHDocVw
{
    public delegate void DWebBrowserEvents2_NewWindow2EventHandler(object sender, DWebBrowserEvents2_NewWindow2Event e);
    public delegate void DWebBrowserEvents2_ProgressChangeEventHandler(object sender, DWebBrowserEvents2_ProgressChangeEvent e);
    public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(object sender, DWebBrowserEvents2_StatusTextChangeEvent e);

    public class DWebBrowserEvents2_NewWindow2Event
    {
        public bool cancel;
    }

    public class DWebBrowserEvents2_ProgressChangeEvent
    {
    }

    public class DWebBrowserEvents2_StatusTextChangeEvent
    {
        public string text;

        public DWebBrowserEvents2_StatusTextChangeEvent(string text)
        {
            this.text = text;
        }
    }
}
