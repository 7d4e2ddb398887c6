/*
 * Sets the node's return value to null and returns Normal for every method code. Only the empty
 * method name is recognised, with no parameters.
 */
using WELVINIA;
using XMLSCore;
namespace XMLSTag
{
	internal class XMLSTagNull
	{
		public static XMLSReturn Parse( XMLSShell shell , XMLSNode node )
		{
			node.SetReturnValue( shell , null );
			return XMLSReturn.Normal;
		}
		
		public static int[] GetMethodCode( string name )
		{
			switch( name )
			{
				case "":
					return new int[]{ 0 , -1 };
				default:
					return null;
			}
		}
		
		public static string[] GetParameters( int methodCode )
		{
			return null;
		}
	}
}
