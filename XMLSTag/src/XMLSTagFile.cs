/*
 * Maps script method names for file operations to numeric codes, gives the attribute names each
 * code takes, and dispatches a parsed node to the matching XMLSTagFileMethod handler.
 * GetMethodCode turns a name into a code pair. GetParameters lists that code's attribute names in
 * position order. Parse later switches on node.MethodCode to run the handler. All three switches
 * must use the same numbering: code 3 means existsFile in each of them, and a mismatch sends a
 * node to the wrong handler.
 */
using System.Web;
using System.IO;

using WELVINIA;
using XMLSCore;
using XMLSDb;


namespace XMLSTag
{
	class XMLSTagFile
	{		
		/// <summary>
		/// A code with no case falls to the default and returns Normal without touching the file
		/// system or setting a return value. A code added to GetMethodCode but not here therefore
		/// does nothing.
		/// </summary>
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			switch (node.MethodCode)
			{
				case 1:
					//DeleteFile
					return XMLSTagFileMethod.DeleteFile(shell, node);
				case 2:
					//moveFile
					return XMLSTagFileMethod.MoveFile(shell, node);
				case 3:
					//existsFile
					return XMLSTagFileMethod.ExistsFile(shell, node);
				case 4:
					//copyFile
					return XMLSTagFileMethod.CopyFile(shell, node);
				case 5:
					//deleteDirectory
					return XMLSTagFileMethod.DeleteDirectory(shell, node);
				case 6:
					//createDirectory
					return XMLSTagFileMethod.CreateDirectory(shell, node);
				case 7:
					//existsDirectory
					return XMLSTagFileMethod.ExistsDirectory(shell, node);
				case 8:
					//copyDirectory
					return XMLSTagFileMethod.CopyDirectory(shell, node);
				case 9:
					//getExtension
					return XMLSTagFileMethod.GetExtension(shell, node);
				case 10:
					//getFileName
					return XMLSTagFileMethod.GetFileName(shell, node);
				case 11:
					//getFileTitle
					return XMLSTagFileMethod.GetFileTitle(shell, node);
				case 12:
					//getFileLength
					return XMLSTagFileMethod.GetFileLength(shell, node);
				case 13:
					//getDirectoryName
					return XMLSTagFileMethod.GetDirectoryName(shell, node);
				case 14:
					//getLastWriteTime
					return XMLSTagFileMethod.GetLastWriteTime(shell, node);
				case 15:
					//getFiles
					return XMLSTagFileMethod.GetFiles(shell, node);
				case 16:
					//getDirectories
					return XMLSTagFileMethod.GetDirectories(shell, node);
				case 17:
					//readText
					return XMLSTagFileMethod.ReadText(shell, node);
				case 18:
					//saveText
					return XMLSTagFileMethod.SaveText(shell, node);
				case 19:
					//combine
					return XMLSTagFileMethod.Combine(shell, node);
				case 20:
					// GetFilePath
					return XMLSTagFileMethod.GetFilePath(shell, node);
				case 21:
					// GetTextEncode
					return XMLSTagFileMethod.GetTextEncode(shell, node);
				default:
					break;
			}
			
			return XMLSReturn.Normal;
		}
		
		/// <summary>
		/// Returns a two-element array. The first element is the code that Parse and GetParameters
		/// switch on. The second is a further per-method code; it is -1 for exactly the methods
		/// whose handlers never call SetReturnValue. Matching is case-sensitive, and an unknown
		/// name such as "DeleteFile" returns null, so callers must check before indexing.
		/// </summary>
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				case "deleteFile":
					return new int[] {1, -1};
				case "moveFile":
					return new int[] {2, -1};
				case "existsFile":
					return new int[] {3, 280};
				case "copyFile":
					return new int[] {4, -1};
				case "deleteDirectory":
					return new int[] {5, -1};
				case "createDirectory":
					return new int[] {6, -1};
				case "existsDirectory":
					return new int[] {7, 280};
				case "copyDirectory":
					return new int[] {8, -1};
				case "getExtension":
					return new int[] {9, 270};
				case "getFileName":
					return new int[] {10, 270};
				case "getFileTitle":
					return new int[] {11, 270};
				case "getFileLength":
					return new int[] {12, 280};
				case "getDirectoryName":
					return new int[] {13, 270};
				case "getLastWriteTime":
					return new int[] {14, 290};
				case "getFiles":
					return new int[] {15, 320};
				case "getDirectories":
					return new int[] {16, 320};
				case "readText":
					return new int[] {17, 270};
				case "saveText":
					return new int[] {18, -1};
				case "combine":
					return new int[] {19, 270};
				case "getFilePath":
					return new int[] {20, 270};
				case "getTextEncode":
					return new int[] {21, 270};
				default:
					break;
			}
			
			return null;
		}
		
		/// <summary>
		/// Position in the returned array is the attribute index each handler reads: names[0] is
		/// read with TryGetAttribute(shell, 0, ...), names[1] with index 1, and so on. Reordering
		/// names here changes which value a handler receives. The handlers treat recursive, search
		/// and endcode as optional, while CopyFile requires overwrite. Unknown codes return null.
		/// </summary>
		public static string[] GetParameters(int methodCode)
		{
			switch (methodCode)
			{
				case 1:
					// deleteFile
						return new string[]
					{
						"path"
					};
				case 2:
					// moveFile
					return new string[]
					{
						"src",
						"target"
					};
				case 3:
					// existsFile
					return new string[]
					{
						"path"
					};
				case 4:
					// copyFile
					return new string[]
					{
						"src",
						"target",
						"overwrite"
					};
				case 5:
					// deleteDirectory
					return new string[]
					{
						"path",
						"recursive"
					};
				case 6:
					// createDirectory
					return new string[]
					{
						"path"
					};
				case 7:
					// existsDirectory
					return new string[]
					{
						"path"
					};
				case 8:
					// copyDirectory
					return new string[]
					{
						"src",
						"target"
					};
				case 9:
					// getExtension
					return new string[]
					{
						"path"
					};
				case 10:
					// getFileName
					return new string[]
					{
						"path"
					};
				case 11:
					// getFileTitle
					return new string[]
					{
						"path"
					};
				case 12:
					// getFileLength
					return new string[]
					{
						"path"
					};
				case 13:
					// getDirectoryName
					return new string[]
					{
						"path"
					};
				case 14:
					// getLastWriteTime
					return new string[]
					{
						"path"
					};
				case 15:
					// getFiles
					return new string[]
					{
						"path",
						"search"
					};
				case 16:
					// getDirectories
					return new string[]
					{
						"path"
					};
				// 'endcode' names the optional encoding argument that ReadText reads at index 1;
				// without it the file is read as UTF-8.
				case 17:
					// readText
					return new string[]
					{
						"path",
						"endcode"
					};
				case 18:
					// saveText
					return new string[]
					{
						"path",
						"text",
						"endcode"
					};
				case 19:
					// combine
					return new string[]
					{
						"src",
						"target"
					};
				case 20:
					// getFilePath
					return new string[]
					{
						"path"
					};
				case 21:
					// getTextEncode
					return new string[]
					{
						"path"
					};
				default:
					break;
			}

			return null;
		}
	}
}
