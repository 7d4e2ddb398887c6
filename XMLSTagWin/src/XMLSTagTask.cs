/*
 * Turns Task script calls into job operations on XMLSTask: queuing a script path under a domain,
 * setting a delayed completion script, adding a timed script, and stopping a domain. GetMethodCode
 * turns a method name into a code, GetParameters gives that code's attribute names in index order,
 * and Parse dispatches on node.MethodCode to the matching handler. Each handler reads its
 * attributes by index, builds the domain from shell.Environ.ROOT, resolves the path with
 * GetAbsoluteWebPath and makes one XMLSTask call.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagTask
    {
        #region 核心方法

        /// <summary>
        /// Any code outside 1 to 4, including 0, which GetMethodCode never issues here, falls
        /// through to returning 0 converted to XMLSReturn.
        /// </summary>
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            switch (node.MethodCode)
            {
                case 1:
                    return AddQueue(shell, node);
                case 2:
                    return SetQueueComplete(shell, node);
                case 3:
                    return AddTimer(shell, node);
                case 4:
                    return Stop(shell, node);
            }
            return 0;
        }

        #endregion

        #region 方法

        /// <summary>
        ///<Task.add path="" domain="root:extend" />
        /// </summary>
        public static XMLSReturn AddQueue(XMLSShell shell, XMLSNode node)
        {
            string path;
            // Path is attribute 0 and required. Every failed read returns INVALID before XMLSTask
            // is called, so a bad call never half registers a job.
            if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.INVALID;
            // The domain always starts at ROOT, and an optional domain attribute is appended after
            // a colon, so a ROOT of "R" and a domain of "x" give "R:x".
            string domain = shell.Environ.ROOT;
            if (node.ContainsAttribute(1))
            {
                string temp;
                if (!node.TryGetAttribute(shell, 1, out temp)) return XMLSReturn.INVALID;
                domain += ":" + temp;
            }
            XMLSTask.Add(domain, shell.Environ.GetAbsoluteWebPath(path));
            return XMLSReturn.OK;
        }

        /// <summary>
        /// <Task.stop domain="" />
        /// </summary>
        public static XMLSReturn Stop(XMLSShell shell, XMLSNode node)
        {
            string domain = shell.Environ.ROOT;
            if (node.ContainsAttribute(0))
            {
                string temp;
                if (!node.TryGetAttribute(shell, 0, out temp)) return XMLSReturn.INVALID;
                domain += ":" + temp;
            }
            XMLSTask.Stop(domain);
            return XMLSReturn.OK;
        }

        /// <summary>
        /// <Task.onComplete path="" domain="root:extend" waitTimes="2" />
        /// </summary>
        public static XMLSReturn SetQueueComplete(XMLSShell shell, XMLSNode node)
        {
            string path;
            // This is the default wait when waitTimes is absent. The wait is multiplied by 1000
            // before it is passed on, so 2 becomes 2000 and 0.5 becomes 500.
            double times = 2;
            if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.INVALID;
            string domain = shell.Environ.ROOT;
            if (node.ContainsAttribute(1))
            {
                string temp;
                if (!node.TryGetAttribute(shell, 1, out temp)) return XMLSReturn.INVALID;
                domain += ":" + temp;
            }
            if (node.ContainsAttribute(2))
            {
                // A waitTimes attribute that is present but unreadable fails the call instead of
                // falling back to 2.
                if (!node.TryGetAttribute(shell, 2, out times)) return XMLSReturn.INVALID;
            }
            XMLSTask.SetOnComplete(domain, shell.Environ.GetAbsoluteWebPath(path), times*1000);
            return XMLSReturn.OK;
        }

        /// <summary>
        /// <Task.timer path="" times="" />
        /// </summary>
        public static XMLSReturn AddTimer(XMLSShell shell, XMLSNode node)
        {
            string path;
            if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.INVALID; 
            double times;
            if (!node.TryGetAttribute(shell, 1, out times)) return XMLSReturn.INVALID;
            // Unlike add and onComplete, timer takes no domain attribute, so timed jobs are always
            // registered under ROOT alone.
            string domain = shell.Environ.ROOT;
            XMLSTask.AddTimer(domain, shell.Environ.GetAbsoluteWebPath(path), times*1000);
            return XMLSReturn.OK;
        }

        #endregion

        #region GetMethodCode GetParameters方法

        /// <summary>
        /// Returns a pair whose first element is the code Parse switches on; an unknown name gives
        /// null.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            switch (name)
            {
                case "add":
                    return new int[] { 1, -1 };
                case "onComplete":
                    return new int[] { 2, -1 };
                case "timer":
                    return new int[] { 3, -1 };
                case "stop":
                    return new int[] { 4, -1 };
            }
            return null;
        }

        /// <summary>
        /// The names follow the index order the handlers read, so path is index 0 and domain is
        /// index 1; reordering them would shift every TryGetAttribute lookup.
        /// </summary>
        public static string[] GetParameters(int methodCode)
        {
            switch (methodCode)
            {
                case 1:
                    return new string[2] { "path", "domain" };
                case 2:
                    return new string[3] { "path", "domain", "waitTimes" };
                case 3:
                    return new string[2] { "path", "times" };
                case 4:
                    return new string[1] { "domain" };
            }
            return null;
        }
        #endregion
    }
}
