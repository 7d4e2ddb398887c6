/*
 * Tests XMLSTask's queue by swapping XMLSTask.OnRun for a recorder that appends each url it is
 * handed to a list, and by clearing AppCommand, so queued jobs reach the recorder instead of
 * running. Each test saves the previous OnRun through Record and restores it in finally, so later
 * tests see the handler they started with.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WELVINIA;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Window
{
    /// <summary>
    /// XMLSTask's queue, with OnRun recording the urls it is handed instead of running them.
    /// </summary>
    [Collection("AppCommand")]
    public class TaskQueueTests
    {
        static List<string> Record(out XMLSTask.XMLSOnRun onRun)
        {
            List<string> urls = new List<string>();
            onRun = XMLSTask.OnRun;
            // The list is locked because OnRun may be called from worker threads while the test
            // reads the count.
            XMLSTask.OnRun = url => { lock (urls) urls.Add(url); };
            XMLSGlobal.AppCommand = null;
            return urls;
        }

        [Fact]
        public void JobsAddedInARowToOneDomainAllRun()
        {
            XMLSTask.XMLSOnRun onRun;
            List<string> urls = Record(out onRun);
            XMLSGlobal.MaxThreads = 3;
            try
            {
                // Fifty rounds of three adds to one domain; after each round the count must reach
                // round times 3, for example 9 after round 3, within about 2 seconds of polling
                // (100 waits of 20 ms).
                for (int round = 1; round <= 50; round++)
                {
                    for (int i = 0; i < 3; i++)
                        XMLSTask.Add("queue", "about:m?xmls=job" + i + ".xmls");
                    for (int wait = 0; wait < 100 && urls.Count < round * 3; wait++)
                        Thread.Sleep(20);
                    Assert.Equal(round * 3, urls.Count);
                }
            }
            finally
            {
                XMLSTask.OnRun = onRun;
            }
        }

        [Fact]
        public void AssemblyAddTaskQueuesItsPathAsTaskAddDoes()
        {
            ScriptRunner runner = new ScriptRunner("xmlstask", "m", () => new XMLSScriptExtend());
            // Both tags get path "?xmls=job.xmls", and each is expected to queue the same url
            // "about:m?xmls=job.xmls".
            File.WriteAllText(runner.Module + "add.xmls", "<function ref=\"main\">\n"
                + "    <assembly.addTask path=\"?xmls=job.xmls\"/>\n    <task.add path=\"?xmls=job.xmls\"/>\n</function>");
            File.WriteAllText(runner.Module + "none.xmls", "<function ref=\"main\">\n    <assembly.addTask/>\n</function>");
            XMLSTask.XMLSOnRun onRun;
            List<string> urls = Record(out onRun);
            XMLSGlobal.MaxThreads = 1;
            try
            {
                Assert.Equal("", runner.Run("add.xmls"));
                for (int wait = 0; wait < 100 && urls.Count < 2; wait++)
                    Thread.Sleep(20);
                Assert.Equal(new[] { "about:m?xmls=job.xmls", "about:m?xmls=job.xmls" }, urls);
                // With no path attribute, the run's output contains the not-found text naming
                // path.
                Assert.Contains("Not found: (\r\npath?=)", runner.Run("none.xmls"));
            }
            finally
            {
                XMLSTask.OnRun = onRun;
            }
        }
    }
}
