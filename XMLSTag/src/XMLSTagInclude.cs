/*
 * Includes another file and returns its rendered text as the tag's value. A path ending in .xmls
 * is loaded into a fresh XMLSEnviron that shares the query string, mode and content. One named
 * method in it runs, "main" by default, and further attributes are bound to that method's
 * parameters. Any other file is read as text, wrapped in an XMLSHtmlFormat and rendered. When the
 * tag sits inside an element, the path is resolved relative to that parent element's value.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Diagnostics;
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
	class XMLSTagInclude
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			string varPath;
			if(!node.TryGetAttribute(shell,0,out varPath))
				return XMLSReturn.ERROR;
			
			XMLSHtmlFormat fmt=null;
			string path,webPath;
			if(node.Parent.NodeType==XMLSNodeType.ELEMENT)
			{
				path=new Uri(shell.Environ.GetAbsoluteWebPath(node.Parent.Value,varPath)).LocalPath;
				webPath=shell.Environ.GetCurrentWebPath(node.Parent.Value,varPath);
			}
			else
			{
				path=new Uri(shell.Environ.GetAbsoluteWebPath(varPath)).LocalPath;
				webPath=shell.Environ.GetCurrentWebPath(varPath);
			}
			
			if(path.EndsWith(".xmls"))//XMLS语言
			{
				string method="main";
				if(node.ContainsAttribute(1))
				{
					if(!node.TryGetAttribute(shell,1,out method))
						return XMLSReturn.ERROR;                                         
				}
				
				XMLSEnviron environ=new XMLSEnviron(shell.Environ.ROOT,webPath,shell.Environ.QueryString,shell.Environ.Mode);
				
				if(environ.Load(shell.Script))
				{
					XMLSFunction func;
					// An unknown method name is not an error: nothing runs and no value is set.
					if(!environ.Method.TryGetValue(method,out func))
						return XMLSReturn.SUCCESS;
					
					
					XMLSShell includeShell;
					// A Sub method runs in the caller's shell, so its parameters are set there and
					// it takes the caller's FILE. Otherwise a new shell keeps its variables apart.
					if(func.Sub)
					{
						includeShell=shell;
						environ.FILE=shell.Environ.FILE;
					}
					else
					{
						includeShell=new XMLSShell(shell.Script,environ);
					}
					
					environ.Content=shell.Environ.Content;
					if(func.Parameters!=null)
					{
						XMLSVar value=default(XMLSVar);
						for(int i=0;i<func.Parameters.Length;i++)
						{
							// Parameters come from attribute 2 onward, so the first declared
							// parameter is attribute 2. A missing one ends the include with ERROR.
							if(node.TryGetAttribute(shell,i+2,out value))
								includeShell.SetVar(func.Parameters[i],value);
							else
								return XMLSReturn.ERROR;
						}
					}
					includeShell.Parse(func.Node);
					
					node.SetReturnValue(shell,environ.Buffer.ToString());
				}
			}
			else
			{
				// Outside debug mode, the parsed format is cached under its local path with a
				// five-minute sliding expiration. Edits to the file therefore show only once the
				// cached entry expires.
				if(!XMLSGlobal.Debug)
					fmt=(XMLSHtmlFormat)HttpRuntime.Cache[path];
				
				if(fmt==null)
				{
					string str="";
					try
					{
						StreamReader sr=File.OpenText(path);
						str=sr.ReadToEnd();
						sr.Close();
					}
					catch(Exception ex)
					{
						shell.ThrowError(node,XMLSError.EXTERROR,ex.Message);
						return XMLSReturn.ERROR;
					}
					fmt=new XMLSHtmlFormat(shell.Environ,webPath,str,0);
					
					if(!XMLSGlobal.Debug)
						HttpRuntime.Cache.Insert(path,fmt,null,System.Web.Caching.Cache.NoAbsoluteExpiration,TimeSpan.FromMinutes(5));
				}
				
				StringBuilder buf=new StringBuilder();
				fmt.Parse(shell,node,buf);
				
				node.SetReturnValue(shell,buf.ToString());
			}
			
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "":
					return new int[]{0,(int)XMLSVarType.STRING};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				case 0:
					return new string[]{"path","method","?"};
			}
			return null;
		}
	}
	
}
