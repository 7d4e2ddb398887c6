/*
 * AppCommand codes that XMLSWebRequest (in XMLSTagWindow.cs) and XMLSTask send; the values are fixed by
 * Program.AppCommand's switch: 4 adds a row to the task window (the first argument is the row's
 * icon, 3 for a download), 5 updates the row's status text, 6 removes the row.
 */
namespace XMLSTag
{
    public enum XMLSCoreCommand
    {
        AddTask = 4,
        UpdateTask = 5,
        RemoveTask = 6,
    }

    public enum XMLSTagWindowCommand
    {
        DownloadIcon = 3,
    }
}
