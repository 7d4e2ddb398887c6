using System;
using System.Text;
using WELVINIA;
using XMLSCore;
using System.IO;
using System.Web;
using System.Web.Caching;

namespace XMLSTag
{
	internal class XMLSTagContentMethod
	{
		/// <summary>
		/// 체계에 정의된 컨텐츠 변수의 값을 반환합니다.
		/// <example>
		/// $file.Write(x:context.Get(id:x));
		/// - context.Get(id:자료이름);
		/// </example>
		/// <param name="id">자료 이름</param>
		/// <returns>자료의 값</returns>
		/// <hint>자료의 값을 반환받아 사용할 일이 발생하면 사용하시기 바랍니다.
		/// 체계에 정의된 자료 이름이 아닐경우 오류가 발생할 수 있습니다.</hint>
		public static XMLSReturn Get(XMLSShell shell, XMLSNode node)
		{
			string varName;
			if (!node.TryGetAttribute(shell, 0, out varName))
				return XMLSReturn.Error;
			XMLSVar var = new XMLSVar();
			if (!shell.Environ.TryGetContentVar(varName, out var))
				return shell.ThrowError(node, XMLSError.UndefinedVar, 0);
			node.SetReturnValue(shell, var);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 효과쪽에 정의된 컨텐츠 변수에 값을 저장합니다.
		/// <example>
		/// context.Set(x:자료이름, y:값);
		/// </example>
		/// </summary>
		/// <returns>별도의 반환값은 없습니다.</returns>
		/// <hint>체계에 별도로 정의되지 않은 변수는 자동으로 생성하여 
		/// 저장하므로 오류가 발생하지는 않습니다.</hint>
		public static XMLSReturn Set(XMLSShell shell, XMLSNode node)
		{
			string varName;
			if (!node.TryGetAttribute(shell, 0, out varName))
				return XMLSReturn.Error;
			XMLSVar var = new XMLSVar();
			if (!node.TryGetAttribute(shell, 1, out var))
				return XMLSReturn.Error;
			shell.Environ.SetContentVar(varName, var);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// 효과쪽에 정의된 컨텐츠 변수에 값을 문자열 버퍼에 
		/// 저장합니다.
		/// <example>
		/// context.Write(x:자료이름);
		/// </example>
		/// </summary>
		/// <returns>별도의 반환값은 없습니다.</returns>
		public static XMLSReturn Write(XMLSShell shell, XMLSNode node)
		{
			object o;
			if(!node.TryGetAttribute(shell,0,out o))
				return XMLSReturn.Error;
			shell.Environ.Buffer.Append(o);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// Html 파일을 로드하여 템플릿을 형성하고 분석하여 스크립트를 수행합니다.
		/// <example>
		/// context.PutHtml(x:실행script);
		/// <page>
		/// x="$head.html";
		/// context.PutHtml(x);
		///	<hr/>
		/// <h1>test</h1>
		/// 
		/// $var.Set(id:count, value:10);
		/// 
		/// <ul>
		/// $loop
		/// {
		/// $if($var.Get(count) >= 0)
		/// {
		/// <li>$number.Write(x:$var.Get(count))</li>
		/// $var.Set(id:count, value:($var.Get(count) - 1));
		/// $prev;
		/// }
		/// }
		/// 
		/// $var.Set(id:count, value:0);
		/// 
		/// $loop
		/// {
		/// $if($var.Get(count) >= 0)
		/// {
		/// <li>$number.Write(x:$var.Get(count))</li>
		/// $var.Set(id:count, value:($var.Get(count) + 1));
		/// $prev;
		/// }
		/// }
		/// </ul>
		/// context.PutHtml(x:footer.html);
		/// </page>
		/// </example>
		/// </summary>
		/// <returns>별도의 반환값은 없습니다.</returns>
		/// <hint>
		/// Html 파일의 양이 방대할 경우 부하가 심해지며
		/// html 태그가 아닌 것은 모두 버퍼에 저장하니 
		/// 용량이 차지않도록 조정하여 사용하시기 바랍니다.
		/// 파일을 임시로 보관하여 읽어들이므로 성능이 
		/// 많이 향상됩니다.
		/// PutHtml보다는 StumbleHtml이 성능쪽에서 많이 
		/// 개선되었으므로 가능하면 StumbleHtml을 사용하는 것을 추천합니다.
		/// 버전체계가 상향되면서 그 파일을 캐쉬메모리로 로드해서
		/// 수행하도록 바뀌어서 속도면에서 약한 부분이 나타나지만
		/// 일정 시간 이후 Release모드동안에는 캐쉬에 저장되어 있는 값을
		/// 읽어들이므로 많은 개선이 기대됩니다.
		/// 캐쉬 날림 시간은 5분입니다.
		/// </hint>
		public static XMLSReturn PutHtml(XMLSShell shell, XMLSNode node)
		{
			string path;
			if(!node.TryGetAttribute(shell,0,out path))
				return XMLSReturn.Error;
			XMLSHtmlFormat format = null;
			string absPath = shell.Environ.GetAbsoluteFilePath(path);
			if (!XMLSGlobal.Debug)
			{
				format = (XMLSHtmlFormat)HttpRuntime.Cache[absPath];
			}
			if (format == null)
			{
				string text = "";
				try
				{
					StreamReader reader = System.IO.File.OpenText(absPath);
					text  = reader.ReadToEnd();
					reader.Close();
				}
				catch(Exception e)
				{
					shell.ThrowError(node, XMLSError.FileStreamError, e.Message);
					return XMLSReturn.Error;
				}
				format = new XMLSHtmlFormat(shell.Environ,
					shell.Environ.GetCurrentWebPath(path),
					text, 0);
				if (!XMLSGlobal.Debug)
				{
					HttpRuntime.Cache.Insert(
						absPath, format, null, Cache.NoAbsoluteExpiration,
						TimeSpan.FromMinutes(5));
				}
			}
			XMLSReturn ret = format.Parse(shell, node, shell.Environ.Buffer);
			if (ret != XMLSReturn.Success)
			{
				return ret;
			}
			return XMLSReturn.Success;
		}

		public static XMLSReturn PutText(XMLSShell shell, XMLSNode node)
		{
			string path;
			if (!node.TryGetAttribute(shell, 0, out path))
				return XMLSReturn.Error;
			string text = "";
			XMLSTextFormat format = null;
			string absPath = shell.Environ.GetAbsoluteFilePath(path);
			if (!XMLSGlobal.Debug)
			{
				format = (XMLSTextFormat)HttpRuntime.Cache[absPath];
			}
			if (format == null)
			{
				try
				{
					StreamReader reader = System.IO.File.OpenText(absPath);
					text = reader.ReadToEnd();
					reader.Close();
				}
				catch (Exception e)
				{
					shell.ThrowError(node, XMLSError.FileStreamError, e.Message);
					return XMLSReturn.Error;
				}
				format = new XMLSTextFormat(text);
				if (!XMLSGlobal.Debug)
				{
					HttpRuntime.Cache.Insert(
						absPath, format, null, Cache.NoAbsoluteExpiration,
						TimeSpan.FromMinutes(5));
				}
			}
			XMLSReturn ret = format.Parse(shell, node, shell.Environ.Buffer);
			if (ret != XMLSReturn.Success)
			{
				return ret;
			}
			return XMLSReturn.Success;
		}

		/// <summary>
		/// Html 포맷 문자열을 읽어들여 스크립트를 수행합니다.
		/// <example>
		/// $context.Eval(x:htmlFormat, y:2);
		/// <cg>
		/// var htmlFormat = <ul>
		/// $var.Set(id:count, value:10);
		/// <ul>
		/// $number.Write(x:$var.Get(count) --);
		/// </ul>
		/// </ul>
		/// </cg>
		/// 
		/// </example>
		/// </summary>
		/// <hint>PutHtml에 비하여 속도가 빠르며 수행시간을 줄여줍니다.
		/// Eval된 내용은 바로바로 컨텍스트 버퍼에 저장되며 재귀호출이 가능합니다.
		/// 수행된 결과는 리턴값으로 반환되어지며 수행후에 반환값의
		/// 내용이 필요하면 PutHtml보다는 이 함수의 사용을 권장합니다.
		/// PutHtml보다는 StumbleHtml이 성능쪽에서 많이 
		/// 개선되었으므로 가능하면 StumbleHtml을 사용하는 것을 추천합니다.
		/// </hint>
		/// <returns>별도의 반환값은 없습니다.</returns>
		public static XMLSReturn Eval(XMLSShell shell, XMLSNode node)
		{
			string path;
			if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.Error;
			string htmlText;
			if (!node.TryGetAttribute(shell, 1, out htmlText)) return XMLSReturn.Error;
			int mode = 0;
			if (node.ContainsAttribute(2) && !node.TryGetAttribute(shell, 2, out mode)) return XMLSReturn.Error;
			XMLSHtmlFormat format = new XMLSHtmlFormat(
				shell.Environ, path, htmlText, mode);
			StringBuilder evalBuffer = new StringBuilder(300);
			XMLSReturn ret = format.Parse(shell, node, evalBuffer);
			if (ret != XMLSReturn.Success)
			{
				return ret;
			}
			node.SetReturnValue(shell, evalBuffer.ToString());
			return XMLSReturn.Success;
		}

		public static XMLSReturn Redirect(XMLSShell shell, XMLSNode node)
		{
			string path;
			if (!node.TryGetAttribute(shell, 0, out path)) return XMLSReturn.Error;
			System.Web.HttpContext.Current.Response.Redirect(
				shell.Environ.GetAbsoluteWebPath(path), true);
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetLength(XMLSShell shell, XMLSNode node)
		{
			node.SetReturnValue(shell,
				shell.Environ.Buffer.Length);
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetMode(XMLSShell shell, XMLSNode node)
		{
			// the mode's own name: ToString may give one of its aliases (Core, Static...)
			node.SetReturnValue(shell,
				new string[] { "standard", "task", "debug" }[(int)shell.Environ.Mode]);
			return XMLSReturn.Success;
		}

		public static XMLSReturn SetMode(XMLSShell shell, XMLSNode node)
		{
			string value;
			if (!node.TryGetAttribute(shell, 0, out value))
				return XMLSReturn.Error;
			switch (value)
			{
				case "standard":
					shell.Environ.Mode = XMLSMode.Standard;
					break;
				case "task":
					shell.Environ.Mode = XMLSMode.Task;
					break;
			}
			return XMLSReturn.Success;
		}

		public static XMLSReturn Path(XMLSShell shell, XMLSNode node)
		{
			node.SetReturnValue(shell, shell.Environ.PATH);
			return XMLSReturn.Success;
		}

		public static XMLSReturn File(XMLSShell shell, XMLSNode node)
		{
			node.SetReturnValue(shell, shell.Environ.FILE);
			return XMLSReturn.Success;
		}

		public static XMLSReturn Root(XMLSShell shell, XMLSNode node)
		{
			node.SetReturnValue(shell, shell.Environ.ROOT);
			return XMLSReturn.Success;
		}
	}
}
