/*
 * Holds process-wide settings read from application.xml in a given directory, plus a command
 * callback the host sets; Load must run before the limits hold real values.
 */
using System;
using System.Collections;

namespace WELVINIA
{
    public class XMLSGlobal
    {
        public static string Directory = null;
        public static Hashtable Application = null;
        public static int MaxThreads = 0;
        public static int MaxBrowser = 0;
        public static bool Debug = true;
        public static bool Error = true;
        public delegate object XMLSAppCommand(int code, params object[] avgs);
        public static XMLSAppCommand AppCommand = null;
        public static void Load(string path)
        {
            Directory = path;
            XMLSXmlMap map = new XMLSXmlMap(new Uri(Directory + "\\application.xml").LocalPath);
            Application = map.Map;
            MaxThreads = Convert.ToInt32(Application["threads"]);
            MaxBrowser = Convert.ToInt32(XMLSGlobal.Application["browser"]);
            // Flags are stored as integers: "0" gives false and any other number gives true, while
            // a missing entry reads as 0.
            Debug = Convert.ToBoolean(Convert.ToInt32(Application["debug"]));
            Error = Convert.ToBoolean(Convert.ToInt32(Application["error"]));
        }
    }
}
