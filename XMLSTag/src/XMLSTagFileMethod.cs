/*
 * Implements the file and directory operations dispatched from XMLSTagFile.Parse, each as a static
 * handler taking the running shell and the current node. Every handler reads its arguments by
 * position with node.TryGetAttribute and returns Failure if one cannot be read. Path arguments,
 * except in GetExtension and the second argument of Combine, are resolved through
 * shell.Environ.GetAbsoluteFilePath before System.IO is called. Query results go back through
 * node.SetReturnValue, with booleans returned as the integers 1 and 0. Some handlers turn
 * exceptions into an IO script error via shell.ThrowError; others let System.IO exceptions
 * propagate.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Text;
using WELVINIA;
using XMLSCore;
using XMLSDb;
namespace XMLSTag
{
	internal class XMLSTagFileMethod
	{
		/*
		 * delete
		 * param1	string	file path
		 * return	none
		 */
		public static XMLSReturn DeleteFile( XMLSShell shell , XMLSNode node )
		{
			string filePath;
			
			if( !node.TryGetAttribute( shell , 0 , out filePath ) )
				return XMLSReturn.Failure;
			
			filePath = shell.Environ.GetAbsoluteFilePath( filePath );
			// A missing file is not an error: the Exists check makes deleting an absent path a
			// no-op that still returns Normal.
			if( File.Exists( filePath ) )
				File.Delete( filePath );
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * move
		 * param1	string	from file path
		 * param2	string	to file path
		 * return	none
		 */
		public static XMLSReturn MoveFile( XMLSShell shell , XMLSNode node )
		{
			string fromPath;
			if( !node.TryGetAttribute( shell , 0 , out fromPath ) )
				return XMLSReturn.Failure;
			
			string toPath;
			if( !node.TryGetAttribute( shell , 1 , out toPath ) )
				return XMLSReturn.Failure;
			
			fromPath = shell.Environ.GetAbsoluteFilePath( fromPath );
			toPath = shell.Environ.GetAbsoluteFilePath( toPath );
			
			try
			{
				// File.Move throws if the target already exists or the source is missing; the
				// catch passes the message to the script as an IO error, and nothing is
				// overwritten.
				File.Move( fromPath , toPath );
			}
			catch( Exception e )
			{
				return shell.ThrowError( node , XMLSError.IO , e.Message );
			}
			return XMLSReturn.Normal;
		}
		
		/*
		 * exists
		 * param1	string	file path
		 * return	bool	exists
		 */
		public static XMLSReturn ExistsFile( XMLSShell shell , XMLSNode node )
		{
			string filePath;
			if( !node.TryGetAttribute( shell , 0 , out filePath ) )
				return XMLSReturn.Failure;
			
			filePath = shell.Environ.GetAbsoluteFilePath( filePath );
			// Convert.ToInt32 turns the bool into 1 or 0, the form scripts receive for existence
			// tests.
			node.SetReturnValue( shell , Convert.ToInt32( File.Exists( filePath ) ) );
			return XMLSReturn.Normal;
		}
		
		/*
		 * read
		 * param1	string	file path
		 * [param2]	string	encode format
		 * return	string	data
		 */
		public static XMLSReturn ReadText( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			
			try
			{
				// With an encoding argument, the read is delegated to XMLSHelper.ReadTextFile,
				// which receives the encoding name exactly as given.
				if( node.ContainsAttribute( 1 ) )
				{
					string encoding;
					if( !node.TryGetAttribute( shell , 1 , out encoding ) )
						return XMLSReturn.Failure;
					
					node.SetReturnValue( shell , XMLSHelper.ReadTextFile( path , encoding ) );
				}
				else
				{
					// Without one, File.OpenText reads as UTF-8 unless the file starts with a byte
					// order mark. Any failure, such as a missing file, becomes an IO script error
					// in the catch below.
					StreamReader sr = File.OpenText( path );
					string str = sr.ReadToEnd();
					sr.Close();
					node.SetReturnValue( shell , str );
				}
			}
			catch( Exception e )
			{
				return shell.ThrowError( node , XMLSError.IO , e.Message );
			}
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * save
		 * param1	string	file path
		 * param2	string	data
		 * [param3]	string	encode format
		 * return	none
		 */
		public static XMLSReturn SaveText( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			string value;
			if( !node.TryGetAttribute( shell , 1 , out value ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			
			try
			{
				// The optional third argument picks the encoding. XMLSHelper.SaveTextFile receives
				// path, encoding name and text, in that order.
				if( node.ContainsAttribute( 2 ) )
				{
					string encoding;
					if( !node.TryGetAttribute( shell , 2 , out encoding ) )
						return XMLSReturn.Failure;
					
					XMLSHelper.SaveTextFile( path , encoding , value );
				}
				else
				{
					// append is false, so an existing file is replaced rather than extended, and
					// Encoding.UTF8 writes a byte order mark at the start.
					StreamWriter sw = new StreamWriter( path , false , Encoding.UTF8 );
					sw.Write( value );
					sw.Close();
				}
			}
			catch( Exception e )
			{
				return shell.ThrowError( node , XMLSError.IO , e.Message );
			}
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * copy
		 * param1	string	from path
		 * param2	string	to path
		 * param3	bool	over write flag
		 * return	none
		 */
		public static XMLSReturn CopyFile( XMLSShell shell , XMLSNode node )
		{
			string fromPath;
			if( !node.TryGetAttribute( shell , 0 , out fromPath ) )
				return XMLSReturn.Failure;
			string toPath;
			if( !node.TryGetAttribute( shell , 1 , out toPath ) )
				return XMLSReturn.Failure;
			
			int overWrite;
			// The overwrite flag is required here, and scripts pass it as a number.
			// Convert.ToBoolean makes any nonzero value true. With 0, File.Copy throws when the
			// target exists, which surfaces as an IO error.
			if( !node.TryGetAttribute( shell , 2 , out overWrite ) )
				return XMLSReturn.Failure;
			
			fromPath = shell.Environ.GetAbsoluteFilePath( fromPath );
			toPath = shell.Environ.GetAbsoluteFilePath( toPath );
			
			try
			{
				File.Copy( fromPath , toPath , Convert.ToBoolean( overWrite ) );
			}
			catch( Exception e )
			{
				return shell.ThrowError( node , XMLSError.IO , e.Message );
			}
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * delete
		 * param1	string	directory path
		 * [param2]	int		recursive flag
		 * return	none
		 */
		public static XMLSReturn DeleteDirectory( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			// Defaults to 0 when the second attribute is absent, which makes the delete
			// non-recursive. Directory.Delete then throws for a directory that still has contents,
			// and that exception is not caught here.
			int recursive = 0;
			if( node.ContainsAttribute( 1 ) )
			{
				if( !node.TryGetAttribute( shell , 1 , out recursive ) )
					return XMLSReturn.Failure;
			}
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			
			// A missing directory is skipped silently.
			if( Directory.Exists( path ) )
				Directory.Delete( path , Convert.ToBoolean( recursive ) );
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * create
		 * param1	string	path
		 * return	none
		 */
		public static XMLSReturn CreateDirectory( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			// Directory.CreateDirectory also creates missing parent directories and does nothing
			// if the directory already exists.
			Directory.CreateDirectory( path );
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * exists
		 * param1	string	path
		 * return	bool	exists
		 */
		public static XMLSReturn ExistsDirectory( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );		
			node.SetReturnValue( shell , Convert.ToInt32( Directory.Exists( path ) ) );
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * copy
		 * param1	string	from path
		 * param2	string	to path
		 * return	none
		 */
		public static XMLSReturn CopyDirectory( XMLSShell shell , XMLSNode node )
		{
			string fromPath;
			if( !node.TryGetAttribute( shell , 0 , out fromPath ) )
				return XMLSReturn.Failure;
			
			string toPath;
			if( !node.TryGetAttribute( shell , 1 , out toPath ) )
				return XMLSReturn.Failure;
			
			fromPath = shell.Environ.GetAbsoluteFilePath( fromPath );
			toPath = shell.Environ.GetAbsoluteFilePath( toPath );
			// The copy is done entirely by XMLSHelper.CopyDirectory; this method adds no exception
			// handling around it.
			XMLSHelper.CopyDirectory( fromPath , toPath );
			
			return XMLSReturn.Normal;
		}
		
		/*
		 * extension
		 * param1	string	file path
		 * return	string	extension
		 */
		public static XMLSReturn GetExtension( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			// The path is used as given, without resolving it. Path.GetExtension only inspects the
			// text: "img/a.png" gives ".png", and a name with no dot gives an empty string.
			node.SetReturnValue( shell , Path.GetExtension( path ) );
			return XMLSReturn.Normal;
		}
		
		/*
		 * name
		 * param1	string	file path
		 * return	string	file name
		 */
		public static XMLSReturn GetFileName( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			// Returns the last segment of the resolved path with its extension, e.g.
			// "report.tar.gz".
			node.SetReturnValue( shell , Path.GetFileName( path ) );
			return XMLSReturn.Normal;
		}
		
		/*
		 * title
		 * param1	string	file path
		 * return	string	file title
		 */
		public static XMLSReturn GetFileTitle( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			// Only the final extension is stripped: "report.tar.gz" yields "report.tar".
			node.SetReturnValue( shell , Path.GetFileNameWithoutExtension( path ) );
			return XMLSReturn.Normal;
		}
		
		/*
		 * filePath
		 * param1	string	file path
		 * return	string	file path
		 */
		public static XMLSReturn GetFilePath( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			// Returns the resolved path itself, the same one the other handlers would pass to
			// System.IO for this argument.
			node.SetReturnValue( shell , path );
			return XMLSReturn.Normal;
		}
		
		/*
		 * charSet
		 * param1	string	file path
		 * return	string	encode
		 */
		public static XMLSReturn GetTextEncode( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			// Detecting the encoding is left entirely to XMLSHelper.GetTextFileEncode, and its
			// result is returned unchanged.
			node.SetReturnValue( shell , XMLSHelper.GetTextFileEncode( path ) );
			return XMLSReturn.Normal;
		}
		
		/*
		 * length
		 * param1	string	file path
		 * return	number	file length
		 */
		public static XMLSReturn GetFileLength( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			try
			{
				// FileInfo.Length throws FileNotFoundException for a missing file, which the catch
				// reports as an IO error. On success the result is a long byte count.
				FileInfo fi = new FileInfo( path );
				node.SetReturnValue( shell , fi.Length );
			}
			catch( Exception e )
			{
				return shell.ThrowError( node , XMLSError.IO , e.Message );
			}
			return XMLSReturn.Normal;
		}
		
		/*
		 * lastWriteTime
		 * param1	string	file path
		 * return	datetime	last write time
		 */
		public static XMLSReturn GetLastWriteTime( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			try
			{
				FileInfo fi = new FileInfo( path );
				// FileInfo.LastWriteTime is a local-time DateTime, and it is handed back to the
				// script as that value.
				node.SetReturnValue( shell , fi.LastWriteTime );
			}
			catch( Exception e )
			{
				return shell.ThrowError( node , XMLSError.IO , e.Message );
			}
			return XMLSReturn.Normal;
		}
		
		/*
		 * directory
		 * param1	string	file path
		 * return	string	directory name
		 */
		public static XMLSReturn GetDirectoryName( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			// Returns the parent part of the resolved path; Path.GetDirectoryName gives null for a
			// root path.
			node.SetReturnValue( shell , Path.GetDirectoryName( path ) );
			return XMLSReturn.Normal;
		}
		
		/*
		 * files
		 *	param1	string	directory path
		 *	[param2]	string	search pattern
		 *	return		array	file name list
		*/
		public static XMLSReturn GetFiles( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			
			FileInfo[] fileinfos;
			DirectoryInfo di = new DirectoryInfo( path );
			
			// A search pattern follows DirectoryInfo wildcard rules, e.g. "*.xml"; without one,
			// every file is listed. Only top-level files are returned. A missing directory makes
			// GetFiles throw, and that exception is not caught here.
			if( node.ContainsAttribute( 1 ) )
			{
				string search;
				if( !node.TryGetAttribute( shell , 1 , out search ) )
					return XMLSReturn.Failure;
				
				fileinfos = di.GetFiles( search );
			}
			else
			{
				fileinfos = di.GetFiles();
			}
			
			ArrayList list = new ArrayList();
			foreach( FileInfo fi in fileinfos )
			{
				// Only the bare file name is kept, so a script must combine it with the directory
				// path before opening the file.
				list.Add( fi.Name );
			}
			node.SetReturnValue( shell , list );
			return XMLSReturn.Normal;
		}
		
		/*
		 * directories
		 *	param1	string	directory path
		 *	return		array	directory name list
		*/
		public static XMLSReturn GetDirectories( XMLSShell shell , XMLSNode node )
		{
			string path;
			if( !node.TryGetAttribute( shell , 0 , out path ) )
				return XMLSReturn.Failure;
			
			path = shell.Environ.GetAbsoluteFilePath( path );
			
			DirectoryInfo di = new DirectoryInfo( path );
			// Only immediate subdirectories are listed, each by its name alone, without the parent
			// path.
			DirectoryInfo[] directoryinfos = di.GetDirectories();
			
			ArrayList list = new ArrayList();
			for( int i = 0 ; i < directoryinfos.Length ; i++ )
			{
				list.Add( directoryinfos[i].Name );
			}
			node.SetReturnValue( shell , list );
			return XMLSReturn.Normal;
		}
		
		/*
		 * combine
		 * param1	string	file path
		 * param2	string	file path
		 * return	string	combine path
		 */
		public static XMLSReturn Combine( XMLSShell shell , XMLSNode node )
		{
			string path1;
			if( !node.TryGetAttribute( shell , 0 , out path1 ) )
				return XMLSReturn.Failure;
			
			// Only the first argument is resolved; the second is appended as given. Path.Combine
			// returns the second argument alone when it is rooted, so combining with "C:\x" yields
			// "C:\x".
			path1 = shell.Environ.GetAbsoluteFilePath( path1 );
			
			string path2;
			if( !node.TryGetAttribute( shell , 1 , out path2 ) )
				return XMLSReturn.Failure;
			
			node.SetReturnValue( shell , Path.Combine( path1 , path2 ) );
			return XMLSReturn.Normal;
		}
	}
}
