using System.Threading;
using WELVINIA;
using XMLSTag;
using Xunit;

namespace Welneza.Tests.Part007
{
    [Collection("007")]
    public class TaskQueueTests
    {
        [Fact]
        public void JobsAddedInARowToOneDomainAllRun()
        {
            int ran = 0;
            XMLSTask.XMLSOnRun onRun = XMLSTask.OnRun;
            var command = XMLSGlobal.AppCommand;
            int threads = XMLSGlobal.MaxThreads;
            XMLSTask.OnRun = url => Interlocked.Increment(ref ran);
            XMLSGlobal.AppCommand = null;
            XMLSGlobal.MaxThreads = 3;
            try
            {
                for (int round = 1; round <= 50; round++)
                {
                    for (int i = 0; i < 3; i++)
                        XMLSTask.Add("queue", "about:m?xmls=job" + i + ".xmls");
                    for (int wait = 0; wait < 100 && ran < round * 3; wait++)
                        Thread.Sleep(20);
                    Assert.Equal(round * 3, ran);
                }
            }
            finally
            {
                XMLSTask.OnRun = onRun;
                XMLSGlobal.AppCommand = command;
                XMLSGlobal.MaxThreads = threads;
            }
        }
    }
}
