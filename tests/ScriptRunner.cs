using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.CompilerServices;
using WELVINIA;
using XMLSCore;
using Xunit;

namespace Welneza.Tests
{
    /// <summary>
    /// What the script tests share: a folder under the temporary path laid out as the application's
    /// folder (its resource.xml and application.xml beside one module folder, into which files of
    /// tests/data are copied), and runs of the module's scripts as the program runs them: XMLSEnviron
    /// loads the file with the script engine, XMLSShell runs main, and the page is read from
    /// GetBuffer(). Each run first points XMLSGlobal.Directory at the folder.
    /// </summary>
    public class ScriptRunner
    {
        /// <summary>The folder, ending in '/'.</summary>
        public readonly string Dir;
        /// <summary>The module folder, ending in '/'.</summary>
        public readonly string Module;
        readonly string module;
        readonly Func<XMLSScript> engine;

        /// <param name="name">the start of the folder's name</param>
        /// <param name="module">the module folder's name</param>
        /// <param name="engine">makes the script engine each run loads the file with</param>
        /// <param name="data">the folder of tests/data whose files are copied into the module folder; null for none</param>
        /// <param name="pattern">which of that folder's files are copied</param>
        public ScriptRunner(string name, string module, Func<XMLSScript> engine, string data = null, string pattern = "*")
        {
            Dir = Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N")) + "/";
            Module = Dir + module + "/";
            this.module = module;
            this.engine = engine;
            Directory.CreateDirectory(Module);
            if (data != null)
            {
                foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", data), pattern))
                    File.Copy(f, Module + Path.GetFileName(f));
            }
            File.Copy(Source("Welneza/application/resource.xml"), Dir + "resource.xml");
            File.Copy(Source("Welneza/application/application.xml"), Dir + "application.xml");
        }

        /// <summary>A file of the checkout, by its path from the top.</summary>
        public static string Source(string path)
        {
            return Path.Combine(Tests(), "..", path);
        }

        static string Tests([CallerFilePath] string file = null)
        {
            return Path.GetDirectoryName(file);
        }

        /// <summary>Writes the port of a local server where the module's files that match pattern say PORT.</summary>
        public void SetPort(string pattern, int port)
        {
            foreach (string f in Directory.GetFiles(Module, pattern))
                File.WriteAllText(f, File.ReadAllText(f).Replace("PORT", port.ToString()));
        }

        /// <summary>
        /// Loads the module's file with the query and gives the shell that runs its main; the file
        /// must load. The shell's Environ holds the page.
        /// </summary>
        public XMLSShell Load(string file, NameValueCollection query, XMLSMode mode)
        {
            XMLSGlobal.Directory = "file://" + Dir;
            XMLSEnviron environ = new XMLSEnviron(module, file, query, mode);
            XMLSScript script = engine();
            Assert.True(environ.Load(script), environ.GetBuffer());
            return new XMLSShell(script, environ);
        }

        /// <summary>
        /// Runs main of the module's file with no query and gives the page it wrote; a file that does
        /// not load gives the page that says why.
        /// </summary>
        public string Run(string file)
        {
            XMLSGlobal.Directory = "file://" + Dir;
            XMLSEnviron environ = new XMLSEnviron(module, file, new NameValueCollection(), XMLSMode.Core);
            XMLSScript script = engine();
            if (environ.Load(script))
                new XMLSShell(script, environ).Parse();
            return environ.GetBuffer();
        }
    }
}
