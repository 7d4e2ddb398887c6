/*
 * The script engine the program creates (pages, requests, execute and tasks): XMLSScriptEngine plus
 * the tags that need the window side: task (250), window (1001), plus (1002), browser (1003) and
 * request (390, the XMLSTagRequest of this assembly), and assembly.addTask (380, method 8), which
 * queues its path as task.add does. Every other tag goes to the base class.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    public class XMLSScriptExtend : XMLSScriptEngine
    {
        public override XMLSReturn Process(XMLSShell shell, XMLSNode node)
        {
            switch (node.TagCode)
            {
                case 250: return XMLSTagTask.Parse(shell, node);
                case 390: return XMLSTagRequest.Parse(shell, node);
                case 1001: return XMLSTagWindow.Parse(shell, node);
                case 1002: return XMLSTagPlus.Parse(shell, node);
                case 1003: return XMLSTagBrowser.Parse(shell, node);
                case 380:
                    if (node.MethodCode == 8) return XMLSTagTask.AddQueue(shell, node);
                    break;
            }
            return base.Process(shell, node);
        }

        public override int GetTagCode(string name)
        {
            switch (name)
            {
                case "task": return 250;
                case "request": return 390;
                case "window": return 1001;
                case "plus": return 1002;
                case "browser": return 1003;
            }
            return base.GetTagCode(name);
        }

        public override int[] GetMethodCode(int tagCode, string name)
        {
            switch (tagCode)
            {
                case 250: return XMLSTagTask.GetMethodCode(name);
                case 390: return XMLSTagRequest.GetMethodCode(name);
                case 1001: return XMLSTagWindow.GetMethodCode(name);
                case 1002: return XMLSTagPlus.GetMethodCode(name);
                case 1003: return XMLSTagBrowser.GetMethodCode(name);
            }
            return base.GetMethodCode(tagCode, name);
        }

        public override string[] GetParameters(int tagCode, int methodCode)
        {
            switch (tagCode)
            {
                case 250: return XMLSTagTask.GetParameters(methodCode);
                case 390: return XMLSTagRequest.GetParameters(methodCode);
                case 1001: return XMLSTagWindow.GetParameters(methodCode);
                case 1002: return XMLSTagPlus.GetParameters(methodCode);
                case 1003: return XMLSTagBrowser.GetParameters(methodCode);
            }
            return base.GetParameters(tagCode, methodCode);
        }
    }
}
