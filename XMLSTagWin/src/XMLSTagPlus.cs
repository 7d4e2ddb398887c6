/*
 * Keeps a static registry of XMLSIPlus plug-ins loaded from DLLs, where a plug-in's index in the
 * list is its method code. Load reserves index 0 as a null placeholder and then loads every DLL in
 * the application's plus folder. Parse dispatches a node to a plug-in by its cached MethodCode,
 * and when the code is 0 it looks the plug-in up or loads it on demand from the script root's plus
 * folder, caching the index on the node. GetMethodCode and GetParameters look entries up by name
 * and by index, and both assume slot 0 holds the placeholder that Load adds.
 */
namespace XMLSTag
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using WELVINIA;
    using XMLSCore;

    public class XMLSTagPlus
    {
        /// <summary>
        /// The list is shared by every shell. Slot 0 is reserved, so valid codes start at 1.
        /// </summary>
        private static List<XMLSIPlus> PlusMethod = new List<XMLSIPlus>(10);

        public static void Load()
        {
            // This placeholder makes code 0 mean "unresolved" everywhere else in the class.
            PlusMethod.Add(null);
            try
            {
                // A missing plus folder throws here and is swallowed by the outer catch, leaving
                // only the placeholder in the list.
                DirectoryInfo directoryInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "plus");
                foreach (FileInfo plusFileInfo in directoryInfo.GetFiles("*.dll"))
                {
                    // one plug-in that fails to load leaves the others loaded
                    try
                    {
                        string name = Path.GetFileNameWithoutExtension(plusFileInfo.Name);
                        Assembly asm = Assembly.LoadFrom(plusFileInfo.FullName);
                        // The type name is "XMLSPlus." plus the file name, matched
                        // case-insensitively. A missing type yields null, so CreateInstance throws
                        // and only this one file is skipped. Root is not assigned for these
                        // startup plug-ins.
                        Type t = asm.GetType("XMLSPlus." + name, false, true);
                        XMLSIPlus plus = (XMLSIPlus)Activator.CreateInstance(t);
                        plus.MethodName = name;
                        PlusMethod.Add(plus);
                    }
                    catch { }
                }
            }
            catch { }
        }

        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            if (node.MethodCode == 0)
            {
                // the module's own plug-in, once loaded, answers as one loaded at start
                int loaded = PlusMethod.FindIndex(p => p != null && p.MethodName == node.Method && p.Root == shell.Environ.ROOT);
                if (loaded > 0)
                {
                    node.MethodCode = loaded;
                    node.ReturnTagCode = PlusMethod[loaded].ReturnCode;
                }
            }
            if (node.MethodCode != 0)
            {
                // The search scans from the cached code upward for an entry whose name and root
                // both match the current environment. A match further on runs without updating the
                // node's cached code.
                for (int i = node.MethodCode; i < PlusMethod.Count; i++)
                {
                    XMLSIPlus plus = PlusMethod[i];
                    if (plus.MethodName == node.Method && plus.Root == shell.Environ.ROOT)
                    {
                        return plus.Execute(shell, node);
                    }
                }
                // When nothing matches, the cached entry runs regardless of its name or root.
                return PlusMethod[node.MethodCode].Execute(shell, node);
            }

            string pluginPath = new Uri(XMLSGlobal.Directory).LocalPath + shell.Environ.ROOT + "\\plus\\" + node.Method + ".dll";
            // Null names, and names with characters invalid in a file name (including path
            // separators), are rejected before the disk is touched.
            if (node.Method != null && node.Method.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(pluginPath))
            {
                Assembly asm = Assembly.LoadFrom(pluginPath);
                Type t = asm.GetType("XMLSPlus." + node.Method, false, true);
                XMLSIPlus plus = (XMLSIPlus)Activator.CreateInstance(t);
                plus.MethodName = node.Method;
                plus.Root = shell.Environ.ROOT;
                // The new plug-in is appended, and its index is cached on the node so later calls
                // skip the search.
                PlusMethod.Add(plus);
                node.MethodCode = PlusMethod.Count - 1;
                node.ReturnTagCode = plus.ReturnCode;
                return plus.Execute(shell, node);
            }
            else
            {
                shell.ThrowError(node, XMLSError.MethodNotFound, node.Method);
                return XMLSReturn.Failure;
            }
        }

        /// <summary>
        /// Returns [index, ReturnCode] for the first entry matching the name, ignoring Root, and
        /// returns [0, 0] when none matches. Slot 0 is skipped.
        /// </summary>
        public static int[] GetMethodCode(string name)
        {
            for (int i = 1; i < PlusMethod.Count; i++)
            {
                if (PlusMethod[i].MethodName == name)
                {
                    int[] ret = new int[2];
                    ret[0] = i;
                    ret[1] = PlusMethod[i].ReturnCode;
                    return ret;
                }
            }
            return new int[2];
        }

        /// <summary>
        /// Codes of 0 or below, or past the end of the list, yield null.
        /// </summary>
        public static string[] GetParameters(int methodCode)
        {
            if (methodCode > 0 && methodCode < PlusMethod.Count)
                return PlusMethod[methodCode].Parameters;
            return null;
        }
    }
}
