/*
 * Routes an application tag: GetMethodCode maps a method name to an array whose first element is
 * the code that Parse switches on to call Get or Set. GetParameters gives each code's parameter
 * names.
 */
using WELVINIA;
using XMLSCore;
namespace XMLSTag
{
	internal class XMLSTagApplication
	{
		public static XMLSReturn Parse( XMLSShell shell , XMLSNode node )
		{
			switch( node.MethodCode )
			{
				case 1:
				{
					return XMLSTagApplicationMethod.Get( shell , node );
				}
				case 2:
				{
					return XMLSTagApplicationMethod.Set( shell , node );
				}
				// Any code other than 1 or 2 does nothing and returns Normal.
				default:
					return XMLSReturn.Normal;
			}
		}
		
		public static int[] GetMethodCode( string name )
		{
			switch( name )
			{
				case "get":
					return new int[]{ 1 , 260 };
				case "set":
					return new int[]{ 2 , -1 };
				default:
					return null;
			}
		}
		
		public static string[] GetParameters( int methodCode )
		{
			switch( methodCode )
			{
				case 1:
					return new string[]{ "id" };
				case 2:
					return new string[]{ "id" , "value" };
				default:
					return null;
			}
		}
	}
}
