/*
 * Acts as the default script engine: it maps tag names to numeric tag codes, resolves a method
 * name under a tag to a method code pair, lists the positional parameter names of a method, and at
 * run time dispatches a node to its tag class. Process relies on node.TagCode and node.MethodCode
 * already holding numbers from these lookups, because it and each tag's Parse switch only on those
 * numbers and never on names. Every mapping forwards to a static method of a per-tag class. A tag
 * runs end to end only when its code appears in GetTagCode and in the switches below.
 */
using WELVINIA;
using XMLSCore;
using XMLSDb;
using XMLSTag;

namespace XMLSTag
{
	/// <summary>
	/// XMLSScript セクションで使用するデフォルトスクリプトエンジンクラス
	/// </summary>
	public class XMLSScriptEngine : XMLSScript
	{
		/// <summary>
		/// node情報を元に スクリプト解釈処理を行います。
		/// </summary>
		/// <param name="shell">XMLS制御クラス</param>
		/// <param name="node">処理対象ノード</param>
		/// <returns>処理結果（ 0=継続  それ以外=XMLSスクリプト処理終了要求 ）</returns>
		public override XMLSReturn Process(XMLSShell shell, XMLSNode node)
		{
			// Dispatches on the numeric tag code, and the tag class's Parse then switches again on
			// node.MethodCode. Code 0 has a case here although GetTagCode never returns 0, so a
			// node reaches XMLSTagRef only when its TagCode is set by other means.
			switch(node.TagCode)
			{
			case 0: return XMLSTagRef.Parse(shell, node);
			case 1: return XMLSTagNull.Parse(shell, node);
			case 2: return XMLSTagEmpty.Parse(shell, node);
			case 90: return XMLSTagXmlc.Parse(shell, node);
			case 100: return XMLSTagIf.Parse(shell, node);
			case 110: return XMLSTagElseif.Parse(shell, node);
			case 120: return XMLSTagElse.Parse(shell, node);
			case 130: return XMLSTagWhile.Parse(shell, node);
			case 140: return XMLSTagSwitch.Parse(shell, node);
			case 180: return XMLSTagEnd.Parse(shell, node);
			case 190: return XMLSTagBreak.Parse(shell, node);
			case 200: return XMLSTagReturn.Parse(shell, node);
			case 210: return XMLSTagCall.Parse(shell, node);
			case 220: return XMLSTagGet.Parse(shell, node);
			case 230: return XMLSTagHtml.Parse(shell, node);
			case 240: return XMLSTagRegex.Parse(shell, node);
			case 241: return XMLSTagMatch.Parse(shell, node);
			case 260: return XMLSTagVar.Parse(shell, node);
			case 270: return XMLSTagString.Parse(shell, node);
			case 280: return XMLSTagNumber.Parse(shell, node);
			case 290: return XMLSTagDatetime.Parse(shell, node);
			case 300: return XMLSTagDb.Parse(shell, node);
			case 310: return XMLSTagMap.Parse(shell, node);
			case 320: return XMLSTagArray.Parse(shell, node);
			case 330: return XMLSTagTable.Parse(shell, node);
			case 340: return XMLSTagRow.Parse(shell, node);
			case 350: return XMLSTagContent.Parse(shell, node);
			case 360: return XMLSTagFormat.Parse(shell, node);
			case 370: return XMLSTagInclude.Parse(shell, node);
			case 380: return XMLSTagAssembly.Parse(shell, node);
			case 400: return XMLSTagControl.Parse(shell, node);
			case 410: return XMLSTagTest.Parse(shell, node);
			case 420: return XMLSTagFile.Parse(shell, node);
			case 430: return XMLSTagDebug.Parse(shell, node);
			case 440: return XMLSTagApplication.Parse(shell, node);
			case 450: return XMLSTagCsv.Parse(shell, node);
			case 460: return XMLSTagFtp.Parse(shell, node);
			}
			// Codes with no case above end here and return Success without any work. These include
			// several that GetTagCode does return: 150 (case), 151 (default), 160 (for), 170
			// (foreach), 250 (task) and 470 (ocr).
			return XMLSReturn.Success;
		}
		/// <summary>
		/// タグ名からタグ番号へ変換します
		/// </summary>
		/// <param name="name">タグ名</param>
		/// <returns>タグ番号（-1=見つからない）</returns>
		public override int GetTagCode(string name)
		{
			// The match is exact and case-sensitive, so "If" or " if" gives -1. Codes step by ten
			// per tag, and related tags take adjacent numbers, such as regex 240 and match 241, or
			// case 150 and default 151. For example, "match" returns 241, which Process sends to
			// XMLSTagMatch.
			switch(name)
			{
			case "null": return 1;
			case "empty": return 2;
			case "xmlc": return 90;
			case "if": return 100;
			case "elseif": return 110;
			case "else": return 120;
			case "while": return 130;
			case "switch": return 140;
			case "case": return 150;
			case "default": return 151;
			case "for": return 160;
			case "foreach": return 170;
			case "end": return 180;
			case "break": return 190;
			case "return": return 200;
			case "call": return 210;
			case "get": return 220;
			case "html": return 230;
			case "match": return 241;
			case "regex": return 240;
			case "task": return 250;
			case "var": return 260;
			case "string": return 270;
			case "number": return 280;
			case "datetime": return 290;
			case "db": return 300;
			case "map": return 310;
			case "array": return 320;
			case "table": return 330;
			case "row": return 340;
			case "content": return 350;
			case "format": return 360;
			case "include": return 370;
			case "assembly": return 380;
			case "control": return 400;
			case "test": return 410;
			case "file": return 420;
			case "debug": return 430;
			case "application": return 440;
			case "csv": return 450;
			case "ftp": return 460;
			case "ocr": return 470;
			}
			// Any name not listed returns -1, and so does null, since a switch on a null string
			// matches no string case.
			return -1;
		}
		/// <summary>
		/// メソッド名とパラメータ数からメソッド番号へ変換します
		/// </summary>
		/// <param name="tagCode">タグ番号</param>
		/// <param name="name">メソッド名</param>
		/// <returns>メソッド番号（-1=見つからない、または可変長レスト指定可）</returns>
		public override int[] GetMethodCode(int tagCode, string name)
		{
			// Forwards the name to the tag's own table. In the tables shown, the pair holds the
			// method code first, which the tag's Parse switches on. The second value is either -1
			// or a number that mostly equals a tag code from GetTagCode. For example, tag 450 with
			// "getAt" returns {3, 270}, and 270 is the string tag's code.
			switch(tagCode)
			{
			case 1: return XMLSTagNull.GetMethodCode(name);
			case 2: return XMLSTagEmpty.GetMethodCode(name);
			case 90: return XMLSTagXmlc.GetMethodCode(name);
			case 100: return XMLSTagIf.GetMethodCode(name);
			case 110: return XMLSTagElseif.GetMethodCode(name);
			case 120: return XMLSTagElse.GetMethodCode(name);
			case 130: return XMLSTagWhile.GetMethodCode(name);
			case 140: return XMLSTagSwitch.GetMethodCode(name);
			case 150: return XMLSTagCase.GetMethodCode(name);
			case 151: return XMLSTagDefault.GetMethodCode(name);
			case 180: return XMLSTagEnd.GetMethodCode(name);
			case 190: return XMLSTagBreak.GetMethodCode(name);
			case 200: return XMLSTagReturn.GetMethodCode(name);
			case 220: return XMLSTagGet.GetMethodCode(name);
			case 230: return XMLSTagHtml.GetMethodCode(name);
			case 240: return XMLSTagRegex.GetMethodCode(name);
			case 241: return XMLSTagMatch.GetMethodCode(name);
			case 260: return XMLSTagVar.GetMethodCode(name);
			case 270: return XMLSTagString.GetMethodCode(name);
			case 280: return XMLSTagNumber.GetMethodCode(name);
			case 290: return XMLSTagDatetime.GetMethodCode(name);
			case 300: return XMLSTagDb.GetMethodCode(name);
			case 310: return XMLSTagMap.GetMethodCode(name);
			case 320: return XMLSTagArray.GetMethodCode(name);
			case 330: return XMLSTagTable.GetMethodCode(name);
			case 340: return XMLSTagRow.GetMethodCode(name);
			case 350: return XMLSTagContent.GetMethodCode(name);
			case 360: return XMLSTagFormat.GetMethodCode(name);
			case 370: return XMLSTagInclude.GetMethodCode(name);
			case 380: return XMLSTagAssembly.GetMethodCode(name);
			case 400: return XMLSTagControl.GetMethodCode(name);
			case 410: return XMLSTagTest.GetMethodCode(name);
			case 420: return XMLSTagFile.GetMethodCode(name);
			case 430: return XMLSTagDebug.GetMethodCode(name);
			case 440: return XMLSTagApplication.GetMethodCode(name);
			case 450: return XMLSTagCsv.GetMethodCode(name);
			case 460: return XMLSTagFtp.GetMethodCode(name);
			}
			// Tag codes with no case, such as 160, 170, 250, 470 or the -1 from a failed
			// GetTagCode, give null instead of a pair, so callers need a null check before
			// indexing.
			return null;
		}
		/// <summary>
		/// メソッドのパラメータ情報を返します
		/// </summary>
		/// <param name="tagCode">タグ番号</param>
		/// <param name="methodCode">メソッド名</param>
		/// <returns>パラメータ名（固定数アクセスの場合）</returns>
		public override string[] GetParameters(int tagCode, int methodCode)
		{
			// Parameter names are positional: each name's index is the attribute index the method
			// class reads with TryGetAttribute. For example, tag 240 with method 3 gives string,
			// pattern, replacement, options, and XMLSTagRegexMethod.Replace reads attributes 0 to
			// 3 in that order.
			switch(tagCode)
			{
			case 1: return XMLSTagNull.GetParameters(methodCode);
			case 2: return XMLSTagEmpty.GetParameters(methodCode);
			case 90: return XMLSTagXmlc.GetParameters(methodCode);
			case 100: return XMLSTagIf.GetParameters(methodCode);
			case 110: return XMLSTagElseif.GetParameters(methodCode);
			case 120: return XMLSTagElse.GetParameters(methodCode);
			case 130: return XMLSTagWhile.GetParameters(methodCode);
			case 140: return XMLSTagSwitch.GetParameters(methodCode);
			case 150: return XMLSTagCase.GetParameters(methodCode);
			case 180: return XMLSTagEnd.GetParameters(methodCode);
			case 190: return XMLSTagBreak.GetParameters(methodCode);
			case 200: return XMLSTagReturn.GetParameters(methodCode);
			case 220: return XMLSTagGet.GetParameters(methodCode);
			case 230: return XMLSTagHtml.GetParameters(methodCode);
			case 240: return XMLSTagRegex.GetParameters(methodCode);
			case 241: return XMLSTagMatch.GetParameters(methodCode);
			case 260: return XMLSTagVar.GetParameters(methodCode);
			case 270: return XMLSTagString.GetParameters(methodCode);
			case 280: return XMLSTagNumber.GetParameters(methodCode);
			case 290: return XMLSTagDatetime.GetParameters(methodCode);
			case 300: return XMLSTagDb.GetParameters(methodCode);
			case 310: return XMLSTagMap.GetParameters(methodCode);
			case 320: return XMLSTagArray.GetParameters(methodCode);
			case 330: return XMLSTagTable.GetParameters(methodCode);
			case 340: return XMLSTagRow.GetParameters(methodCode);
			case 350: return XMLSTagContent.GetParameters(methodCode);
			case 360: return XMLSTagFormat.GetParameters(methodCode);
			case 370: return XMLSTagInclude.GetParameters(methodCode);
			case 380: return XMLSTagAssembly.GetParameters(methodCode);
			case 400: return XMLSTagControl.GetParameters(methodCode);
			case 410: return XMLSTagTest.GetParameters(methodCode);
			case 420: return XMLSTagFile.GetParameters(methodCode);
			case 430: return XMLSTagDebug.GetParameters(methodCode);
			case 440: return XMLSTagApplication.GetParameters(methodCode);
			case 450: return XMLSTagCsv.GetParameters(methodCode);
			case 460: return XMLSTagFtp.GetParameters(methodCode);
			}
			// Unknown tags return null here. This includes 151 (default), which has a case in
			// GetMethodCode but not in this switch. Null is also what tags return for methods
			// without fixed parameters.
			return null;
		}
	}
}
