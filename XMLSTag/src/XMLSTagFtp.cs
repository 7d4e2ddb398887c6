/*
 * Maps an FTP tag's method names to numeric codes, result types and parameter names, and sends
 * each code to the matching XMLSTagFtpMethod call. GetMethodCode turns a name into {code, result
 * type}, GetParameters lists the attribute names for that code, and Parse switches on
 * node.MethodCode, so the three switches must keep the same numbering. The unnamed method, code 0,
 * calls New and is the only one typed XMLSVarType.FTP. It takes the server address, user, password
 * and remote path.
 */
using System.IO;
using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
	class XMLSTagFtp
	{
		public static XMLSReturn Parse(XMLSShell shell,XMLSNode node)
		{
			// Dispatch by the code stored on the node. The case numbers match those assigned in
			// GetMethodCode.
			switch(node.MethodCode)
			{
			
				case 0:
					return XMLSTagFtpMethod.New(shell,node);
				case 1:
					return XMLSTagFtpMethod.Download(shell,node);
				case 2:
					return XMLSTagFtpMethod.Upload(shell,node);
				case 3:
					return XMLSTagFtpMethod.Delete(shell,node);
				case 4:
					return XMLSTagFtpMethod.RemoveDirectory(shell,node);
				case 5:
					return XMLSTagFtpMethod.GetFileDetails(shell,node);
				case 6:
					return XMLSTagFtpMethod.GetFileList(shell,node);
				case 7:
					return XMLSTagFtpMethod.GetDirectoryList(shell,node);
				case 8:
					return XMLSTagFtpMethod.DirectoryExist(shell,node);
				case 9:
					return XMLSTagFtpMethod.FileExist(shell,node);
				case 10:
					return XMLSTagFtpMethod.CreateDirectory(shell,node);
				case 11:
					return XMLSTagFtpMethod.GetFileSize(shell,node);
				case 12:
					return XMLSTagFtpMethod.Rename(shell,node);
				case 13:
					return XMLSTagFtpMethod.GotoDirectory(shell,node);
			}
			// Codes outside 0 to 13 fall through to here and report success without doing
			// anything.
			return XMLSReturn.SUCCESS;
		}
	
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				// Each entry is {method code, result type}. Any name not listed returns null.
				case "":
					return new int[]{0,(int)XMLSVarType.FTP};
				case "download":
					return new int[]{1,(int)XMLSVarType.NONE};
				case "upload":
					return new int[]{2,(int)XMLSVarType.NONE};
				case "delete":
					return new int[]{3,(int)XMLSVarType.NONE};
				case "removeDirectory":
					return new int[]{4,(int)XMLSVarType.NONE};
				case "getFileDetails":
					return new int[]{5,(int)XMLSVarType.ARRAY};
				case "getFileList":
					return new int[]{6,(int)XMLSVarType.ARRAY};
				case "getDirectoryList":
					return new int[]{7,(int)XMLSVarType.ARRAY};
				case "directoryExist":
					return new int[]{8,(int)XMLSVarType.BOOL};
				case "fileExist":
					return new int[]{9,(int)XMLSVarType.BOOL};
				case "createDirectory":
					return new int[]{10,(int)XMLSVarType.NONE};
				case "getFileSize":
					return new int[]{11,(int)XMLSVarType.BOOL};
				case "rename":
					return new int[]{12,(int)XMLSVarType.NONE};
				case "gotoDirectory":
					return new int[]{13,(int)XMLSVarType.NONE};
			}
			return null;
		}
	
		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
				
				// Each array lists the attribute names in index order, and null means the method
				// takes no attributes. For example, rename reads fileName as attribute 0 and
				// newFileName as attribute 1.
				case 0:
					return new string[]{"serverIP","userID","password","remotePath"};
				case 1:
					return new string[]{"filePath","fileName"};
				case 2:
					return new string[]{"fileName"};
				case 3:
					return new string[]{"fileName"};
				case 4:
					return new string[]{"folderName"};
				case 5:
					return null;
				case 6:
					return new string[]{"mask"};
				case 7:
					return null;
				case 8:
					return new string[]{"remoteDirectoryName"};
				case 9:
					return new string[]{"remoteFileName"};
				case 10:
					return new string[]{"directoryName"};
				case 11:
					return new string[]{"fileName"};
				case 12:
					return new string[]{"fileName","newFileName"};
				case 13:
					return new string[]{"directoryName","isRoot"};
			}
			return null;
		}
	}
	
}
